/*
 * Runs one treasure hunt battle from request to result dialog on top of the timed battle base. The
 * constructor checks the event state and then requests a battle preview; its callback opens the
 * prepare screen. From the prepare screen until the battle ends, the mediator listens for the
 * event finishing, which cancels the battle. At battle end it sends the result to the server and
 * fills in rewards and progress from the reply. The result dialog then picks a mode and can start
 * a fresh mediator for the next or repeated battle.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.Server.Battle;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.Mission;
using Game.Stat;
using Server.Auxiliary;
using Data.GameObjects;
using GameGUI.Windows.Encounter;

namespace GameGUI.Windows.TreasureHunt
{
    public class GUITreasureHuntMediator : GUITimerBattleMediator
    {
        private const string LogTag = "GUITreasureHuntMediator";
        /// <summary>
        /// Created only when the constructor reaches the battle request; on the early returns it
        /// stays null.
        /// </summary>
        private readonly IEncounterModel _encounterModel;
        private readonly TreasureHuntEventWrapper _eventWrapper;
        /// <summary>
        /// Encounter progress captured before the battle, used as the "previous" value in the
        /// end-of-battle progress.
        /// </summary>
        private readonly Game.Mission.Progress _preBattleProgress;
        private readonly LazyInjection<ITreasureHuntModel> _model = new LazyInjection<ITreasureHuntModel>();
        private readonly string _huntEventId;
        private readonly int _activeEventId;
        private readonly string _missionId;
        private readonly string _episodeId;

        protected override string serverBattleType
        {
            get { return "pve"; }
        }

        protected override BattleType battleType
        {
            get
            {
                return BattleType.TreasureHunt;
            }
        }

        protected override string _timeConfirmLocalization
        { 
            get { return "dialog/treasure_hunt/time_warning"; }
        }

        public GUITreasureHuntMediator(
            ILog log,
            IGameModel gameModel,
            IGUIManager guiManager, 
            IGOHeroFactory heroFactory,
            ISmartFactory<IEncounterModel> encounterModelFactory, 
            string huntEventId,
            BattleFlowParameters battleParameters
            ) : base(log, gameModel, guiManager, heroFactory)
        {
            _huntEventId = huntEventId;
            _eventWrapper = new TreasureHuntEventWrapper(huntEventId);

            // A completed event shows the win presenter instead of a battle and leaves the
            // remaining fields unset.
            bool isEventComplete = _eventWrapper != null && _eventWrapper.getStatus() == THStatus.complete;
            if(isEventComplete)
            {
                IoCHelper.instantiate<TreasureHuntWinPresenter>();
                return;
            }

            // An unavailable event goes straight to onEventFinished, which cancels with the
            // event-over message.
            if (!_model.instance.isEventAvalible(_huntEventId))
            {
                onEventFinished();
                return;
            }

            var mission = _eventWrapper.missionWrapper;

            if (mission == null)
            {
                _log.LogErrorFormat(LogTag, "Can't get mission for treasure hunt event id '{0}'", _huntEventId);
                return;
            }
            _activeEventId = _eventWrapper.data.event_active.event_id;
            _missionId = mission.missionTemplate.id;
            _episodeId = mission.getNextEncounterEpisode().id;
            _encounterModel = encounterModelFactory.create() as IEncounterModel;
            _encounterModel.missionId = _missionId;
            _preBattleProgress = _encounterModel.getProgress();
            // Parameters must be set before requestBattle, because the preview flow reads them.
            _parameters = battleParameters;
            requestBattle(new SMBattlePreviewParams
            {
                mission = _missionId,
                episode = _episodeId
            }, battleRequested, null);
        }

        protected override string eventId
        {
            get
            {
                return _huntEventId;
            }
        }

        protected override int _timeLeft
        {
            get
            {
                // Missing event data counts as no time left. This disables the next battle and
                // retry modes at battle end and skips the confirmation warning.
                if (_eventWrapper == null || _eventWrapper.data == null || _eventWrapper.data.event_active == null)
                {
                    return 0;
                }
                long endTime = _eventWrapper.data.event_active.expired_at;
                int timeLeft = getTimeLeftForServerTime(endTime);
                return timeLeft;
            }
        }

        private void battleRequested(Dictionary<string, object> data)
        {
            showPrepareScreen();
            _preparePresenter.hideAutoButton();
            // Shows the turns still allowed: a limit of 10 with 3 used displays 7.
            _preparePresenter.showTurnsCount(_limitTurnLimit - _currentTurnLimit);
        }

        protected override void showPrepareScreen()
        {
            base.showPrepareScreen();
            // Subscribed while the prepare screen is open; onPrepareClosed removes it again.
            _model.instance.onEventFinished += onEventFinished;
        }

        protected override void onPrepareClosed()
        {
            base.onPrepareClosed();
            _model.instance.onEventFinished -= onEventFinished;
        }

        protected override void battlePrepared()
        {
            // Availability is checked again because the event may have ended while the player sat
            // on the prepare screen.
            if (!_model.instance.isEventAvalible(_huntEventId))
            {
                onEventFinished();
                return;
            }
            _battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);
            _battleServer.sendStartBattle(_isAutoBattle, battleServerPrepared, battleServerPrepareError);
            // Removing before adding leaves a single subscription, whether or not closing the
            // prepare screen already removed it, so the handler stays active during the battle.
            _model.instance.onEventFinished -= onEventFinished;
            _model.instance.onEventFinished += onEventFinished;
        }

        protected override void battleServerPrepareError(string error)
        {
            base.battleServerPrepareError(error);
            // A failed start on the server is treated like the event ending, so the battle is
            // cancelled and the player is told.
            onEventFinished();
        }

        protected override string getArena()
        {
            return BattleArena.GoldCave.ToString();
        }

        protected override RecompenseHelper getBattlePrice()
        {
            return new RecompenseHelper();
        }

        protected override bool isAutobattleEnabled
        {
            get { return false; }
        }

        protected override void onBattleEnd()
        {
            base.onBattleEnd();
            _model.instance.onEventFinished -= onEventFinished;
            // The reply callback fills in rewards and progress and sets resultDataReceived before
            // notifying onBattleEndReceived, so listeners see complete data.
            _battleServer.sendFinishBattle(_battleResult, (RecompenseHandle result) =>
            {
                _battleResult.rewards = result.recompense;
                _battleResult.resultRecompense = result;
                var progress = _encounterModel.getProgress();
                // Example: progress of 2 before the battle and 3 now, out of 5, gives previous 2,
                // current 3 and max 5.
                _battleResult.progress = new ProgressRelative
                {
                    previous = _preBattleProgress.current,
                    current = progress.current,
                    max = progress.max
                };
                _battleResult.resultDataReceived = true;
                if (null != onBattleEndReceived)
                {
                    onBattleEndReceived();
                }
            });
        }

        protected override void showBattleEndDialogInner()
        {
            base.showBattleEndDialogInner();
            openBattleEndDialog();
        }

        protected override IBattleController initBattle(IBattleScreen screen)
        {
            var battleController = base.initBattle(screen);
            var mission = _eventWrapper.missionWrapper;
            // True when this battle would finish the final episode, for example 4 of 5 episodes
            // already finished.
            battleController.isLastTreasureHuntBattle = (mission.finishedEpisodesCount == (mission.episodesCount - 1));

            return battleController;
        }

        private void openBattleEndDialog()
        {
            
            bool isComplete = _eventWrapper != null && _eventWrapper.getStatus() == THStatus.complete;

            var battleEndPresenter = IoCHelper.instantiate<BattleEndPresenter>();
            // Example: a limit of 10 with 7 turns used before and 3 in this battle reaches the
            // limit, which disables replay and counts the next battle as impossible.
            var limitReached = _limitTurnLimit <= _currentTurnLimit + _battleResult.turn_count;
            if (limitReached)
                _parameters.isReplayButtonAvailable = false;
            var mode = getBattleEndMode(_battleResult, isComplete, !limitReached && _timeLeft > 0);
            battleEndPresenter.show(_parameters, _battleResult, mode, _battleResult.resultRecompense);
            battleEndPresenter.onClose += dialogEncounterClosed;
            // The close handler is detached first so closing here does not also run dialogClosed.
            // A new mediator for the same event is then built with the preview window skipped.
            battleEndPresenter.onNextBattle += () =>
            {
                battleEndPresenter.onClose -= dialogEncounterClosed;
                battleEndPresenter.close();
                _parameters.isPreviewWindowAvailable = false;
                IoCUtility.instantiateWithDependencies<GUITreasureHuntMediator>(TheGame.ioc,
                 _huntEventId, _parameters);
            };
            battleEndPresenter.onRepeat += () =>
            {
                battleEndPresenter.onClose -= dialogEncounterClosed;
                battleEndPresenter.close();
                _parameters.isPreviewWindowAvailable = false;
                IoCUtility.instantiateWithDependencies<GUITreasureHuntMediator>(TheGame.ioc,
                 _huntEventId, _parameters);
            };
        }

        private BattleEndMode getBattleEndMode(BattleResult battleResult, bool isComplete, bool battlePossible)
        {
            // A win with claimable rewards always shows Claim. A win on an unfinished event offers
            // the next battle only if time and turns allow. A loss offers Retry only while replay
            // is enabled and a battle is possible. Every other case falls through to Continue.
            if (battleResult.isWin)
            {
                if (RecompenseHelperInfo.getInfo(battleResult.rewards).hasClaimable)
                {
                    return BattleEndMode.Claim;
                }
                if (!isComplete)
                {
                    if (battlePossible)
                    {
                        return BattleEndMode.NextBattle;
                    }
                    else
                    {
                        return BattleEndMode.Continue;
                    }
                }
            }
            else if (_parameters.isReplayButtonAvailable)
            {
                if (battlePossible)
                {
                    return BattleEndMode.Retry;
                }
                return BattleEndMode.Continue;
            }
            return BattleEndMode.Continue;
        }

        private void dialogEncounterClosed()
        {
            dialogClosed();
        }

        private void onEventFinished()
        {
            // Unsubscribing first keeps the handler from firing again while the cancellation runs.
            _model.instance.onEventFinished -= onEventFinished;
            cancelBattle("dialog/treasure_hunt/event_over_message");
        }

        protected override void initStatData()
        {
            base.initStatData();
            // Each field is a lambda, so the aggregator reads the turn count and ids at the moment
            // it evaluates them, not at registration.
            _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleTreasureHunt, "battle_reason", EventFieldType.td, 
                ()=>"pve");
 
            _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleTreasureHunt, "turns_count", EventFieldType.ui16,
                () => _battleResult.turn_count);

            _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleTreasureHunt, "th_event_id", EventFieldType.ui32,
                () => _activeEventId); 

            _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleTreasureHunt, "mission_id", EventFieldType.td16,
                () => _missionId);

            _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleTreasureHunt, "episode_id", EventFieldType.td16,
                () => _episodeId);
        }
    }
}
