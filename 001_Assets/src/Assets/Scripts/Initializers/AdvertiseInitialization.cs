/*
 * Requests the device advertising id asynchronously and caches it in advertId, which stays empty
 * until the callback runs, so init has to be called before reading it.
 */
using UnityEngine;

namespace Initializers
{
    public static class AdvertiseInitialization
    {
        private static string _advertId = string.Empty;
        public static string advertId => _advertId;

        public static void init()
        {
            Application.RequestAdvertisingIdentifierAsync(
                (advertisingId, trackingEnabled, error) =>
                {
                    Debug.Log("advertisingId " + advertisingId + " "
                              + trackingEnabled + " " + error);
                    _advertId = advertisingId;
                }
            );
        }
    }
}
