/*
 * Identifies the user by the platform's device id: getUserId returns whatever getDeviceId gives,
 * with no caching or fallback.
 */
#region Using Directives


using Core;

using Data;
using Data.Server;

using Platform;

#endregion

namespace Game {
    public class UserIdentification : IUserIdentification {
        #region Constants and Static Variables
        private readonly ISettings _settings;
        private readonly IPlatformStuff _platformStuff;
        #endregion

        public UserIdentification(ISettings settings, IPlatformStuff platformStuff) {
            _settings = settings;
            _platformStuff = platformStuff;
        }

        public string getUserId() {
            var serverUid = _platformStuff.getDeviceId();

            return serverUid;
        }

        public void saveUserId(string id) {
        }

    }
}
