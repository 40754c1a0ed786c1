/*
 * Runs a clan war battle on the timer-based mediator, driven by an outside caller. initBattle
 * requests the battle for a war id, parses several fields from the server answer and then calls
 * onDone. Those fields are the enemies, the tournament ident, the autobattle flag and price, enemy
 * buffs and the rival id. The caller checks isBattleFound, opens the prepare screen with
 * showPrepare counting down to prepareEndTime, and can cancel through cancelBattle or
 * unsubscribeBattle. While preparing and fighting, onClanWarEnd cancels the battle when the war
 * ends. battleResult exposes the outcome once the finish reply arrives.
 */
using System;
using System.Collections.Generic;
using Battle;
using Common;
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.Clan.ClanWar;
using Game.Stat;
using static Game.Stat.StatFieldsName;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;

public class GUIClanWarMediator : GUITimerBattleMediator
{
    public string rivalId;
    /// <summary>
    /// Null until the finish reply sets it to isWin.
    /// </summary>
    public bool? battleResult;

    private readonly LazyInjection<IClanWarModel> _clanWarModel = new LazyInjection<IClanWarModel>();
	
	public event Action onBattleStarted;
    public event Action onPrepareClose;

    public bool isBattleFound
    {
        // True only when the first enemy team has at least one hero.
        get { return _enemies != null && _enemies.Count > 0 && _enemies[0].heroes.Length > 0; }
    }

    public GUIClanWarMediator(ILog log, Game.IGameModel gameModel, IGUIManager guiManager, Game.IGOHeroFactory heroFactory) :
        base(log, gameModel, guiManager, heroFactory)
    {
    }

    protected override string serverBattleType
    {
        get { return "clan_war"; }
    }

    protected override bool isPauseAutoBattleButtonAvailable
    {
        get { return false; }
    }

    public DateTime prepareEndTime { get; set; }

    public int prepareRemainTime
    {
        // Whole seconds until prepareEndTime, negative once it has passed; e.g. 90.7 seconds left
        // gives 90.
        get { return (int) (prepareEndTime - DateTime.Now).TotalSeconds; }
    }

    protected override int _timeLeft
    {
        get { return _clanWarModel.instance.timeLeft; }
    }

    protected override string _timeConfirmLocalization
    {
        get { return "clans/clan_war/time_warning"; }
    }

    protected override string getArena()
    {
        // Keeps only the Ship and AsianShip names from the enum, then picks one at random, seeded
        // by the current millisecond.
        string[] arenaNames = Array.FindAll(Enum.GetNames(typeof (BattleArena)), 
            arena => arena == BattleArena.Ship.ToString() || arena == BattleArena.AsianShip.ToString());
        
        return arenaNames[new System.Random(DateTime.Now.Millisecond).Next(arenaNames.Length)];
    }

    protected override BattleType battleType
    {
        get { return Game.Battle.BattleType.ClanWar; }
    }
    
    protected override RecompenseHelper getBattlePrice()
    {
        return new RecompenseHelper();
    }
    
    public void initBattle(string warId, BattleFlowParameters battleParameters, Action onDone)
    {
        _parameters = battleParameters;
        _battleServer.requestBattleASYNC(serverBattleType, new SMBattlePreviewParams {war_id = warId}, delegate(Dictionary<string, object> serverAnswer)
        {
            _enemies = getEnemyHeroes(serverAnswer);
            _enemyId = getEnemyId(serverAnswer);
            // Both tour fields are read under the current battle id. The activity ident is set
            // only when both are present, e.g. ident "spring" and id "12" give "tour_spring_12".
            string tourId = ObjectUtils.firstByPath(serverAnswer, string.Format("battle.{0}.battle_params.tour_id", _battleServer.currentBattleId), true) as string;
            string tourIdent = ObjectUtils.firstByPath(serverAnswer, string.Format("battle.{0}.battle_params.tour_ident", _battleServer.currentBattleId), true) as string;
            if (!String.IsNullOrEmpty(tourId) && !String.IsNullOrEmpty(tourIdent))
            {
                _activityIdent = String.Format("tour_{0}_{1}", tourIdent, tourId);
            }

            var autoBattleEnable = ObjectUtils.firstByPath(serverAnswer, string.Format("battle.{0}.autobattle_enable", _battleServer.currentBattleId), true);
            // The autobattle flag changes only when the server sends one.
            if (autoBattleEnable != null)
            {
                _isAutoBattleActive = (bool)autoBattleEnable;
            }
            var autoBattlePrice = new RecompenseParser().parse(
                        ObjectUtils.firstByPath(serverAnswer, 
                        string.Format("battle.{0}.autobattle_price", _battleServer.currentBattleId), 
                        true));
            // The autobattle price is replaced only when parsing returns a value.
            if (autoBattlePrice != null) _autoBattlePrice = autoBattlePrice as RecompenseHelper;

            var buffs =
                ObjectUtils.firstByPath(serverAnswer, string.Format("battle.{0}.buffs", _battleServer.currentBattleId),
                    true) as Dictionary<string, object>;
            if (buffs != null)
            {
                foreach (var buff in buffs)
                {
                    // Each buff value is converted to text and parsed as a float, and keys are
                    // added with Add, so a key already in _enemyBuffs throws.
                    _enemyBuffs.Add(buff.Key, float.Parse(buff.Value.ToString()));
                }
            }
            
            rivalId =
                ObjectUtils.firstByPath(serverAnswer, string.Format("battle.{0}.battle_params.rival_id", _battleServer.currentBattleId),
                    true) as string;
            
            if (onDone != null) onDone();
        });
    }

