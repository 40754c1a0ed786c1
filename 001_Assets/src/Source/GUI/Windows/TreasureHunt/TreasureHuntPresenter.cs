/*
 * Drives the treasure-hunt window. The constructor loads and shows it, subscribes to its fight,
 * select, show and close events and to the model's updates, then pushes the event list and
 * refreshes. Each card's state is computed by getItemInfo from the player's hunt data whenever the
 * card reads it. Model updates either refresh the view or, once no events or rewards remain, close
 * it with a message. Closing the window removes the model subscriptions.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game;
using Game.Battle;
using Game.Mission;
using Game.TreasureHunt.Event;
using Server;
using Game.Stat;

namespace GameGUI.Windows.TreasureHunt {
    public class TreasureHuntPresenter {
        private readonly ITreasureHuntModel _model;
        private readonly IGUIManager _guiManager;
        private readonly IPlayerState _playerState;
        private readonly ISimpleLibrary<TreasureHuntEventTemplate> _treasureHuntEventLibrary;
        private readonly IStat _stat;

        private ITreasureHuntView _view;

        public TreasureHuntPresenter(IGUIManager guiManager, IPlayerState playerState, ITreasureHuntModel model, ISimpleLibrary<TreasureHuntEventTemplate> treasureHuntEventLibrary, IStat stat) {
            _model = model;
            _playerState = playerState;
            _guiManager = guiManager;
            _treasureHuntEventLibrary = treasureHuntEventLibrary;
            _stat = stat;

            // View handlers are attached before show, so onShow can fire for the first show.
            _view = _guiManager.loadWindow<TreasureHuntWindow>();
            _view.onClosed += shutdown;
            _view.onFight += onFight;
            _view.onSelect += onSelect;
            _view.onShow += onShow;
            _view.show();

            _model.onDataUpdate += onModelDataUpdate;
            _model.onMissionDataUpdate += onModelDataUpdate;
            _model.onLogUpdate += onLogUpdate;

            var viewData = getData();
            _view.setData(viewData);

            // Forces a first refresh without waiting for a model event.
            onModelDataUpdate();
            sendStat();
        }

        GOTreasureHunt thunt {
            get {
                return _playerState.state.thunt;
            }
        }

        void shutdown(IGUIView a) {
            _model.onDataUpdate -= onModelDataUpdate;
            _model.onMissionDataUpdate -= onModelDataUpdate;
            _model.onLogUpdate -= onLogUpdate;
        }

        List<TreasureHuntEventElementInfo> getData() {
            List<TreasureHuntEventElementInfo> viewData = new List<TreasureHuntEventElementInfo>();
            // One card per library key; the wrapper looks up the same library, so each template is
            // found.
            for(int i = 0; i < _treasureHuntEventLibrary.keys.Count; i++) {
                string key = _treasureHuntEventLibrary.keys[i];
                TreasureHuntEventWrapper wrapper = new TreasureHuntEventWrapper(key);
                var item = new TreasureHuntEventElementInfo(key, wrapper, getItemInfo);
                viewData.Add(item);
            }

            // Sorted by template level ascending; List.Sort is not stable, so equal levels may
            // come in any order.
            viewData.Sort((x, y) => {
                return x.wrapper.template.level.CompareTo(y.wrapper.template.level);
            });

            return viewData;
        }

        TreasureHuntEventElementViewInfo getItemInfo(TreasureHuntEventWrapper wrapper) {
            string ident = wrapper.ident;
            MissionWrapper missionWrapper = wrapper.missionWrapper;
            int max_turn_count = missionWrapper.missionTemplate.turn_limit;
            int turn_count = 0;
			if(missionWrapper.mission != null && missionWrapper.mission.stash != null) {
                // Turns used are capped at the limit: limit 10 with 12 in the stash gives 10.
                turn_count = Math.Min(missionWrapper.mission.stash.turn_count, max_turn_count);
            }

            bool isFightButtonActive = false;
            TreasureHuntEventElementViewInfo.LockStatus lockStatus = TreasureHuntEventElementViewInfo.LockStatus.None;
            // A finished mission is IsDone. With an active hunt, the active event gets the fight
            // button or TurnsLimit, another available event gets AlreadyChoosed, and anything else
            // gets Requarements. With no active hunt, unavailable events get Requarements and
            // available ones stay None, which shows the select button.
            if(missionWrapper != null && missionWrapper.finished) {
                lockStatus = TreasureHuntEventElementViewInfo.LockStatus.IsDone;
            } else {
                THStatus tStatus = wrapper.getStatus();
                if(thunt.active != null && tStatus != THStatus.none) {
                    if(thunt.active.ident == ident) {
                        if(turn_count >= max_turn_count)
                            lockStatus = TreasureHuntEventElementViewInfo.LockStatus.TurnsLimit;
                        else
                            isFightButtonActive = true;
                    } else if(thunt.available != null && thunt.available.ContainsKey(ident)) {
                        lockStatus = TreasureHuntEventElementViewInfo.LockStatus.AlreadyChoosed;
                    } else {
                        lockStatus = TreasureHuntEventElementViewInfo.LockStatus.Requarements;
                    }
                } else if(thunt.available == null || !thunt.available.ContainsKey(ident)) {
                    lockStatus = TreasureHuntEventElementViewInfo.LockStatus.Requarements;
                }
            }

            TreasureHuntEventElementViewInfo itemViewInfo = new TreasureHuntEventElementViewInfo() {
                isFightButtonActive = isFightButtonActive,
                lockStatus = lockStatus,
                max_turn_count = max_turn_count,
                turn_count = turn_count,
            };
            return itemViewInfo;
        }

        private void onModelDataUpdate() {
            // Registered for both data and mission updates.
            if(!_model.isEventsAvalible() && !_model.hasCurrentReward()) {
                if(_view != null && _view.isShowed) {
                    // A warning dialog left on top, such as the select confirmation, is closed
                    // first so the message shows over the window.
                    if(_guiManager.currentWindow is SimpleWarningWindow)
                        _guiManager.currentWindow.close(true, true);
                    MessageBoxWindow.showMessage("dialog/treasure_hunt/event_over_message", () => _view.close(), false);
                }
            } else {
                if(_view != null)
                    updateViewContent(); 
            }
        }

        void updateViewContent() {
            _view.updateData();
            // Zero is passed when there is no running event.
            var expiredAt = thunt != null && thunt.event_active != null ? thunt.event_active.expired_at : 0;
            _view.updateTimer(expiredAt);
        }

        void onSelect(string id) {
            // The window stays hidden while the server runs the event; only a successful answer
            // goes on to the fight.
            _view.hide();
            _model.runEvent(id, (ServerAnswer answer) => {
                if(!answer.error) {
                    onFight(id);
                }
            });
        }

        void onFight(string id) {
            var wrapper = new TreasureHuntEventWrapper(id);
            // A completed hunt opens the win screen; otherwise a battle flow starts for this event
            // id.
            var isComplete = wrapper != null && wrapper.getStatus() == THStatus.complete;
            if(isComplete)
                IoCHelper.instantiate<TreasureHuntWinPresenter>();
            else
                IoCUtility.instantiateWithDependencies<GUITreasureHuntMediator>(TheGame.ioc, id, new BattleFlowParameters());
        }

        void onLogUpdate() {
            // The log goes to the view only after the users in it are loaded, through the
            // callback.
            _model.loadLogUsersInfo(updateLogView);
        }

        void updateLogView() {
            _view.updateLog(thunt.log);
        }

        void onShow(GUIDialog a) {
            // With nothing left to play or claim, the window closes. A pending reward closes it
            // and opens the win screen, unsubscribing first so this handler does not run again.
            // Otherwise the log is requested.
            if(!_model.isEventsAvalible() && !_model.hasCurrentReward()) {
			    _view.close();
			} else {
			    if(_model.hasCurrentReward()) {
				    _view.onShow -= onShow;
				    _view.close();
				    IoCHelper.instantiate<TreasureHuntWinPresenter>();
			    } else {
				    _model.getLog();
			    }
			}
        }

        /// <summary>
        /// Reports the window opening as a statistics event.
        /// </summary>
        public void sendStat() {
            StatEvent e = new StatEvent(StatEventType.window_open, new List<EventField>() {
                    new EventField("window_id", EventFieldType.td, "treasure_hunt_window")});
            _stat.sendEvent(e, StatFieldsName.FieldGroups.GroupGameBasics);
        }
    }
}
