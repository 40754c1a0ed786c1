/*
 * Reports an event type to a remote logging server. SendErrorToFlog pulls platform, user and
 * game-controller services from TheGame.ioc, fills a WWWForm with identity fields and a text log
 * built from label/value pairs, then posts it to the configured flogs server. Flogs is not a
 * MonoBehaviour, so each call creates a FlogsSender GameObject to run the upload coroutine, and
 * sendForm destroys an object found by that name once the request ends. appLaunched sends an
 * "AppLaunched" event through the same path.
 */
using System.Collections;
using System.Collections.Generic;
using Platform;
using Game;
using UnityEngine;
using UnityEngine.Networking;

public class Flogs {

    /// <summary>
    /// sendForm finds the host object by this name to destroy it after the upload.
    /// </summary>
    private const string SenderName = "FlogsSender";

    public static readonly Flogs Instance = new Flogs();

    public void appLaunched() {
        SendErrorToFlog("AppLaunched");
    }

    public static void SendErrorToFlog(string errorType, params string[] additionalData) {
        var platformStuff = TheGame.ioc.getClass<IPlatformStuff>(false);
        var userInfo = TheGame.ioc.getClass<IUserIdentification>(false);
        var gameController = TheGame.ioc.getClass<IGameController>(false);

        var form = new WWWForm();

        var deviceId = platformStuff.getDeviceId();

        // When the controller's userId is null or empty, the device id is sent as user_id instead.
        form.AddField("user_id", string.IsNullOrEmpty(gameController.userId) ? deviceId : gameController.userId);
        form.AddField("client_id", deviceId);
        form.AddField("username", userInfo.getUserId());
        form.AddField("version", platformStuff.version);
        form.AddField("project", "Pirates");
        form.AddField("browser", SystemInfo.operatingSystem);
        form.AddField("type", errorType);
        form.AddField("ident", deviceId);

        // Flat list of alternating label and value entries; the log loop below reads it two at a
        // time.
        var dataToSend = new List<string>()
            {
	            "Device ID", deviceId,
	            "Locale", TheGame.ioc.getClass<Data.ILocalization>(false).currentLocale,
	            "Version", platformStuff.version.ToString(),
	            "OS", SystemInfo.operatingSystem,
	            "Device", SystemInfo.deviceModel,
                "LocalTime", System.DateTime.Now.ToLongTimeString(),
                "Offset", PhoneUtility.getLocalTimeOffset().ToString()
            };

        if (additionalData != null && additionalData.Length > 0)
        {
            // An odd count logs an error and drops all additional data, but the event is still
            // sent with the base fields.
            if (additionalData.Length % 2 != 0)
            {
                TheGame.ioc.getClass<ILog>(false).LogErrorFormat("Flogs", "Additional data count must be a multiple of 2. Flog type: {0}", errorType);
            }
            else
            {
                dataToSend.AddRange(additionalData);
            }
        }

        var log = string.Empty;
        // Integer division pairs the entries: the 14 base entries give 7 lines, and 4 extra
        // strings bring it to 9.
        for (var i = 0; i < dataToSend.Count / 2; i++)
        {
            log += string.Format("{0}: {1}\n", dataToSend[i * 2], dataToSend[i * 2 + 1]);
        }

        form.AddField("log", log);

        // The query string is a random float from 0 to 1, for example ".../addlog?0.42".
        var url = TheGame.ioc.getClass<Core.ISettings>().serviceSettings.flogsServer + "/addlog?" + UnityEngine.Random.Range(0f, 1f);

        var obj = new GameObject(SenderName);
        var sender = obj.AddComponent<FlogsSender>();
        // StartCoroutine needs a MonoBehaviour, so the freshly added FlogsSender component hosts
        // the upload.
        sender.StartCoroutine(sendForm(url, form, errorType));
    }

    private static IEnumerator sendForm(string url, WWWForm form, string type = "") {
        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();

        // Logged once the request completes; the response status is not inspected.
        TheGame.ioc.getClass<ILog>(false).LogFormat("Flogs", "Flogs with event {0} send on {1}", type, url);

        // Find returns the first object with this name, and it is destroyed only if one exists.
        var flogsSender = GameObject.Find(SenderName);
        if (flogsSender != null) {
            Object.Destroy(flogsSender);
        }
    }
}
