/*
 * Runs a PvE encounter battle. The constructor creates an encounter model for the id and asks it
 * for the next episode. If there is none, it only shows the encounter presenter and stops.
 * Otherwise it snapshots progress and requests a battle preview for the active mission and
 * episode, and `battleRequested` opens either the preview window or the prepare screen.
 * `battlePrepared` sends the start request, and `onBattleEnd` sends the finish request, then fills
 * in rewards and the progress change before raising `onBattleEndReceived`. The end dialog's next
 * and repeat actions build a fresh mediator through IoC with the same encounter id and parameters.
 */
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.Battle;
using Game.Mission;
using Server.Auxiliary;
using System;
using System.Collections.Generic;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Encounter;
using Server.Auxiliary;
using Game.Auxiliary;
using Game.Quest;
using Game.Stat;

public class GUIEncounterMediator : GUIBaseBattleMediator
{
    private const String LogTag = "GUIEncounterMediator";

    private readonly String _encounterId;
    private readonly String _episodeId;
    private readonly Progress _preBattleProgress;
    private readonly IMissionHelper _missionHelper;
    private readonly IPlayerState _playerState;

    private readonly IEncounterModel _encounterModel;

    protected override String serverBattleType
    {
        get { return "pve"; }
    }

    protected override bool isAutobattleEnabled
    {
        get { return true; }
    }

    protected override bool isHardMode
    {
        get { return _encounterModel.isHardMode; }
    }

    protected override BattleType battleType
    {
        get
        {
            // An extra encounter counts as `SideEncounter` even when it is also hard mode; hard
            // mode only matters for main encounters.
            return _encounterModel.isExtraEncounter ? BattleType.SideEncounter
                : _encounterModel.isHardMode ? BattleType.HardModeEncounter
                : BattleType.MainEncounter;
        }
    }

    public GUIEncounterMediator(ILog log,
        IGameModel gameModel,
        IGUIManager guiManager,
        IGOHeroFactory heroFactory,
        ISmartFactory<IEncounterModel> encounterModelFactory,
        IClientWithUI clientWithUI,
        String encounterId,
        BattleFlowParameters battleParameters,
        Game.Mission.IMissionHelper missionHelper,
        IPlayerState playerState) : base(log, gameModel, guiManager, heroFactory)
    {
        _missionHelper = missionHelper;
        _playerState = playerState;
        _encounterModel = encounterModelFactory.create() as IEncounterModel;
        _encounterModel.missionId = encounterId;

        LevelObjectWrapper episode = _encounterModel.getNextEncounterEpisode();

        // With no next episode, the presenter gets only the id, progress (null for extra
        // encounters) and the hard-mode flag. No battle is requested, and the episode id,
        // parameters and progress snapshot stay unset.
        if (episode == null)
        {
            var presenter = IoCHelper.instantiate<EncounterPresenter>();
            presenter.init(encounterId, null, _encounterModel.isExtraEncounter ? null : _encounterModel.getProgress(),
                null, null, _encounterModel.isHardMode, null);

            return;
        }

        _encounterId = encounterId;
        _episodeId = episode.id;
        _parameters = battleParameters;
        // This snapshot becomes `previous` in the progress change built after the finish response.
        _preBattleProgress = _encounterModel.getProgress();
        battleStarted();
    }

    protected override string getArena()
    {
        return _encounterModel.arena;
    }

    private void battleStarted()
    {
        //Get mission by id
        MissionWrapper mission = _missionHelper.getActiveMission(_encounterId);
        // With no active mission, an error is logged and the flow stops here; neither the preview
        // nor the prepare screen opens.
        if (mission == null)
        {
            _log.LogErrorFormat(LogTag, "Can't get mission with id '{0}'", _encounterId);
            return;
        }

        requestBattle(new SMBattlePreviewParams
        {
            mission = mission.mission.id,
            episode = this._episodeId
        }, battleRequested);
    }

    private void battleRequested(Dictionary<string, Object> data)
    {
        // The preview path reads `_enemies[0]`, so `_enemies` must hold at least one pack by the
        // time this callback runs.
        if (_parameters.isPreviewWindowAvailable)
        {
            var presenter = IoCHelper.instantiate<EncounterPresenter>();
            presenter.onNext += () => showPrepareScreen();
            // The preview's "next" action leads to the same prepare screen that the else branch
            // opens directly.
            presenter.init(_encounterId, _enemies[0].heroes, _encounterModel.isExtraEncounter ? null : _preBattleProgress,
                _encounterModel.rewards, _encounterModel.cooldownInfo, isHardMode, !_encounterModel.isExtraEncounter);
            // The `|=` can only turn modal on; it never clears a modal flag the window already
            // has.
            _guiManager.currentWindow.isModal |= _parameters.isOpenDialogsModal;
        }
        else
        {
            showPrepareScreen();
        }
    }

