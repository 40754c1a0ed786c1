/*
 * Runs a clan-event boss battle on top of the timer-based battle mediator. initBattle builds a
 * ClanEventWrapper for the event id and seeds the boss result goal. It asks the server for a
 * battle preview only when the event is activated, then shows either the boss preview window or
 * the prepare screen directly. While the prepare screen or the battle is live, checkEventFinished
 * listens to clan event updates and cancels the battle once this event is finished. onBattleEnd
 * sends the finish request and fills in progress and rewards from the reply, and the end dialog's
 * repeat button starts a new mediator on the same event without the preview window.
 */
using System;
using System.Collections.Generic;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Clan;
using Battle;
using Common;
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game.Auxiliary;
using Game.Battle;
using Game.Clan.Event;
using Game.Stat;
using static Game.Stat.StatFieldsName;

public class GUIBossMediator : GUITimerBattleMediator
{
    /// <summary>
    /// Event id given to initBattle; updateMediator reuses it, so initBattle must have run first.
    /// </summary>
    protected string _eventId;
    /// <summary>
    /// Wrapper id, compared against the ident passed to checkEventFinished.
    /// </summary>
    protected string _ident;
    protected ClanEventWrapper _eventWrapper;

    private readonly LazyInjection<IClanEventsModel> _clanEventsModel = new LazyInjection<IClanEventsModel>();

    public GUIBossMediator(ILog log, Game.IGameModel gameModel, IGUIManager guiManager, Game.IGOHeroFactory heroFactory) :
        base(log, gameModel, guiManager, heroFactory)
    {
    }

    protected override string serverBattleType
    {
        get { return "clan_event"; }
    }

    protected override BattleType battleType
    {
        get { return Game.Battle.BattleType.Boss; }
    }

    protected override int _timeLeft
    {
        // The remaining duration is truncated to whole seconds, and _eventWrapper must already
        // exist.
        get { return (int)_eventWrapper.getRemainDuration(); }
    }

    protected override string _timeConfirmLocalization
    {
        get { return "clan/event/boss/time_warning"; }
    }

    protected override GOHero[] previewEnemies
    {
        get
        {
            // Two placeholder enemy packs, numbered 1 and 2, plus the real boss make three preview
            // entries.
            var enemies = new List<GOHero>
            {
                new GOHeroUnknownPack(1) {Side = HeroSide.Enemy},
                new GOHeroUnknownPack(2) {Side = HeroSide.Enemy}
            };
            // The boss is the first troop of the last stage, so a template with no stages or an
            // empty troop list throws here.
            var stage = _eventWrapper.template.stages[_eventWrapper.template.stages.Count - 1].troops[0];
            enemies.Add(_heroFactory.getHero(
                stage.id,
                stage.l,
                stage.enhancement,
                stage.gear_level,
                stage.gear,
                stage.gems,
                stage.skillbooks
            ));
            return enemies.ToArray();
        }
    }

    public void updateMediator(Action onComplete)
    {
        // Rebuilds the wrapper so the goal reflects the event's current data, then requests a
        // preview and resets the boss result before calling onComplete.
        _eventWrapper = new ClanEventWrapper(_eventId);
        _ident = _eventWrapper.id;
        requestBattle(new SMBattlePreviewParams { event_id = _eventWrapper.id },
            request =>
            {
                _battleResult.bossResult = new BossResult();
                _battleResult.bossResult.maxValue = _eventWrapper.getStageGoal();
                onComplete();
            });
    }

    protected override string getArena()
    {
        return _eventWrapper.template.client.arena;
    }

    protected override bool isUseFatality()
    {
        return false;
    }

    protected override bool isAutobattleEnabled
    {
        get { return false; }
    }

    public void initBattle(string eventId, BattleFlowParameters battleParameters)
    {
        _eventId = eventId;
        _parameters = battleParameters;
        _eventWrapper = new ClanEventWrapper(eventId);
        _ident = _eventWrapper.id;
        // The goal is set before any server call, so it is present on both paths below.
        _battleResult.bossResult = new BossResult();
        _battleResult.bossResult.maxValue = _eventWrapper.getStageGoal();
        // Only an activated event needs a preview request; any other state goes straight to
        // battleRequested with null data.
        if (_eventWrapper.state == ClanEventWrapper.ClanEventState.activated)
        {
            requestBattle(new SMBattlePreviewParams { event_id = _eventWrapper.id }, battleRequested);
        }
        else
        {
            battleRequested();
        }
    }

    private void battleRequested(Dictionary<string, object> data = null)
    {
        // The reward shown is the clan points of the next stage.
        _reward = new RecompenseHelper
        {
            clan_points = _eventWrapper.getNextStageReward()
        };
        var stage = _eventWrapper.template.stages[_eventWrapper.template.stages.Count - 1].troops[0];
        var hero =
            _heroFactory.getHero(
                stage.id,
                stage.l,
                stage.enhancement,
                stage.gear_level,
                stage.gear,
                stage.gems,
                stage.skillbooks
            );
        // Both branches end the same way: the prepare screen, the boss weight from the wrapper's
        // ident, and a hidden auto button, since autobattle is disabled for this mode.
        if (_parameters.isPreviewWindowAvailable)
        {
            var presenter = IoCHelper.instantiate<BossPresenter>();
            var window = _guiManager.loadWindow<BossWindow>();
            presenter.init(window.GetComponent<BossView>(), _eventId, new[] { hero }, this);
            presenter.onNext += () =>
            {
                showPrepareScreen();
                _preparePresenter.setBossWeight(_eventWrapper.ident);
                _preparePresenter.hideAutoButton();
            };
            window.show();
        }
        else
        {
            showPrepareScreen();
            _preparePresenter.setBossWeight(_eventWrapper.ident);
            _preparePresenter.hideAutoButton();
        }
    }

