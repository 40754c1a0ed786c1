/*
 * Drives the encounter window: it loads an EncounterWindow, fills it either from a map encounter
 * object or from explicit values, and reacts to its attack and close events. The map-object init
 * picks a layout by state: on cooldown it shows three unknown heroes, a temporary lock and a timer
 * and listens for map object updates; when locked it shows requirement text; when finished it
 * shows progress only. On close it unsubscribes and raises onNext after an attack, or otherwise
 * dispatches "interact_with_zoomed_stop". During cooldown, an update of this encounter closes the
 * window and asks the region presenter to interact with it again.
 */
using System;
using Core;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Mission;
using Game.Quest;
using static Game.SceneObjects;

namespace GameGUI.Windows
{
    public class EncounterPresenter : IGUIMediatorState
    {
        private readonly Game.MapObjects.IMapObjectAggregator _mapObjectAggregator;
        private readonly IEventDispatcher _eventDispatcher;
        private readonly ILocalization _localization;
        private readonly IGUIManager _guiManager;
        private IEncounterView _view;
        private bool _isAttacking;
        private string _encounterId;

        public EncounterPresenter(Game.MapObjects.IMapObjectAggregator mapObjectAggregator,
            IEventDispatcher eventDispatcher, ILocalization localization, IGUIManager guiManager) {
            _mapObjectAggregator = mapObjectAggregator;
            _eventDispatcher = eventDispatcher;
            _localization = localization;
            _guiManager = guiManager;
        }

        public event Action onNext;
        
        public void init(Game.MapObjects.Data.MapObjectEncounter data) {
            // The full init must run first in each branch because it loads _view; it also resets
            // the timer to (0, 0), which is why the cooldown branch sets the timer afterwards.
            // States other than the three handled here throw.
            switch (data.state) {
                case Game.MapObjects.Data.MapObjectEncounter.State.OnCooldown:
                    init(data.id, GOHeroUnknown.getThree(), null, null, null, data.isHardMode);
                    _view.lockMe(_localization.localizedOrKey("dialog/general/button/restarting"),
                        LockReason.Temporary);
                    _view.setCooldownTimer(data.cooldownRemaining(), data.cooldownDuration);
                    _mapObjectAggregator.onObjectUpdated += onMapObjectUpdated;
                    break;
                case Game.MapObjects.Data.MapObjectEncounter.State.Locked:
                    init(data.id, GOHeroUnknown.getThree(), null, null, null, data.isHardMode);
                    // Example: levelRequirement 12 selects unlock_level and formats 12 into it;
                    // levelRequirement 0 selects unlock_story.
                    var locKey = data.levelRequirement > 0 ? "dialog/general/button/unlock_level" : "dialog/general/button/unlock_story";
                    var text = string.Format(_localization.localizedOrKey(locKey), data.levelRequirement);
                    _view.lockMe(text, LockReason.Requirement);
                    break;
                case Game.MapObjects.Data.MapObjectEncounter.State.Finished:
                    // No enemies are passed, so the fight button stays hidden and only the
                    // finished/total progress is shown.
                    init(data.id, null, new Progress {
                        current = data.finishedEpisodes,
                        max = data.episodesCount
                    }, null, null, data.isHardMode);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Every call loads a window and subscribes this presenter to its onAttack and onClosed
        /// events. The fight button is active only for a non-empty enemy array, and rewards go
        /// through BonusesHelper.addBonuses before they reach the view.
        /// </summary>
        public void init(string encounterId, GOHero[] enemies, Progress progress, RecompenseHelper rewards, Encounter.SideEncounterCooldownInfo cooldownInfo, bool isHardMode, bool? isMain = null) {
            _encounterId = encounterId;
            _view = _guiManager.loadWindow<EncounterWindow>();
            _view.onAttack += onAttack;
            _view.onClosed += onClosing;
            
            _view.title =  _localization.localizedOrKey(LocPath.RegionObjects.EncounterName(encounterId));
            _view.description =  _localization.localizedOrKey(LocPath.RegionObjects.EncounterDescription(encounterId));
            _view.fightButtonActive = enemies != null && enemies.Length > 0;
            _view.setEnemies(enemies);
            _view.setProgress(progress);
            
            _view.setRewards(BonusesHelper.addBonuses(rewards));
            
            
            // A true isMain appends "(Main)" and a false one "(Side)" to the view's name; null
            // appends nothing.
            _view.name += isMain.HasValue ?  isMain.Value?"(Main)":"(Side)" : string.Empty;
            // Hidden by default; the cooldown branch of the other init overrides this afterwards.
            _view.setCooldownTimer(0, 0);
            if (isHardMode) {
                _view.setHardModeView();
            }

            _view.show();
        }
        

        
        private void onAttack() {
            // Set before closing so onClosing can tell an attack apart from a plain close.
            _isAttacking = true;
            _view.close(true);
        }
        
        private void onClosing(IGUIView a) {
            // Unsubscribing is harmless even when init never subscribed, which is the case for
            // states other than cooldown. After an attack with no onNext subscribers, the stop
            // event is dispatched instead.
            _mapObjectAggregator.onObjectUpdated -= onMapObjectUpdated;
            
            if (_isAttacking && onNext != null) {
                onNext();
            } else {
                _eventDispatcher.executeEventImmediately("interact_with_zoomed_stop", null);
            }
        }

        private void onMapObjectUpdated(string objectId) {
            // Updates to other map objects are ignored; only this encounter's own update closes
            // the window.
            if (objectId != _encounterId) {
                return;
            }
            
            _view.close(true);
            
            SceneObjects.RegionPresenter.instance.interact(_encounterId);
        }
    }
}
