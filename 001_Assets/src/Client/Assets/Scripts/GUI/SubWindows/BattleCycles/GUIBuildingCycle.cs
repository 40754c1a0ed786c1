/*
 * Runs a PvP building battle. initBattle creates a building model for the id, records the
 * building's reward duration and time spent, requests a preview and opens the prepare screen.
 * updateStatus keeps the prepare screen's lock in step with building state changes. After the
 * start request it waits for the server's "battle_started" data message and checks it for a start
 * error before continuing the base flow. At the end, the dialog needs three things in any order:
 * the finish reply, a fresh building update, and the dialog request. A win adds skip time and may
 * offer a one-shot claim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.PvP.Building;
using Game.Stat;
using static Game.Stat.StatFieldsName;
using GameGUI;
using GameGUI.Windows;
using Server;
using Server.Auxiliary;

public class GUIBuildingMediator : GUIBaseBattleMediator
{
    private const string LogTag = "GUIEncounterMediator";

    private string _buildingId;
    private IPvPBuildingModel _pvpBuildingModel;
    private ISimpleLibrary<PvPBuildingTemplate> _buildingLibrary;
    private Action _onBattleStarted;
    private RecompenseHandle _battleEndResult;
    /// <summary>
    /// Set by the finish reply; one of three flags that gate the end dialog together with
    /// _buildingUpdateReceived and _battleEndWasRequested.
    /// </summary>
    private bool _battleEndReceived;
    private bool _buildingUpdateReceived;
    /// <summary>
    /// Guards the claim handler so the rewards request goes out at most once.
    /// </summary>
    private bool _claimed;
    private bool _battleEndWasRequested;
    /// <summary>
    /// Replaced with a new instance in showBattleEndEnum before use.
    /// </summary>
    private BattleEndPresenter _battleEndPresenter = IoCHelper.instantiate<BattleEndPresenter>();

    private LazyInjection<IHomeThreadHelper> _homeThreadHelper =
        new LazyInjection<IHomeThreadHelper>();

    private LazyInjection<ISmartFactory<IPvPBuildingModel>> _pvpBuildingFactory =
        new LazyInjection<ISmartFactory<IPvPBuildingModel>>();

    private LazyInjection<IServer> _server = new LazyInjection<IServer>();

    /// <summary>
    /// -1 means no lock has been seen yet; otherwise it holds the owner id (0 for no owner)
    /// recorded when the building was closed or locked.
    /// </summary>
    private long _lastLockOwnerID = -1;

    public GUIBuildingMediator(ILog log, Game.IGameModel gameModel, IGUIManager guiManager, Game.IGOHeroFactory heroFactory, ISimpleLibrary<PvPBuildingTemplate> buildingLibrary) :
        base(log, gameModel, guiManager, heroFactory)
    {
        _buildingLibrary = buildingLibrary;
    }

    protected override Game.Battle.BattleType battleType
    {
        get { return Game.Battle.BattleType.PVPBuilding; }
    }

    protected override string serverBattleType
    {
        get { return "pvp_building"; }
    }

    protected override string getArena()
    {
        // Spaces are stripped from the template's arena name, e.g. "Ship Deck" becomes "ShipDeck".
        return _buildingLibrary.itemById(_pvpBuildingModel.buildingType).battle_arena.Replace(" ", string.Empty);
    }

    public void initBattle(string buildingId, BattleFlowParameters battleParameters, Action onBattleStarted)
    {
        _buildingId = buildingId;
        _pvpBuildingModel = _pvpBuildingFactory.instance.create() as IPvPBuildingModel;
        // Setting buildingType selects which building the model reports; lastState is read right
        // after.
        _pvpBuildingModel.buildingType = _buildingId;
        _parameters = battleParameters;
        PvPBuildingWrapper building = _pvpBuildingModel.lastState;
        _battleResult.buildingResult = new BuildingResult();
        _battleResult.buildingResult.buildingOverallTime = building.template.rewards_duration;
        _battleResult.buildingResult.buildingTimeBeforeBattle = building.timeSpent;

        requestBattle(new SMBattlePreviewParams {ident = _buildingId}, delegate(Dictionary<string, object> data)
            {
                showPrepareScreen();
                // Applies the current lock state as soon as the prepare screen exists.
                updateStatus();
			}
        );

        _onBattleStarted = onBattleStarted;
        // Stays subscribed until updateStatus finds the prepare presenter unloaded.
        _pvpBuildingModel.onPvpBuildingStateChanged += updateStatus;
    }

    protected override void battlePrepared()
    {
        _battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);
        _battleServer.sendStartBattle(_isAutoBattle, battleServerPrepared, battleServerPrepareError);
    }

    protected override void startBattle(BattleScreen screen)
    {
        base.startBattle(screen);
        if (_onBattleStarted != null) _onBattleStarted();
    }

    /// <summary>
    /// Defers the base handling until "battle_started" arrives. Remove-then-add keeps a single
    /// subscription.
    /// </summary>
    protected override void battleServerPrepared(Dictionary<string, object> message)
    {
        _server.instance.onData -= checkMessageName;
        _server.instance.onData += checkMessageName;
    }

    private void checkMessageName(string command, Dictionary<string, object> message)
    {
        // Other commands are ignored; the first "battle_started" unsubscribes the handler.
        if (command != "battle_started") return;
        _server.instance.onData -= checkMessageName;
        // An empty or null message goes straight to the base flow. A missing user, or a result
        // with status "error", shows an error and never reaches the base flow.
        if (message != null && message.Count > 0)
        {
            // check on battle start error
            var user = ServerMessageUtility.getUserFromEvent(message);
            if (user == null)
            {
                MessageBoxWindow.showError("connection_error");
                return;
            }
            var battleStartResult = ObjectUtils.firstByPath(user, "service_battle.result", true) as Dictionary<string, object>;
            if (battleStartResult != null)
            {
                var result = (string)(battleStartResult.ContainsKey("status") ? battleStartResult["status"] : null);
                if (result == "error")
                {
                    MessageBoxWindow.showError(
                        (string)(battleStartResult.ContainsKey("message") ? battleStartResult["message"] : "connection_error"));
                    return;
                }
            }
        }
        base.battleServerPrepared(message);
    }

    protected override object getAttackProbabilityFromCommand(Dictionary<string, object> message)
    {
        // The probability sits under the current battle id, e.g. battle.<id>.probability_attack.
        return
            ServerMessageUtility.getUserFromEvent(message)
                .firstByPath(string.Format("battle.{0}.probability_attack", _battleServer.currentBattleId));
    }

    protected override void onBattleEnd()
    {
        // A fresh model whose next state change marks the building update as received for the end
        // dialog.
        _pvpBuildingModel = _pvpBuildingFactory.instance.create() as IPvPBuildingModel;
        _pvpBuildingModel.buildingType = _buildingId;
        _pvpBuildingModel.onPvpBuildingStateChanged += buildingUpdateReceived;

        _battleServer.sendFinishBattle(_battleResult, delegate(RecompenseHandle result)
            {
                _battleEndResult = result;
                _battleEndReceived = true;
                _battleResult.rewards = result.recompense;
                _battleResult.resultDataReceived = true;

                if (onBattleEndReceived != null) onBattleEndReceived();
            }
        );
    }

    private void buildingUpdateReceived(string buildingType)
    {
        // One-shot. If the dialog was already requested but blocked, it is retried now.
        _pvpBuildingModel.onPvpBuildingStateChanged -= buildingUpdateReceived;
        _buildingUpdateReceived = true;
        if (_battleEndWasRequested)
        {
            showBattleEndDialogInner();
        }
    }

    /// <summary>
    /// The unused parameter matches the state-change event signature.
    /// </summary>
    private void updateStatus(string dummy = null)
    {
        PvPBuildingData building = _pvpBuildingModel.lastState.building.building_data;

        _log.LogFormat(LogTag, "PvP building availability {0}", _pvpBuildingModel.lastState.available);

        if (_preparePresenter != null && _preparePresenter.loaded)
        {
            // A missing owner counts as id 0.
            long ownerId = building.owner == null ? 0 : building.owner.id;

            if (building.closed)
            {
                _preparePresenter.lockMe("dialog/pvp_building/button/shuffling", LockReason.Temporary);
                _lastLockOwnerID = ownerId;
            }
            else if (building.locked)
            {
                _preparePresenter.lockMe("dialog/general/button/busy", LockReason.Error);
                _lastLockOwnerID = ownerId;
            }
            else if (_lastLockOwnerID < 0 || ownerId == _lastLockOwnerID)
            {
                _preparePresenter.unlockMe();
            }
        }
        else
        {
            // Once the prepare screen is gone, lock updates are no longer needed.
            _pvpBuildingModel.onPvpBuildingStateChanged -= updateStatus;
        }
    }

    protected override void showBattleEndDialogInner()
    {
        // Recorded before the gate, so a later buildingUpdateReceived can reopen the dialog.
        _battleEndWasRequested = true;
        if (!_battleEndReceived || !_buildingUpdateReceived)
        {
            return;
        }

        base.showBattleEndDialogInner();
        _homeThreadHelper.instance.executeCoroutine(showBattleEndEnum());
    }

    private IEnumerator showBattleEndEnum()
    {
        // Yields twice before building the dialog.
        yield return null;
        yield return null;
        _battleEndPresenter = IoCHelper.instantiate<BattleEndPresenter>();

        if (_battleResult.isWin)
        {
            BattleEndMode mode = BattleEndMode.Continue;
            // A win advances building time by the template's skip time, e.g. 300 before plus 60
            // skip gives 360.
            _battleResult.buildingResult.buildingTimeAfterBattle = _battleResult.buildingResult.buildingTimeBeforeBattle + _pvpBuildingModel.lastState.template.skip_time;
            // When the reward timer has run out, the dialog switches to Claim and adds the
            // template rewards as a win bonus.
            if (_pvpBuildingModel.lastState.building.building_data.time_left_until_reward <= 0)
            {
                mode = BattleEndMode.Claim;

                // bonus for battle win
                _battleResult.rewards += BonusesHelper.addBonuses(_pvpBuildingModel.lastState.template.rewards, false);
            }
            _battleEndPresenter.show(_parameters, _battleResult, mode, _battleEndResult);
            _battleEndPresenter.onClose += delegate
            {
                if (_pvpBuildingModel != null)
                {
                    // The building model is disposed only when the dialog closes.
                    _pvpBuildingModel.Dispose();
                }
                _guiManager.openPreviousScreen();
            };
            if (_pvpBuildingModel.lastState.building.building_data.time_left_until_reward <= 0)
            {
                _battleEndPresenter.onClaim += delegate
                {
                    if (_claimed)
                    {
                        return;
                    }
                    _pvpBuildingModel.pvpBuildingClaimRewards(delegate(RecompenseHelper recompense)
                        {
                            RewardBlender.load().showUI(_battleEndPresenter.claimButtonPosition, recompense);
                        }, PvPBuildingHelper.onError
                    );
                    // Set immediately, not in the callback, so a second tap before the reply is
                    // ignored.
                    _claimed = true;
                };
            }
        }
        else
        {
            // A loss always gets Continue and returns to the previous screen on close.
            _battleEndPresenter.show(_parameters, _battleResult, BattleEndMode.Continue, _battleEndResult);
            _battleEndPresenter.onClose += _guiManager.openPreviousScreen;
        }
    }

    protected override RecompenseHelper getBattlePrice()
    {
        string buildingType = _pvpBuildingModel.buildingType;
        // An unknown building type is logged and gets an empty price.
        if (_buildingLibrary.keys.Contains(buildingType))
        {
            return _buildingLibrary.itemById(buildingType).battle_price;
        }

        _log.LogErrorFormat(LogTag, "Building with id {0} not found", buildingType);
        return new RecompenseHelper(); 
    }

    protected override void initStatData()
    {
        base.initStatData();
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvPBuiding,
            "battle_reason",
            EventFieldType.td,
            () => "pvp_building"
        );
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvPBuiding,
            "building_type",
            EventFieldType.td16,
            () => _pvpBuildingModel.buildingType
        );
        // Level and fortify level are read from the model's latest state.
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvPBuiding,
            "building_lvl",
            EventFieldType.ui16,
            () => _pvpBuildingModel.lastState.building.building_data.level
        );
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvPBuiding,
            "fortify_lvl",
            EventFieldType.ui16,
            () => _pvpBuildingModel.lastState.building.building_data.fortify_level
        );
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattleHeroStamina,
            "buiding_type",
            EventFieldType.td16,
            () => _pvpBuildingModel.buildingType
        );
    }
}