    protected override void showPrepareScreen()
    {
        base.showPrepareScreen();
        // Paired with the removal in onPrepareClosed, so the event-finished check runs only while
        // the prepare screen is open.
        _clanEventsModel.instance.onClanEventUpdate += checkEventFinished;
    }

    protected override void onPrepareClosed()
    {
        base.onPrepareClosed();
        _clanEventsModel.instance.onClanEventUpdate -= checkEventFinished;
    }

    protected override void battlePrepared()
    {
        _battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);
        _battleServer.sendStartBattle(_isAutoBattle, battleServerPrepared, battleServerPrepareError);
        // Remove-then-add leaves exactly one subscription for the battle, whether or not
        // onPrepareClosed already removed it.
        _clanEventsModel.instance.onClanEventUpdate -= checkEventFinished;
        _clanEventsModel.instance.onClanEventUpdate += checkEventFinished;
    }

    protected override void onBattleEnd()
    {
        base.onBattleEnd();

        // When the end sequence is not shown, stats are sent here instead.
        if (!_parameters.isShowEndSequence)
        {
            BattleController.instance.sendStat(_battleResult);
        }

        _clanEventsModel.instance.onClanEventUpdate -= checkEventFinished;
        // Snapshot taken at battle end; initialValue comes from the wrapper built at init, so the
        // two values bracket this fight.
        var currentEvent = new ClanEventWrapper(_eventId);
        _battleResult.bossResult.initialValue = _eventWrapper.eventData.value;
        _battleServer.sendFinishBattle(_battleResult, result =>
        {
            _battleResult.resultRecompense = result;
            _battleResult.rewards = result.recompense;
            // Progress is looked up from the number of enemy sets killed, using the end-of-battle
            // snapshot.
            _battleResult.bossResult.currentValue = currentEvent.getProgressPointsBySet(_battleResult.enemySetKilled);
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
            // Repeat detaches dialogClosed so closing does not navigate back. It then turns off
            // the preview window on the shared parameters and starts a fresh mediator on the same
            // event.
            presenter.onRepeat += () =>
            {
                presenter.onClose -= dialogClosed;
                presenter.close();
                _parameters.isPreviewWindowAvailable = false;
                var mediator = IoCHelper.instantiate<GUIBossMediator>();
                mediator.initBattle(_eventId, _parameters);
            };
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
        // Goes back only when requested, while on a battle screen, and with a screen below it on
        // the stack.
        if (_parameters.isReturnOnPreviousScreen && _guiManager.currentScreen is BattleScreen &&
            _guiManager.screenStackSize > 1)
        {
            _guiManager.openPreviousScreen();
        }
    }

    protected override RecompenseHelper getBattlePrice()
    {
        return new RecompenseHelper();
    }

    /// <summary>
    /// Every branch yields Continue.
    /// </summary>
    private BattleEndMode getBattleEndMode(BattleResult battleResult)
    {
        if (battleResult.isWin)
        {
            if (battleResult.rewards != null && !RecompenseHelperInfo.getInfo(battleResult.rewards).isEmpty)
            {
                return BattleEndMode.Continue;
            }
        }
        else if (_parameters.isReplayButtonAvailable)
        {
            return BattleEndMode.Continue;
        }
        return BattleEndMode.Continue;
    }

    private void checkEventFinished(string ident)
    {
        ClanEventWrapper currentEvent = new ClanEventWrapper(_eventId);
        // Both the ident match and the finished state are required. The handler removes itself
        // before cancelling, so the cancel fires once.
        if (ident == _ident && currentEvent.state == ClanEventWrapper.ClanEventState.finished)
        {
            _clanEventsModel.instance.onClanEventUpdate -= checkEventFinished;
            cancelBattle("clan/event/boss/event_over_message");
        }
    }

    protected override void initStatData()
    {
        base.initStatData();
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvE,
            "battle_reason",
            EventFieldType.td,
            () => "clan_event"
        );

        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvE,
            "event_typr",
            EventFieldType.td16,
            () => "boss"
        );

        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvE,
            "event_id",
            EventFieldType.td16,
            () => _eventId
        );
        // Reports the killed set count as a stage label, e.g. enemySetKilled 3 gives "stage_3";
        // the values are passed as delegates rather than fixed values.
        _statDataAggregator.registerFieldValue(
            FieldGroups.BattlePvE,
            "event_result",
            EventFieldType.td16,
            () => String.Format("stage_{0}", _battleResult.enemySetKilled)
        );
    }
}
