/*
 * Drives the settings window. The constructor copies the stored local settings into a working
 * copy, takes the remote settings object, adds every toggle, dropdown and button to the view, and
 * shows it. Option callbacks write only into the working settings, except music and sound effects,
 * which also change the audio volume at once as a preview. Applying copies the local working
 * settings back, stores the remote settings, saves, closes the window, and restarts the game when
 * graphics quality or language changed. Closing sets the audio volume from the stored settings
 * again, undoing an unapplied preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Platform.Notifications;
using Data;
using Data.Settings;
using Game;
using Game.Store;
using GooglePlayGames;
using Platform;
using Platform.SocialStuff;

namespace GameGUI.Windows
{

    public class SettingsWindowPresenter
    {
        /// <summary>
        /// Localization keys for the Google Play Games button caption, chosen by the sign-in state
        /// when the window is built.
        /// </summary>
        private const string signInKey = "sign_in_key";
        private const string signOutKey = "sign_out_key";
        /// <summary>
        /// Prefix of the localization path for the notifications-disabled hint.
        /// </summary>
        private const string LocPathBase = "dialog/settings";

        private readonly IGameController    _gameController;
        private readonly IGameSettings      _gameSettings;
        private readonly IGUIManager        _guiManager;
        private readonly INotificationCenter _notificationCenter;
        private readonly IPlatformStuff     _platformStuff;
        private readonly ILocalization      _localization;

        /// <summary>
        /// Working copy that the option callbacks edit; the stored local settings change only when
        /// onApplySettings copies it back.
        /// </summary>
        private readonly GameSettingsLocal  _changingSettings;
        private readonly GameSettingsRemote _changingRemoteSettings;
        private readonly IGameSettingsServer _gameSettingsServer;
        
        private readonly ISettingsWindow    _view;

        /// <summary>
        /// Overwritten by the push toggle with the working value from before each change, so the
        /// callback can tell whether the value really flipped.
        /// </summary>
        private bool prevPushState;
        public SettingsWindowPresenter(IGameController gameController,
                                       IGameSettings gameSettings,
                                       IGUIManager guiManager,
                                       INotificationCenter notificationCenter,
                                       IPlatformStuff platformStuff,
                                       ILocalization localization,
                                       IGameSettingsServer gameSettingsServer)
        {
            _gameController      = gameController;
            _gameSettings        = gameSettings;
            _guiManager          = guiManager;
            _notificationCenter  = notificationCenter;
            _platformStuff       = platformStuff;
            _localization        = localization;
            _gameSettingsServer  = gameSettingsServer;
            prevPushState        = _gameSettings.settings.pushNotifications;  //push state при открытии формы
            _changingSettings    = new GameSettingsLocal();
            // copySettings must run before showToggles, because each option's starting index is
            // read from _changingSettings.
            copySettings(_gameSettings.settings, _changingSettings);
            _changingRemoteSettings = _gameSettings.remote;
            // Apply and close handlers are attached before show, so they are in place for the
            // first user action.
            _view = _guiManager.loadWindow<SettingsWindow>();
            _view.onApply    += onApplySettings;
            _view.onClosing  += onCloseSettings;
            showToggles();

            // The user agreement entry is visible only when the server setting equals exactly 1;
            // any other value hides it.
            _view.setUserAgrVisible(_gameSettingsServer.settings.show_user_agr_in_settings == 1);

            _view.show();
        }


        void showToggles()
        {
            // Index 0 means off and 1 means on, matching the bool-to-index mapping (true gives 1)
            // used by the on/off toggles below.
            string[] toggleStates = new[] {
                "off",
                "on"
            };
            /*music*/
            {
                var toggle = new SettingsToggle.ToogleParameters(name: "music_enabled",
                                                                 description: "music_enabled/description",
                                                                 values: toggleStates,
                                                                 currentIndex: (_changingSettings.music_enabled ? 1 : 0),
                                                                 onChanged: current =>
                    {
                        // Music volume changes right away as a preview, while the stored flag
                        // changes only on apply; onCloseSettings restores the stored volume.
                        _changingSettings.music_enabled = current == 1;
                        AudioHelper.changeMusicVolume(current == 1 ? 1 : 0);
                    });
                _view.showToggle(toggle);
            }
            /*sound FX*/
            {
                var toggle = new SettingsToggle.ToogleParameters(name: "sound_fx_enabled",
                                                                 description: "sound_fx_enabled/description",
                                                                 values: toggleStates,
                                                                 currentIndex: (_changingSettings.sound_fx_enabled ? 1 : 0),
                                                                 onChanged: current =>
                    {
                        // Same preview pattern as music, for the sound-effects volume.
                        _changingSettings.sound_fx_enabled = current == 1;
                        AudioHelper.changeSFXVolume(current == 1 ? 1 : 0);
                    });
                _view.showToggle(toggle);
            }
            /*graphics quality*/
            {
                // currentIndex is the enum's integer value, and onChanged casts the chosen index
                // back, e.g. index 2 becomes (Quality)2. The names from qualityNamesLowered line
                // up with these indexes only while the Quality values run 0, 1, 2 and so on.
                var toggle = new SettingsToggle.ToogleParameters(name: "graphics_quality",
                                                                 description: null,
                                                                 values: qualityNamesLowered(),
                                                                 currentIndex: (int)_changingSettings.graphics_quality,
                                                                 onChanged: current =>
                    {
                        _changingSettings.graphics_quality = (GameGraphics.Quality)current;
                    });
                _view.showToggle(toggle);
            }
            /*push notification*/
            {
                var toggle = new SettingsToggle.ToogleParameters(name: "push_notifications",
                                                                 description: "push_notifications/description",
                                                                 values: toggleStates,
                                                                 currentIndex: (_changingSettings.pushNotifications ? 1 : 0),
                                                                 onChanged: current =>
                    {
                        // prevPushState takes the working value from before this change, so it
                        // differs from the new value only when the toggle really flipped.
                        prevPushState = _changingSettings.pushNotifications;
                        _changingSettings.pushNotifications = current == 1;
                        // The hint appears only when push is switched on while the notification
                        // center reports notifications disabled; switching off shows nothing.
                        if (prevPushState != _changingSettings.pushNotifications &&
                            _changingSettings.pushNotifications &&
                            _notificationCenter.isNotificationsDisabled())
                        {
                            MessageBoxWindow.showMessage(string.Format("{0}/{1}", LocPathBase, "push_notifications/turn_on_ios"));
                        }

                        // Every real change, on or off, sends one push_notification stat event
                        // whose reason field says which way it went. It is sent immediately, even
                        // if the window is later closed without applying.
                        if (prevPushState != _changingSettings.pushNotifications)
                        {
                            TheGame.ioc.getClass<Game.Stat.IStat>().sendEvent(new Game.Stat.StatEvent(Game.Stat.StatEventType.push_notification,
                                                                                            new List<Game.Stat.EventField>
                            {
                                new Game.Stat.EventField("reason", Game.Stat.EventFieldType.td16,
                                                    _changingSettings.pushNotifications ? "push_enabled_from_settings" : "push_disabled_from_settings")
                            }), default(Game.Stat.StatFieldsName.FieldGroups));
                        }
                    });
                _view.showToggle(toggle);
            }
            /*Night push notification*/
            {
                // Edits only the working copy; nothing happens until apply.
                var toggle = new SettingsToggle.ToogleParameters(name: "night_push_enabled",
                                                                 description: "night_push_enabled/description",
                                                                 values: toggleStates,
                                                                 currentIndex: (_changingSettings.nightPushEnabled ? 1 : 0),
                                                                 onChanged: current =>
                    {
                        _changingSettings.nightPushEnabled = current == 1;
                    });
                _view.showToggle(toggle);
            }
            /*language*/
            {
                // FindIndex returns -1 when the current locale is not in Locale.allLocals, and the
                // dropdown then receives -1 as its starting index.
                var locales = Locale.allLocals;

                var dropdown = new SettingsDropdown.DropdownParameters(name: "language",
                                                                       description: "language/description",
                                                                       groupKey: "language",
                                                                       values: locales.ToArray(),
                                                                       currentIndex: locales.FindIndex(e => e == _localization.currentLocale),
                                                                       onChanged: current =>
                    {
                        // Only the remote working settings get the new locale here;
                        // onApplySettings also copies it into the local settings.
                        _changingRemoteSettings.locale = locales[current];
                    });
                _view.showDropdown(dropdown);
            }
            /*Google play games*/
            {
                // Style and caption are fixed when the window is built: a signed-in player gets
                // the warning-style sign-out button, anyone else the action-style sign-in button.
                var button = new SettingsButton.ButtonParameters(name : "google_play_games",
                                                                 description : "google_play_games/description",
                                                                 groupKey : "google_play_icon",
                                                                 style : (PlayGamesPlatform.Instance.IsAuthenticated()) ? GUIConstant.ButtonWarning : GUIConstant.ButtonAction,
                                                                 locKey: (PlayGamesPlatform.Instance.IsAuthenticated()) ? signOutKey : signInKey,
                                                                 onPress: delegate
                    {
                        // The settings window is closed before the auth call, and onApplySettings
                        // is not called on this path, so pending working changes are not applied.
                        _view.close();
                        IAuthenticationProvider authenticationProvider = TheGame.ioc.getClass<IAuthenticationProvider>();
                        if (PlayGamesPlatform.Instance.IsAuthenticated())
                        {
                            // Logout runs with an empty completion callback, while a successful
                            // sign-in restarts the game.
                            authenticationProvider.logout(() =>
                                {
                                });
                        }
                        else
                        {
                            authenticationProvider.authenticate(() =>
                                {
                                    TheGame.ioc.getClass<IGameController>().restartTheGame(true, "User changed");
                                });
                        }
                    });
                _view.showButton(button);
            }

            /*Profile visibility toggle*/
            {

                // Index 1 ("open") maps to profileVisible true and index 0 ("locked") to false.
                var toggle = new SettingsToggle.ToogleParameters(name: "profile_visibility",
                             description: "profile_visibility/description",
                             values: new[]
                {
                    "locked",
                    "open"
                },
                             currentIndex: (_changingRemoteSettings.profileVisible ? 1 : 0),
                             onChanged: current =>
                    {
                        _changingRemoteSettings.profileVisible = current == 1;
                    });
                _view.showToggle(toggle);
            }
            /*Clan Tag*/
            {
                var toggle = new SettingsToggle.ToogleParameters(name: "clan_tag",
                             description: "clan_tag/description",
                             values: toggleStates,
                             currentIndex: (_changingRemoteSettings.showClanTag ? 1 : 0),
                             onChanged: current =>
                    {
                        _changingRemoteSettings.showClanTag = current == 1;
                    });
                _view.showToggle(toggle);
            }
            /*players search visibility toggle*/
            {
                // Inverted relative to its flag: profileSearchLock true shows index 0 ("locked"),
                // and choosing "open" (index 1) stores false.
                var toggle = new SettingsToggle.ToogleParameters(name: "profile_search_visibility",
                                                                 description: "profile_search_visibility/description",
                                                                 values: new[]
                                                                 {
                                                                     "locked",
                                                                     "open"
                                                                 },
                                                                 currentIndex: (_changingRemoteSettings.profileSearchLock ? 0 : 1),
                                                                 onChanged: current =>
                    {
                        _changingRemoteSettings.profileSearchLock = current == 0;
                    });
                _view.showToggle(toggle);
            }
            /*Show player VIP status*/
            {
                var toggle = new SettingsToggle.ToogleParameters(name: "vips_visibility",
                             description: "vips_visibility/description",
                             values: toggleStates,
                             currentIndex: (_changingRemoteSettings.showVIP ? 1 : 0),
                             onChanged: current =>
                    {
                        _changingRemoteSettings.showVIP = current == 1;
                    });
                _view.showToggle(toggle);
            }
            /*Blood active*/
            {
                var toggle = new SettingsToggle.ToogleParameters(name: "blood_active",
                                                                 description: "blood_active/description",
                                                                 values: toggleStates,
                                                                 currentIndex: (_changingSettings.blood_active ? 1 : 0),
                                                                 onChanged: current =>
                    {
                        _changingSettings.blood_active = current == 1;
                    });
                _view.showToggle(toggle);
            }
            _view.showFooter();
        }

        string[] qualityNamesLowered()
        {
            // Enum.GetNames orders names by their underlying values, so position i names the value
            // with the i-th smallest number.
            var names = Enum.GetNames(typeof(GameGraphics.Quality));
            var namesLow = new string[names.Length];
            for (int i = 0; i != names.Length; ++i)
            {
                namesLow[i] = names[i].ToLower();
            }
            return namesLow;
        }

        private void onApplySettings()
        {
            // Both comparisons must run before copySettings and the remote assignment below, since
            // after those the stored values match the working ones.
            var qualityChanged = _changingSettings.graphics_quality != _gameSettings.settings.graphics_quality;
            var localeChanged  = _changingRemoteSettings.locale != _gameSettings.remote.locale;
            if (localeChanged)
            {
                // A changed locale is also written into the local working copy, so copySettings
                // carries it into the stored local settings, and it is applied to localization at
                // once.
                _changingSettings.locale = _changingRemoteSettings.locale;
                _localization.setLocale(_changingRemoteSettings.locale, false, false);
            }
            copySettings(_changingSettings, _gameSettings.settings);
            _gameSettings.remote = _changingRemoteSettings;
            // Settings are saved before the restart check below, so a restart never follows
            // unsaved changes.
            _gameSettings.save();
            _view.close();
            // The controller receives the working push value whether or not it changed.
            _gameController.pushNotificationAvailability = _changingSettings.pushNotifications;


            // Only a graphics quality or language change triggers a restart; every other change is
            // saved without one.
            if (qualityChanged || localeChanged)
                _gameController.restartTheGame(false, "save_settings");
        }


        /// <summary>
        /// Reads the stored settings, not the working copy, so unapplied audio previews are undone;
        /// if it runs after onApplySettings, it sets the volumes that were just saved.
        /// </summary>
        void onCloseSettings(IGUIView view)
        {
            //revert changes
            AudioHelper.changeMusicVolume(_gameSettings.settings.music_enabled ? 1 : 0);
            AudioHelper.changeSFXVolume(_gameSettings.settings.sound_fx_enabled ? 1 : 0);
        }

        /// <summary>
        /// Copies each local field this window edits, plus locale. A new local setting must be
        /// added here, or it is lost in both the initial snapshot and apply.
        /// </summary>
        void copySettings(GameSettingsLocal donor, GameSettingsLocal acceptor)
        {
            acceptor.music_enabled      = donor.music_enabled;
            acceptor.sound_fx_enabled   = donor.sound_fx_enabled;
            acceptor.graphics_quality   = donor.graphics_quality;
            acceptor.pushNotifications  = donor.pushNotifications;
            acceptor.nightPushEnabled   = donor.nightPushEnabled;
            acceptor.blood_active       = donor.blood_active;
            acceptor.locale             = donor.locale;
        }
    }
}