    protected override void battlePrepared()
    {
        _battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);

        // The auto flag sent to the server is true only for a non-debug auto battle; a debug auto
        // battle is reported as manual.
        _battleServer.sendStartBattle(!_isAutoBattleDebug && _isAutoBattle, battleServerPrepared, battleServerPrepareError);
    }

    protected override void onBattleEnd()
    {
        _battleServer.sendFinishBattle(_battleResult,
            (result) =>
            {
                _battleResult.rewards = result.recompense;
                _battleResult.resultRecompense = result;

                var encounterProgress = _encounterModel.getProgress();
                // Extra encounters report no progress. Otherwise, a snapshot of current 2 and a
                // fresh model of current 3, max 5 give previous 2, current 3, max 5.
                if (_encounterModel.isExtraEncounter)
                {
                    _battleResult.progress = null;
                }
                else
                {

                    _battleResult.progress = new ProgressRelative
                    {
                        previous = _preBattleProgress.current,
                        current = encounterProgress.current,
                        max = encounterProgress.max
                    };
                }

                // The flag is set only after rewards and progress are filled in, so listeners of
                // `onBattleEndReceived` see a complete result.
                _battleResult.resultDataReceived = true;

                onBattleEndReceived?.Invoke();
            }
        );
    }

    protected override void showBattleEndDialogInner()
    {
        base.showBattleEndDialogInner();
        openBattleEndDialog();
    }

    private void openBattleEndDialog()
    {
        var end = IoCHelper.instantiate<BattleEndPresenter>();
        end.show(_parameters, _battleResult, getBattleEndModel(_battleResult), _battleResult.resultRecompense);
        // The next and repeat handlers remove this subscription before closing, so closing the
        // dialog does not also run the normal close path.
        end.onClose += dialogEncounterClosed;
        end.onNextBattle += () =>
        {
            end.onClose -= dialogEncounterClosed;
            end.close();
            //Not to show preview window of next battle
            _parameters.isPreviewWindowAvailable = false;
            // When `isReturnOnPreviousScreen` is set, a new mediator for the same encounter id
            // asks the model for its next episode; otherwise the dialog just closes.
            if (_parameters.isReturnOnPreviousScreen)
            {
                IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, _encounterId, _parameters);
            }
            else
            {
                dialogEncounterClosed();
            }
        };
        end.onRepeat += () =>
        {
            end.onClose -= dialogEncounterClosed;
            end.close();
            //Not to show preview window of next battle
            _parameters.isPreviewWindowAvailable = false;
            // Repeat always restarts the same encounter id, whatever `isReturnOnPreviousScreen`
            // holds.
            IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, _encounterId, _parameters);
        };
    }

    protected override RecompenseHelper getBattlePrice()
    {
        return new RecompenseHelper();
    }

    private void dialogEncounterClosed()
    {
        dialogClosed();
    }

    private BattleEndMode getBattleEndModel(BattleResult battleResult)
    {
        // A win with claimable rewards gives `Claim`. A win without them gives `NextBattle` once
        // the tutorial flag is set. A loss gives `Retry` when replay is allowed. Every other case,
        // such as a win before the tutorial ends, falls to `Continue`.
        if (battleResult.isWin)
        {
            if (RecompenseHelperInfo.getInfo(battleResult.rewards).hasClaimable)
            {
                return BattleEndMode.Claim;
            }
            else if (_playerState.state.getGlobalFlag(GlobalFlags.tutorial_finished))
            {
                return BattleEndMode.NextBattle;
            }
        }
        else
        {
            if (_parameters.isReplayButtonAvailable)
            {
                return BattleEndMode.Retry;
            }
        }
        return BattleEndMode.Continue;
    }

    protected override void initStatData()
    {
        base.initStatData();
        // Values are registered as lambdas, so ids and the VIP type are read when the aggregator
        // evaluates them, not at registration.
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE, "battle_reason", EventFieldType.td, () => "pve");
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE, "mission_id", EventFieldType.td16, () => _encounterId);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE, "episode_id", EventFieldType.td16, () => _episodeId);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE, "VIP_type", EventFieldType.pd16, () => _encounterModel.vipMultiplierType);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleHeroStamina, "mission_id", EventFieldType.td16, () => _encounterId);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleHeroStamina, "episode_id", EventFieldType.td16, () => _episodeId);

    }
}
