using System;
using System.Globalization;

namespace Common
{
    // Время расписания из настроек: "HH:mm[:ss]" (в день now) или "день_недели HH:mm[:ss]" (в неделе now, неделя с понедельника)
    public static class DateTimeHelper
    {
        private static readonly string[] TimeFormats = { "H:mm", "H:mm:ss" };

        // секунды с 01.01.1970 (UTC) для времени расписания time относительно now
        public static long parse(string time, DateTime now)
        {
            string[] parts = time.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            DateTime day = now.Date;
            if (parts.Length > 1)
            {
                var dayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), parts[0], true);
                int fromMonday = ((int)now.DayOfWeek + 6) % 7;
                int targetFromMonday = ((int)dayOfWeek + 6) % 7;
                day = day.AddDays(targetFromMonday - fromMonday);
            }

            TimeSpan timeOfDay = DateTime.ParseExact(parts[parts.Length - 1], TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).TimeOfDay;
            return Utils.dateTimeToUnixTimeStamp(day.Add(timeOfDay));
        }
    }
}
