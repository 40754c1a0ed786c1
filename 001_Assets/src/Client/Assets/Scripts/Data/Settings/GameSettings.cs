/*
 * Keeps the player's settings in two halves: local ones cached from and written to
 * "game_settings.json" through the game model, and remote profile ones cached in memory. Saving
 * either half compares it with what was last recorded and, only on a change, pushes it to the
 * server through the lazily injected profile model. For push flags the comparison needs a
 * baseline, which savePushSettingsOnServer or a first save sets; for remote settings it needs
 * initRemote or an earlier save.
 */
namespace Data.Settings {
    using Game;
    using GameGUI.Windows.Profile;

    public class GameSettings : IGameSettings {
        private const string SAVE_FILE = "game_settings.json";
        private readonly IGameModel _gameModel;
        private GameSettingsLocal _settings;
        private GameSettingsRemote _settingsRemoteSaved;
        private readonly LazyInjection<IProfileModel> _profileModel = new LazyInjection<IProfileModel>();
        private bool? _pushNotifSetting;
        private bool? _nightPushNotifSetting;

        public GameSettings(IGameModel gameModel) {
            this._gameModel = gameModel;
        }

        public bool created {
            // Reads the file on every call instead of using the cache, so it reports whether a
            // save exists on disk.
            get { return this._gameModel.localLoad<GameSettingsLocal>(SAVE_FILE) != null; }
        }

        public GameSettingsLocal settings {
            get {
                if (this._settings == null) {
                    // Loads once; with no file yet, fresh defaults are used and nothing is written
                    // until a save.
                    this._settings = this._gameModel.localLoad<GameSettingsLocal>(SAVE_FILE) ??
                                     new GameSettingsLocal();
                }

                return this._settings;
            }
            set { this.save(value); }
        }

        public GameSettingsRemote remote {
            get {
                if (this._settingsRemoteSaved != null) {
                    // Hands out a copy, so edits to it change nothing until it is assigned back
                    // through the setter, which then compares it with the cached values.
                    return this._settingsRemoteSaved.Clone() as GameSettingsRemote;
                }
                return new GameSettingsRemote();
            }
            set { this.save(value); }
        }

        /// <summary>
        /// Records the remote values without sending anything, so a later save of the same values
        /// makes no server call; vipStatusLock is stored as showVIP.
        /// </summary>
        public void initRemote(bool profileVisible, bool profileSearchLock, bool showClanTag, bool vipStatusLock, string locale) {
            if (this._settingsRemoteSaved == null) {
                this._settingsRemoteSaved = new GameSettingsRemote();
            }
            this._settingsRemoteSaved.profileVisible = profileVisible;
            this._settingsRemoteSaved.profileSearchLock = profileSearchLock;
            this._settingsRemoteSaved.showClanTag = showClanTag;
			this._settingsRemoteSaved.showVIP = vipStatusLock;
			this._settingsRemoteSaved.locale = locale;
        }

        public void savePushSettingsOnServer() {
            // Does nothing until the local settings have been loaded or saved; it does not load
            // them itself.
            if (this._settings != null) {
                // Both flags are passed negated; the values sent then become the baseline for
                // later change checks.
                this._profileModel.instance.setPushSettings(!this._settings.nightPushEnabled, !this._settings.pushNotifications);

                this._pushNotifSetting = this._settings.pushNotifications;
                this._nightPushNotifSetting = this._settings.nightPushEnabled;
            }
        }

        public void save() {
            // Goes through the property, so it loads the file first if needed.
            this.save(this.settings);
        }

        private void save(GameSettingsLocal save) {
            // Written to disk before any server call.
            this._gameModel.localSave(save, SAVE_FILE);
            //профиль может не успеть инициализироваться
            UnityEngine.Debug.Log(save.pushInitialize);

            // With no baseline yet this save only records one, so the first save never calls the
            // server. Example: baseline push true, night false; saving push false differs and
            // sends setPushSettings(true, true).
            if (this._pushNotifSetting != null && this._nightPushNotifSetting != null) {
                if (this._pushNotifSetting != save.pushNotifications || this._nightPushNotifSetting != save.nightPushEnabled) {
                    this._profileModel.instance.setPushSettings(!save.nightPushEnabled, !save.pushNotifications);
                }
            }

            this._pushNotifSetting = save.pushNotifications;
            this._nightPushNotifSetting = save.nightPushEnabled;

            // The caller's object becomes the cached settings.
            this._settings = save;
        }

        private void save(GameSettingsRemote save) {
            // save on server if any fields were changed
            if (this._settingsRemoteSaved != null) {
                // With no previous remote state nothing is sent; the check covers all five fields,
                // with locale compared by string value.
                if (this._settingsRemoteSaved.profileVisible != save.profileVisible ||
                   this._settingsRemoteSaved.profileSearchLock != save.profileSearchLock ||
                   this._settingsRemoteSaved.showClanTag != save.showClanTag ||
					this._settingsRemoteSaved.showVIP != save.showVIP ||
					this._settingsRemoteSaved.locale != save.locale) {

                    this._profileModel.instance.setProfileSettings(save.profileVisible,
                                                                   save.profileSearchLock,
                                                                   save.showClanTag,
                                                                   save.showVIP,
																   save.locale
                                                                   );
                }
            }
            // Stored as given, so the next save compares against it.
            this._settingsRemoteSaved = save;
        }
    } // GameSettings
} // Data
