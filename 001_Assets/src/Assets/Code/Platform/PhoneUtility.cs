using System;
using System.Globalization;
using UnityEngine;

// Устройство: сон экрана, часовой пояс, регион, магазин приложений
public static class PhoneUtility
{
    private const string StoreUrlFormat = "market://details?id={0}";

    // значения Screen.sleepTimeout (SleepTimeout.NeverSleep, SleepTimeout.SystemSetting)
    private const int NeverSleep = -1;
    private const int SystemSetting = -2;

    // false - экран не гаснет (бой, ролик, видео)
    public static bool canSleep
    {
        get { return Screen.sleepTimeout != NeverSleep; }
        set { Screen.sleepTimeout = value ? SystemSetting : NeverSleep; }
    }

    // сдвиг местного времени от UTC, в секундах
    public static int getLocalTimeOffset()
    {
        return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
    }

    // страна устройства (ISO 3166, две буквы) или null, если язык устройства её не задаёт
    public static string getRegion()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        if (culture.IsNeutralCulture || string.IsNullOrEmpty(culture.Name))
        {
            return null;
        }

        return new RegionInfo(culture.Name).TwoLetterISORegionName;
    }

    // атрибуция Apple Search Ads: есть только на iOS
    public static string getiOSAttribution()
    {
        return null;
    }

    public static void openApplicationInStore()
    {
        Application.OpenURL(string.Format(StoreUrlFormat, Application.identifier));
    }

    // без Helpshift: помощь по обновлению - страница игры в магазине, где её обновляют
    public static void openHelpshiftUpdateHelpURL()
    {
        openApplicationInStore();
    }
}
