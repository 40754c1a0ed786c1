using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Data
{
    /// <summary>
    /// Фильтр, который удаляет плохие слова из полученной строки взамен на звездочки (****)
    /// </summary>
    class ProfanityFilter
    {
        /// <summary>
        /// One shared instance. It is rebuilt only when Instance is asked for a different locale,
        /// or after Dispose.
        /// </summary>
        private static ProfanityFilter _instance = null;
        private string _currentLocale;

        /// <summary>
        /// Конфиг для фильтра плохих слов.
        /// </summary>
        public class FilterConfig
        {
            /// <summary>
            /// Словарь плохих слов, которые будут удаляться или заменяться в стринге.
            /// </summary>
            public string[] BadWords { get; set; }

            /// <summary>
            /// Текст взамен каждого плохого слова.
            /// </summary>
            public string ReplaceString { get; set; }
        }

        /// <summary>
        /// Карта с соотвествием каждого конкретного символа на перевод этого символа в другие алфавиты.
        /// Плюс возможно различное количество пробелов.
        /// </summary>
        private readonly Dictionary<char, string[]> _charSubstitutions = new Dictionary<char, string[]>
        {
            { 'а', new []{ "а", "a", "@", "о", "o", "0", "()" } },
            { 'б', new []{ "б", "b", "ь", "в", "6" } },
            { 'в', new []{ "в", "b", "v", "8" } },
            { 'г', new []{ "г", "g" } },
            { 'д', new []{ "д", "d" } },
            { 'е', new []{ "и", "i", "е", "e", "ё", "э" } },
            { 'ж', new []{ "ж", "zh", ")|(" } },
            { 'з', new []{ "з", "z", "3", "с", "c", "s", "э" } },
            { 'и', new []{ "и", "i", "е", "e", "ё", "й", "j", "u" } },
            { 'й', new []{ "и", "i", "е", "e", "ё", "й", "j", "u" } },
            { 'к', new []{ "к", "k" } },
            { 'л', new []{ "л", "l", "/\\" } },
            { 'м', new []{ "м", "m" } },
            { 'н', new []{ "н", "n" } },
            { 'о', new []{ "а", "a", "@", "о", "o", "0", "()" } },
            { 'п', new []{ "п", "p" } },
            { 'р', new []{ "р", "p", "r" } },
            { 'с', new []{ "з", "z", "3", "с", "c", "s", "сц" } },
            { 'т', new []{ "т", "t", "+" } },
            { 'у', new []{ "у", "y", "u" } },
            { 'ф', new []{ "ф", "f" } },
            { 'х', new []{ "}{", "х", "x", ")(", "h" } },
            { 'ч', new []{ "ч", "ch", "сh", "cн", "сн", "4" } },
            { 'ш', new []{ "ш", "sh", "щ" } },
            { 'щ', new []{ "ш", "sh", "щ" } },
            { 'ц', new []{ "ц", "тс", "ts", "tc", "тс", "tс" } },
            { 'э', new []{ "3", "э", "e", "3", "е" } },
            { 'ю', new []{ "ю", "йу", "ju", "yu", "|-o", "|-о", "|-0", "|-()" } },
            { 'я', new []{ "я", "9", "йа", "ya", "ja", "ia", "yа", "jа", "iа", "уа", "уa" } },
        };

        /// <summary>
        /// Приватный конструктор. Необходимо использовать статический метод получения инстанса.
        /// </summary>
        private ProfanityFilter()
        {
        }

        /// <summary>
        /// Loads the word list for the locale and appends the en_US list, so English words are
        /// always filtered too. Then it builds the pattern with a fixed "****" replacement.
        /// </summary>
        public void Init(string currentLocale)
        {
            _currentLocale = currentLocale;
            List<string> badWords = new List<string>(localeBadWords(currentLocale));
            // Skipped for en_US so the same list is not added twice.
            if (currentLocale != "en_US")
            {
                badWords.AddRange(localeBadWords("en_US"));
            }

            var config = new FilterConfig
            {
                BadWords = badWords.ToArray(),
                ReplaceString = "****"
            };
            Init(config);
        }

        /// <summary>
        /// Заполняет и подготовливает регекс, основываясь на конфиге и двух вышеуказанных словарях.
        /// </summary>
        private void Init(FilterConfig config)
        {
            // With no words the pattern stays null, and every public method then treats all text
            // as clean.
            if (config == null || config.BadWords == null || config.BadWords.Length < 1)
                return;

            // Пример: (П+(ж|zh|(\)|\())\S*\b|И+(д|d)\S*\b|П+(и|i|е|e|ё|й|j|u)\S*\b)
            var stringBuilder = new StringBuilder("(");
            // Each word becomes one alternative in the outer group. The alternatives are joined by
            // "|", and the last "|" is removed after the loop.
            foreach (var badWord in config.BadWords)
            {
                stringBuilder.Append("(");
                foreach (var @char in badWord)
                {
                    // Each character becomes a group of its look-alikes followed by "+", so
                    // repeated letters still match. A space gets "*" instead, so it may be
                    // dropped. For example, an unmapped 'q' becomes "(q)+".
                    stringBuilder.Append($"({string.Join("|", GetSubstitution(@char))})"
                        + (@char == ' ' ? "*" : "+"));
                }

                // \S* carries the match to the end of the word, so any ending after the listed
                // stem is also replaced.
                stringBuilder.Append(@")\S*\b");
                stringBuilder.Append("|");
            }

            // The early return above guarantees at least one word, so a trailing "|" is always
            // there to drop.
            stringBuilder.Remove(stringBuilder.Length - 1, 1); // Удаляем последний оператор |.
            stringBuilder.Append(")");
            _replaceString = config.ReplaceString;
            _pattern = stringBuilder.ToString();
        }

        private string _pattern;
        private string _replaceString;

        /// <summary>
        /// Возвращает инстанс данного класса. 
        /// </summary>
        public static ProfanityFilter Instance(string currentLocale)
        {
            // A different locale drops the cached instance, so the word lists are read from
            // storage again.
            if (_instance != null && _instance._currentLocale != currentLocale)
            {
                Dispose();
            }

            if (_instance == null)
            {
                _instance = new ProfanityFilter();
                _instance.Init(currentLocale);
            }

            return _instance;
        }
        
        /// <summary>
        /// Удаляет инстанс, чтобы параметры локали пересчитались при следующем запросе.
        /// </summary>
        public static void Dispose()
        {
            _instance = null;
        }

        /// <summary>
        /// Заменяет все найденные матюки на <see cref="_replaceString"/>.
        /// </summary>
        public string RemoveBadWords(string str)
        {
            if (_pattern == null)
                return str; // Нулевой паттерн - нет настроечного словаря, соотвественно маты не находятся. 

            // The leading \b makes a match start only at the start of a word. Case is ignored
            // using invariant culture rules.
            return Regex.Replace(str, @"\b" + _pattern, _replaceString, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public bool IsFine(string str)
        {
            if (_pattern == null)
                return true; // Нулевой паттерн - нет настроечного словаря, соотвественно маты не находятся. 

            // All non-word characters and underscores are removed first, so "a b-c" is tested as
            // "abc". Words split by spaces or punctuation are still caught, and there is no \b
            // here.
            var strWithoutSpaces = Regex.Replace(str, @"[\W_]+", string.Empty);
            return !Regex.IsMatch(strWithoutSpaces, _pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }


        /// <summary>
        /// Each space-separated token is stripped and checked on its own. A matching token becomes
        /// six stars, not the configured replacement. The result always ends with a space, and runs
        /// of spaces are kept.
        /// </summary>
        public string UpdateProfanityString(string str)
        {
            if (_pattern == null)
                return str;

            string res = string.Empty;
            string[] mas = str.Split(' ');
            foreach (string stt in mas)
            {
                string strWithoutSpaces2 = Regex.Replace(stt, @"[\W_]+", string.Empty);
                if (Regex.IsMatch(strWithoutSpaces2, _pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    res = res + "****** ";
                else
                    res = res + stt + " ";
            }

            return res;
        }

        /// <summary>
        /// Получает список аналогов указанного символа, словарь находится в переменной <see cref="_charSubstitutions"/>.
        /// </summary>
        private string[] GetSubstitution(char @char)
        {
            // Mapped look-alikes are regex-escaped, and each may be followed by whitespace. The
            // keys are lowercase Cyrillic, so any other character, including uppercase Cyrillic,
            // is inserted as it stands.
            return _charSubstitutions.ContainsKey(@char)
                ? _charSubstitutions[@char].Select(c => Regex.Escape(c) + @"\s*").ToArray()
                : new[] { @char.ToString() };
        }

        private static string[] localeBadWords(string locale)
        {
            // Reads "offensive_words_<locale>". A null text gives an empty list. Entries are split
            // on '\n', and empty lines are dropped.
            string locale_bad_words = TheGame.ioc.getClass<IStorage>(false).readText(string.Format("offensive_words_{0}", locale));
            return locale_bad_words == null ? new string[] {} : locale_bad_words.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
