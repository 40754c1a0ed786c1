/*
 * Static helpers grouped by subject: type checks through reflection, enum parsing, Unix time
 * conversion, rounding and percentages, LINQ-like collection extensions, string search and MD5
 * hashing, Unity material cleanup, and stack operations on LinkedList. The only shared state is
 * the Unix epoch constant, and methods call each other only as thin wrappers, such as the string
 * MD5 overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Common
{
    public static class Utils
    {
        /// <summary>
        /// DateTime subtraction ignores Kind, so values passed to the conversion below must already
        /// be UTC.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        #region types

        //  Скалярный тип: примитивы, enum'ы, Nullable<>, структуры и string
        public static bool isValueType(Type type)
        {
            return type.IsValueType || type == typeof(string);
        }

        public static bool isDictionaryType(Type type)
        {
            // Matches only a closed Dictionary<,> itself; a class deriving from it, or another
            // IDictionary, gives false.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }

        public static bool isListType(Type type)
        {
            // Matches only a closed List<> itself; derived classes and other lists give false.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static bool isNullable(Type type)
        {
            // True only for Nullable<T>; reference types give false.
            return Nullable.GetUnderlyingType(type) != null;
        }

        //  Вызывает action, если value приводится к T
        public static bool tryCast<T>(object value, Action<T> action)
        {
            if (!(value is T))
                return false;

            action((T) value);
            return true;
        }

        #endregion

        #region enums

        public static bool tryParseEnum<T>(this string value, out T result) where T : struct
        {
            // IsDefined with a string checks exact, case-sensitive member names, so numeric text
            // such as "1" and combined flags such as "A, B" are rejected.
            if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(T), value))
            {
                result = (T) Enum.Parse(typeof(T), value);
                return true;
            }

            result = default(T);
            return false;
        }

        public static T tryParseEnum<T>(string value) where T : struct
        {
            T result;
            tryParseEnum(value, out result);
            // On failure this returns default(T), which cannot be told apart from a real member
            // whose value is zero.
            return result;
        }

        public static T[] getEnumValues<T>() where T : struct
        {
            return (T[]) Enum.GetValues(typeof(T));
        }

        public static bool checkFlag<T>(this T value, T flag) where T : struct, Enum
        {
            // HasFlag is true when all bits of flag are set, so a zero flag is always true.
            return value.HasFlag(flag);
        }

        #endregion

        #region time

        public static DateTime currentUTCTime()
        {
            return DateTime.UtcNow;
        }

        //  Секунды с 01.01.1970 (UTC)
        public static long dateTimeToUnixTimeStamp(DateTime dateTime)
        {
            // The cast truncates toward zero, dropping fractional seconds; times before 1970 give
            // negative values.
            return (long) (dateTime - UnixEpoch).TotalSeconds;
        }

        public static DateTime unixTimeStampToDateTime(this long unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp);
        }

        #endregion

        #region numbers

        public static int roundFloat(this float value)
        {
            // Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4; the same holds in
            // roundDouble and floatToPercent, where 0.125 gives 12.
            return (int) Math.Round(value);
        }

        public static int floorFloat(float value)
        {
            // Floor goes toward negative infinity: -1.5 gives -2.
            return (int) Math.Floor(value);
        }

        public static int roundDouble(double value)
        {
            return (int) Math.Round(value);
        }

        //  double -> float с округлением до сотых, чтобы отбросить погрешность вычислений
        public static float roundDoubleToFloat(double value)
        {
            return (float) Math.Round(value, 2);
        }

        //  0.15 -> 15
        public static int floatToPercent(float value)
        {
            return (int) Math.Round(value * 100f);
        }

        //  0.15 -> "15%"
        public static string floatToPercentString(this float value)
        {
            return floatToPercent(value) + "%";
        }

        //  Цена вида x.99: дробная цена округляется вверх до целого минус цент
        public static float simplifyCurrency(float value)
        {
            // 4.5 rounds to 4.50 and becomes 5 - 0.01 = 4.99; 3.0 stays 3; 2.999 rounds to 3.00
            // and so stays 3.
            var price = Math.Round(value, 2);
            if (price == Math.Floor(price))
                return (float) price;

            return (float) (Math.Ceiling(price) - 0.01);
        }

        public static bool InRange<T>(this T value, T min, T max) where T : IComparable<T>
        {
            // Both bounds are inclusive: 5.InRange(1, 5) is true.
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        //  Следующий (или предыдущий) индекс по кругу
        public static int loopedIndex(int index, int count, bool increment)
        {
            // count must be positive; index 0 with count 5 gives 1 going forward and (0 - 1 + 5) %
            // 5 = 4 going back.
            return increment ? (index + 1) % count : (index - 1 + count) % count;
        }

        #endregion

        #region collections

        public static bool has<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            // Stops at the first match without enumerating the rest.
            foreach (var item in enumerable)
            {
                if (predicate(item))
                    return true;
            }

            return false;
        }

        public static T find<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            foreach (var item in enumerable)
            {
                if (predicate(item))
                    return item;
            }

            // When nothing matches this returns default, which looks the same as a matching item
            // equal to default.
            return default(T);
        }

        public static List<T> filter<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            // Builds the result at once into a new list, unlike a lazy Where.
            var result = new List<T>();
            foreach (var item in enumerable)
            {
                if (predicate(item))
                    result.Add(item);
            }

            return result;
        }

        public static T first<T>(this IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable)
                return item;

            return default(T);
        }

        public static void executeForAll<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // Enumerates the source live, so the action must not change it; ForEach below takes a
            // copy first.
            foreach (var item in enumerable)
                action(item);
        }

        public static void addNotNull<T>(this ICollection<T> collection, T item)
        {
            // For a value type the null check always passes, so the item is always added.
            if (item != null)
                collection.Add(item);
        }

        public static string[] keys(this IDictionary dictionary)
        {
            // A null dictionary gives null, not an empty array; keys must be strings or the cast
            // throws, and their order is the dictionary's own.
            if (dictionary == null)
                return null;

            var result = new string[dictionary.Count];
            var i = 0;
            foreach (var key in dictionary.Keys)
                result[i++] = (string) key;

            return result;
        }

        public static bool sequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // Two nulls count as equal and a single null as unequal.
            if (first == null || second == null)
                return first == null && second == null;

            var comparer = EqualityComparer<T>.Default;
            using (var firstEnumerator = first.GetEnumerator())
            using (var secondEnumerator = second.GetEnumerator())
            {
                while (firstEnumerator.MoveNext())
                {
                    if (!secondEnumerator.MoveNext() || !comparer.Equals(firstEnumerator.Current, secondEnumerator.Current))
                        return false;
                }

                // Also catches a longer second sequence: [1,2] against [1,2,3] fails only at this
                // final MoveNext.
                return !secondEnumerator.MoveNext();
            }
        }

        public static string enumerableToString(this IEnumerable enumerable)
        {
            var items = new List<string>();
            // Null items are written as "null", so [1, null] becomes "1, null".
            foreach (var item in enumerable)
                items.Add(item == null ? "null" : item.ToString());

            return string.Join(", ", items.ToArray());
        }

        public static string enumerableToString<T>(this IEnumerable<T> enumerable, Func<T, object> toString)
        {
            var items = new List<string>();
            foreach (var item in enumerable)
            {
                var value = toString(item);
                items.Add(value == null ? "null" : value.ToString());
            }

            return string.Join(", ", items.ToArray());
        }

        #endregion

        #region strings

        public static bool startsWith(string value, IEnumerable<string> prefixes)
        {
            foreach (var prefix in prefixes)
            {
                // Ordinal comparison; an empty prefix matches any value.
                if (value.StartsWith(prefix, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        //  Индекс count-го с конца вхождения символа, -1 если вхождений меньше
        public static int lastIndexOf(string value, char symbol, int count)
        {
            // For "a.b.c" with '.' and count 2, the first pass finds index 3 and the second
            // searches up to index 2 and finds 1; count 0 returns value.Length.
            var index = value.Length;
            for (var i = 0; i < count; i++)
            {
                if (index == 0)
                    return -1;

                index = value.LastIndexOf(symbol, index - 1);
                if (index == -1)
                    return -1;
            }

            return index;
        }

        public static string MD5(string value)
        {
            return MD5(Encoding.UTF8.GetBytes(value));
        }

        //  MD5-хеш в виде hex-строки в нижнем регистре
        public static string MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(data);
                var builder = new StringBuilder(hash.Length * 2);
                // Two lowercase hex digits per byte, so the 16-byte hash becomes 32 characters.
                foreach (var b in hash)
                    builder.Append(b.ToString("x2"));

                return builder.ToString();
            }
        }

        #endregion

        #region streams

        public static void copyStreamTo(Stream input, Stream output)
        {
            // Copies from the input's current position to its end.
            input.CopyTo(output);
        }

        #endregion

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // ToArray takes a snapshot, so the action may add to or remove from the source while
            // the loop runs.
            foreach (var item in source.ToArray())
                action(item);
        }

        // уничтожить экземпляры материалов рендереров объекта (перед его удалением или заменой)
        public static void ClearMaterials(this UnityEngine.GameObject gameObject)
        {
            // The true argument includes inactive children.
            foreach (var renderer in gameObject.GetComponentsInChildren<UnityEngine.Renderer>(true))
            {
                foreach (var material in renderer.materials)
                    UnityEngine.Object.Destroy(material);
            }
        }

        // LinkedList как стек: вершина - последний элемент
        public static void Push<T>(this LinkedList<T> stack, T item)
        {
            stack.AddLast(item);
        }

        public static T Peek<T>(this LinkedList<T> stack)
        {
            // Peek and Pop need a non-empty list, because Last is null when the list is empty.
            return stack.Last.Value;
        }

        public static T Pop<T>(this LinkedList<T> stack)
        {
            T item = stack.Last.Value;
            stack.RemoveLast();
            return item;
        }
    }
}
