/*
 * Asks the player whether to allow push notifications while the controller's availability flag is
 * still null. Accepting registers notifications and sets the flag true; refusing sets it false.
 * Both answers save the settings, send a step stat and end the action. Because either answer
 * leaves the flag non-null, later runs end immediately. With isSettings set, any open window is
 * closed before the prompt and the settings window is opened after the answer.
 */
using System.Collections.Generic;
using Core;
using Data.Settings;
using Game.Notifications;
using GameGUI;
using GameGUI.Windows;

namespace Game.Quest
{
    [ActionData("show_push_window", "Other/Show Push Window")]
    public class ShowPushWindowActionData : BaseActionData
    {
        [ActionField("Window text:", 0, 75)] public string pushWindowText;
        [ActionField("Is settings window:", 1, 75)] public bool isSettings;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("show_push_window")]
    public class ShowPushWindowAction : BaseAction<ShowPushWindowActionData>
    {
        IGameController _gameController;
        IGameSettings _gameSettings;
        IGameNotifications _gameNotifications;
        IGUIManager _guiManager;
        Stat.IStat _stat;

        public ShowPushWindowAction(ILog log, IGameController gameController, IGameSettings gameSettings,
            IGameNotifications gameNotifications, IGUIManager guiManager, Stat.IStat stat) : base(log)
        {
            _gameNotifications = gameNotifications;
            _gameSettings = gameSettings;
            _gameController = gameController; 
            _guiManager = guiManager;
	        _stat = stat;
		}

        protected override void actionStart()
        {
            base.actionStart();

            // Any stored answer, true or false, skips the prompt.
            if (_gameController.pushNotificationAvailability != null)
            {
                actionEnd();
            }
            else
            {
                if (data.isSettings && _guiManager.currentWindow != null) 
				{
					_guiManager.currentWindow.close (true, false);
				}
                
        		// The window_open step is sent before the box appears; the accept or refuse step
        		// follows from the matching callback.
        		Stat.StatEvent eventStat = new Stat.StatEvent(Stat.StatEventType.client_push_window,
        			new List<Stat.EventField> { new Stat.EventField("step", Stat.EventFieldType.pd, "window_open") });
        		_stat.sendEvent(eventStat, Stat.StatFieldsName.FieldGroups.defaultGroup);

                MessageBoxWindow.showMessage(data.pushWindowText,
                    () =>
                    {
                        _gameNotifications.register();
                        _gameController.pushNotificationAvailability = true;
                        _gameSettings.save();

        				eventStat = new Stat.StatEvent(Stat.StatEventType.client_push_window,
        					new List<Stat.EventField> { new Stat.EventField("step", Stat.EventFieldType.pd, "accept") });
        				_stat.sendEvent(eventStat, Stat.StatFieldsName.FieldGroups.defaultGroup);

						if(data.isSettings) 
                        {
                            // Creating the presenter through the IoC utility injects its
                            // dependencies.
                            Core.IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(TheGame.ioc);
                        }

                        actionEnd();
                    },
                    () =>
                    {
                        // Refusing also saves, so the false answer is stored just as an acceptance
                        // would be, and the prompt stays skipped while it holds.
                        _gameController.pushNotificationAvailability = false;
                        _gameSettings.save();

        				eventStat = new Stat.StatEvent(Stat.StatEventType.client_push_window,
        					new List<Stat.EventField> { new Stat.EventField("step", Stat.EventFieldType.pd, "refuse") });
        				_stat.sendEvent(eventStat, Stat.StatFieldsName.FieldGroups.defaultGroup);

						if(data.isSettings) 
                        {
                            Core.IoCUtility.instantiateWithDependencies<SettingsWindowPresenter>(TheGame.ioc);
                        }

                        actionEnd();
                    }
                );
            }
        }
    }
}
