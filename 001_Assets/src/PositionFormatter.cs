/*
 * Formats an integer as a ranking position by appending a suffix chosen from the current locale of
 * the game's ILocalization service. The English ordinal rules serve both en_US and tr_TR, ru_RU
 * gets one fixed ending, and any other locale gets no suffix.
 */
using Data;

namespace Common
{
    public static class PositionFormatter
    {
        public static string FormatPosition(this int value)
        {
            return string.Format("{0}{1}", value, value.PositionEnding());
        }

        public static string PositionEnding(this int value)
        {
            var ending = string.Empty;
            var localization = TheGame.ioc.getClass<ILocalization>(false);
            switch (localization.currentLocale)
            {
            #region EN

            case "tr_TR":
            case "en_US":
                // Example: 1, 21 and 101 get "st". 11, 12, 13 and 111 get "th" through the % 100
                // checks, 22 gets "nd" and 43 gets "rd". Negative values give negative remainders
                // and so get "th".
                var mod = value % 10;
                if (mod == 1 && value % 100 != 11)
                    ending = "st";
                else if (mod == 2 && value % 100 != 12)
                    ending = "nd";
                else if (mod == 3 && value % 100 != 13)
                    ending = "rd";
                else
                    ending = "th";

                break;
            #endregion
            case "ru_RU":
            #region RU
                // Every number gets this same ending, whatever its value.
                ending = "-е";
                break;
                #endregion
            }

            return ending;
        }
    }
}
