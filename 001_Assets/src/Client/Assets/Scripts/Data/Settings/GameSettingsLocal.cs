/*
 * Declares the two halves of the settings that GameSettings manages: remote profile options and
 * locally stored options. Both implement ICloneable by copying each field into a new instance;
 * strings are shared and every other field is a value type, so a clone shares no mutable state
 * with its source. Clone lists every field by hand, so a new field is copied only if it is added
 * to Clone too.
 */
namespace Data.Settings {
    using System;
    using Platform;

    public class GameSettingsRemote : ICloneable {
        /// <summary>
        /// Visible by default; the other remote flags start false and locale null.
        /// </summary>
        public bool profileVisible = true;
        public bool profileSearchLock;
        public bool showClanTag;
		public bool showVIP;
		public string locale;
		
		public GameSettingsRemote() {}

        public object Clone() {
            return new GameSettingsRemote {
                                              profileVisible = this.profileVisible,
                                              profileSearchLock = this.profileSearchLock,
                                              showClanTag = this.showClanTag,
											  showVIP = this.showVIP,
											  locale = this.locale
                                          };
        }
    }

    public class GameSettingsLocal : ICloneable {
        /// <summary>
        /// Defaults: music, sound effects, push notifications, blood and googlePlayAskAuth on;
        /// night push and pushInitialize off; graphics Medium; locale and abVersion null.
        /// </summary>
        public bool music_enabled = true;
        public bool sound_fx_enabled = true;
        public bool pushInitialize;
        public bool pushNotifications = true;
        public bool nightPushEnabled;
        public GameGraphics.Quality graphics_quality = GameGraphics.Quality.Medium;
        public bool blood_active = true;
        public bool googlePlayAskAuth = true;
		public string locale;
        public string abVersion;

        public GameSettingsLocal() {}

        public object Clone() {
            return new GameSettingsLocal {
                                             music_enabled = this.music_enabled,
                                             sound_fx_enabled = this.sound_fx_enabled,
                                             pushInitialize = this.pushInitialize,
                                             pushNotifications = this.pushNotifications,
                                             nightPushEnabled = this.nightPushEnabled,
                                             graphics_quality = this.graphics_quality,
                                             blood_active = this.blood_active,
                                             googlePlayAskAuth = this.googlePlayAskAuth,
											 locale = this.locale,
                                             abVersion = this.abVersion,
                                         };
        }
    }
}