    public void showPrepare()
    {
        showPrepareScreen();
        // The countdown starts from the seconds left until prepareEndTime.
        _preparePresenter.setTimer(prepareRemainTime);
    }

    protected override void showPrepareScreen()
    {
        base.showPrepareScreen();
        _clanWarModel.instance.onClanWarEnd += onClanWarEnd;
    }

    protected override void onPrepareClosed()
    {
        base.onPrepareClosed();
        if (onPrepareClose != null) onPrepareClose();
        _clanWarModel.instance.onClanWarEnd -= onClanWarEnd;
    }

    public void unsubscribeBattle()
    {
        // Drops the war-end handler and tells the server to cancel the war battle; cancelBattle
        // also shows a message if a ShipBattle screen is current.
        _clanWarModel.instance.onClanWarEnd -= onClanWarEnd;
        _battleServer.cancelWarBattle();
    }

    public void cancelBattle()
    {
        unsubscribeBattle();
        if (_guiManager.currentScreen is ShipBattle)
        {
            cancelBattle("dialog/message/description/wait_time_over");
        }
    }

    private void battleRequested(Dictionary<string, object> data = null)
    {
        var presenter = IoCHelper.instantiate<BattlePresenter>();
        _guiManager.currentWindow.isModal |= _parameters.isOpenDialogsModal;
    }

    protected override void battlePrepared()
    {
        // Once the prepare deadline has passed, no start is sent. Instead the prepare window is
        // closed if it is current, and a timeout message is shown.
        if (DateTime.Now > prepareEndTime)
        {
            if (_guiManager.currentWindow != null && _guiManager.currentWindow is BattlePrepareWindow)
            {
                _guiManager.currentWindow.close();
            }
            MessageBoxWindow.showMessage("dialog/message/description/wait_time_over");
        }
        else
        {
            _battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);
            _battleServer.sendStartBattle(_isAutoBattle, battleServerPrepared, battleServerPrepareError);
            // Raised right after the start request is sent, before any server reply.
            if (onBattleStarted != null) onBattleStarted();
            // Remove-then-add keeps one war-end subscription for the battle.
            _clanWarModel.instance.onClanWarEnd -= onClanWarEnd;
            _clanWarModel.instance.onClanWarEnd += onClanWarEnd;
        }
    }

    protected override void onBattleEnd()
    {
        // Unsubscribed first so a war ending during result handling does not cancel the finished
        // battle.
        _clanWarModel.instance.onClanWarEnd -= onClanWarEnd;
        base.onBattleEnd();

        if (!_parameters.isShowEndSequence)
        {
            BattleController.instance.sendStat(_battleResult);
        }

        _battleServer.sendFinishBattle(_battleResult, result =>
        {
            battleResult = _battleResult.isWin;
            _battleResult.resultRecompense = result;
            _battleResult.rewards = result.recompense;
            _battleResult.resultDataReceived = true;
            if (onBattleEndReceived != null) onBattleEndReceived();
        });
    }

    protected override void showBattleEndDialogInner()
    {
        base.showBattleEndDialogInner();

        if (_parameters.isShowEndSequence)
        {
            var presenter = IoCHelper.instantiate<BattleEndPresenter>();

            presenter.show(_parameters, _battleResult, getBattleEndMode(_battleResult), _battleResult.resultRecompense);
            presenter.onClose += dialogClosed;
        }
        else
        {
            // Without the end sequence nothing else uses the recompense handle, so it is disposed
            // here.
            _battleResult.resultRecompense.Dispose();
        }
    }

    protected override void dialogClosed()
    {
        if (_parameters.isReturnOnPreviousScreen && _guiManager.currentScreen is BattleScreen &&
            _guiManager.screenStackSize > 1)
        {
            _guiManager.openPreviousScreen();
        }
    }

    private BattleEndMode getBattleEndMode(BattleResult battleResult)
    {
        return BattleEndMode.Continue;
    }

    private void onClanWarEnd(string warID)
    {
        // One-shot: removes itself before cancelling with the war-over message.
        _clanWarModel.instance.onClanWarEnd -= onClanWarEnd;
        cancelBattle("clans/clan_war/over_message");
    }

    protected override void initStatData()
    {
        base.initStatData();
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattleClanWar,
            "battle_reason",
            EventFieldType.td,
            () => "clan_war"
        );
        // The rival id comes from initBattle and stays null if the server sent none.
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattleClanWar,
            "rival",
            EventFieldType.td16,
            () => rivalId
        );
    }

}
