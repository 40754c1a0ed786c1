/*
 * Runs one battle from server request to result screen. The mission subclass starts with
 * initBattle(type, missionId, battleId, parameters), which asks the server for a battle preview.
 * requestBattle parses enemies, buffs, limits and prices from the answer. The optional preview and
 * prepare windows follow, then battlePrepared sends the start request and battleServerPrepared
 * opens the battle screen. From there startBattle builds the model and controller through the
 * screen overload of initBattle. When the controller reports the end, onBattleEnd sends the finish
 * request, and its answer raises onBattleEndReceived. That event releases the final stat and the
 * end dialog. All steps share the mediator's fields, so one mediator instance serves a single
 * battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.Battle.Generator;
using Game.HeroCollection;
using Game.Mercenary;
using Game.Mission;
using Game.Quest;
using Game.Stat;
using Game.TechTree;
using GameGUI;
using GameGUI.Windows;
using Server;
using Server.Auxiliary;

/// <summary>
/// Holds the state shared by every step of the battle flow. Subclasses supply the server battle
/// type, the arena, the price, the start request and the end handling.
/// </summary>
public abstract class GUIBaseBattleMediator : GUIMediator
{
    private const string LogTag = "GUIBattleMediator";
    protected ILog _log;

    protected IBattleServer _battleServer;
    protected IGameModel _gameModel;
    protected IGOHeroFactory _heroFactory;
    protected BattleResult _battleResult;
    protected BattlePreparePresenter _preparePresenter;

    protected IEventDispatcher _eventDispatcher;
    protected IGlobalBuffer _globalBuffer;

    /// <summary>
    /// _enemyId, _activityIdent and _enemies are filled from the preview answer in requestBattle,
    /// before any window or battle reads them.
    /// </summary>
    protected string _enemyId;
    protected string _activityIdent;
    /// <summary>
    /// Each pack is one enemy group; previewEnemies and the preview presenter only look at the
    /// first pack.
    /// </summary>
    protected List<HeroesPack> _enemies;

    protected RecompenseHelper _reward;
    protected RecompenseHelper _battlePrice;

    protected IStatDataAggregator _statDataAggregator;

    /// <summary>
    /// _isAutoBattleActive is what the server's autobattle_enable reports, while _isAutoBattle is
    /// set only when the player actually picks auto battle in autoBattle.
    /// </summary>
    protected bool _isAutoBattleActive;
    protected bool _isAutoBattle;
    protected bool _isAutoBattleDebug;

    protected string _modifier;

    /// <summary>
    /// Set by showBattleEndDialogInner so the end dialog is shown at most once, however often the
    /// controller asks.
    /// </summary>
    protected bool _battleEndShowed;

    /// <summary>
    /// Both come from battle_params.turn_limit; initBattle passes limit minus current, e.g. limit
    /// 30 and current 12 give 18 turns left, and 0 when neither key was sent.
    /// </summary>
    protected int _currentTurnLimit;
    protected int _limitTurnLimit;

    protected BattleFlowParameters _parameters = new BattleFlowParameters();
    protected RecompenseHelper _autoBattlePrice = new RecompenseHelper();
    /// <summary>
    /// Filled in requestBattle from the server's buffs map and handed unchanged to the prepare
    /// window and the battle model.
    /// </summary>
    protected Dictionary<string, float> _enemyBuffs = new Dictionary<string, float>();

    /// <summary>
    /// Starting value only; updateAttackProbability replaces it after every server answer, even
    /// with 0.
    /// </summary>
    protected int _attackProbability = 75;

    private readonly LazyInjection<IHeroCollectionModel> _heroCollectionModel = new LazyInjection<IHeroCollectionModel>();
    private readonly LazyInjection<IMercenaryModel> _mercModel = new LazyInjection<IMercenaryModel>();

    /// <summary>
    /// Raised once the finish answer has been stored in _battleResult; sendStat and the deferred
    /// end dialog wait on it.
    /// </summary>
    protected Action onBattleEndReceived;

    /// <summary>
    /// Copies of hired heroes, taken once in the constructor; getPlayerHeroes looks up team ids
    /// here when the player does not own that hero.
    /// </summary>
    private readonly List<PlayerHero> _mercs = new List<PlayerHero>();

    private string _arenaName;

    protected GUIBaseBattleMediator(ILog log, IGameModel gameModel, IGUIManager guiManager, IGOHeroFactory heroFactory)
        : base(guiManager)
    {
        _log = log;
        _gameModel = gameModel;
        _heroFactory = heroFactory;

        // getBattleServer is virtual and runs inside this base constructor, so an override
        // executes before the subclass constructor body and cannot rely on subclass fields.
        _battleServer = getBattleServer();
        _battleResult = new BattleResult();

        _statDataAggregator = TheGame.ioc.getClass<IStatDataAggregator>(false);
        _eventDispatcher = TheGame.ioc.getClass<IEventDispatcher>(false);
        _globalBuffer = TheGame.ioc.getClass<IGlobalBuffer>(false);

        // Each hire entry is copied with its own id and hero id, so later merc lookups go by the
        // hire id.
        List<HireHeroGO> merc = _mercModel.instance.getHireHeroes();
        foreach (HireHeroGO hho in merc)
        {
            _mercs.Add(hho.hero.copyMerc(hho.id, hho.heroId));
        }

        // Drops stat groups left over from an earlier battle before this mediator registers
        // anything.
        removeStatData();
    }

    /// <summary>
    /// Computed once and cached: a non-empty battleArena in the flow parameters wins, otherwise the
    /// subclass's getArena() is used. An empty result is recomputed on the next read.
    /// </summary>
    protected string arenaName
    {
        get
        {
            if (string.IsNullOrEmpty(_arenaName))
            {
                _arenaName = !string.IsNullOrEmpty(_parameters.battleArena) ? _parameters.battleArena : getArena();
            }
            return _arenaName;
        }
    }

    /// <summary>
    /// When enemy preview is allowed, this returns the first pack's heroes, which is an empty array
    /// if the server sent no enemies. An empty array makes startBattle generate an auto battle and
    /// skips opening the battle screen; otherwise three placeholder heroes are shown.
    /// </summary>
    protected virtual GOHero[] previewEnemies
    {
        get { return _parameters.isEnemyHeroesInPreviewAvailable ? _enemies[0].heroes : GOHeroUnknown.getThree(); }
    }

    protected virtual bool isPauseAutoBattleButtonAvailable
    {
        get { return false; }
    }

    protected virtual bool isHardMode
    {
        get { return false; }
    }

    private void shutdown()
    {
    }

    protected virtual IBattleServer getBattleServer()
    {
        return IoCHelper.instantiate<BattleServer>();
    }

    protected virtual string serverBattleType
    {
        get { return string.Empty; }
    }

    protected virtual BattleType battleType
    {
        get { return BattleType.All; }
    }

    protected virtual string eventId
    {
        get { return null; }
    }

    /// <summary>
    /// 0 means the subclass has no value of its own, and updateAttackProbability then takes the
    /// server's probability_attack.
    /// </summary>
    protected virtual int currentAttackProbability
    {
        get { return 0; }
    }

    protected virtual bool isUseTactic()
    {
        return _gameModel.getGlobalFlag(GlobalFlags.tactics);
    }

    protected virtual bool isUseFatality()
    {
        return _gameModel.getGlobalFlag(GlobalFlags.fatality);
    }

    protected virtual bool isAutobattleEnabled
    {
        get { return true; }
    }

    /// <summary>
    /// Surrender is offered only in a manual battle that is not a boss fight and only while the
    /// surrender_on global flag is set.
    /// </summary>
    protected virtual bool canSurrend()
    {
        return !_isAutoBattle && battleType != BattleType.Boss && _gameModel.getGlobalFlag(GlobalFlags.surrender_on);
    }

    /// <summary>
    /// When the prepare window is enabled, the window's next, auto and close events are tied to
    /// battlePrepared, autoBattle and onPrepareClosed. Without the window the flow goes straight to
    /// battlePrepared.
    /// </summary>
    protected virtual void showPrepareScreen()
    {
        if (_parameters.isPrepareWindowAvailable)
        {
            var prepareParameters = new BattlePreparePresenter.BattlePrepareParameters()
            {
                enemies = previewEnemies,
                price = getBattlePrice(),
                isAutoBattleActive = _isAutoBattleActive,
                isAutoBattleEnabled = isAutobattleEnabled && previewEnemies.Length > 0,
                autobattlePrice = _autoBattlePrice,
                modifier = _modifier,
                enemyBuffs = _enemyBuffs,
                isHardMode = isHardMode,
                _enemyId = _enemyId,
                activityId = _activityIdent,
                battleType = battleType
            };

            _preparePresenter = IoCHelper.instantiate<BattlePreparePresenter>();
            _preparePresenter.init(prepareParameters);
            _preparePresenter.onNext += battlePrepared;
            _preparePresenter.onAutoBattle += autoBattle;
            _preparePresenter.onClose += onPrepareClosed;

            // Stored for the length of the prepare step; onPrepareClosed removes it again if the
            // player backs out.
            _globalBuffer.setDataOfType(GlobalBufferType.LastEnemyParty, previewEnemies);

            // The |= can only turn modality on; an already modal window stays modal when the flag
            // is false.
            _guiManager.currentWindow.isModal |= _parameters.isOpenDialogsModal;
        }
        else
        {
            battlePrepared();
        }
    }

    /// <summary>
    /// Builds the settings, the battle model and the controller, then wires the controller events
    /// back into this mediator. onPrepareClosed also calls it with a null screen, only to obtain a
    /// controller for sending a stat.
    /// </summary>
    protected virtual IBattleController initBattle(IBattleScreen screen)
    {
        var settings = new BattleSettings()
        {
            arenaName = arenaName,
            attackProbability = _attackProbability,
            isUseTactics = isUseTactic(),
            isUseFatality = isUseFatality(),
            canSurrend = canSurrend(),
            isHardMode = isHardMode
        };

        var battleModel = IoCHelper.instantiate<BattleModel>();

        var generator = IoCHelper.instantiate<BattleGenerator>();

        var battleController = IoCHelper.instantiate<BattleController>();

        var techTree = TheGame.ioc.getClass<ITechTreeModel>(false);
        var techTreeBuffs = new Dictionary<string, float>();

        var activeBuffs = techTree.getCurrentBuffs();

        // Only unlocked tech tree buffs count, each at the value of its current level; e.g. levels
        // [0.05, 0.1, 0.15] with current_lvl 1 yield 0.1.
        for (int i = 0; i < activeBuffs.Count; i++)
        {
            var buff = techTree.getBuff(activeBuffs[i]);
            if (buff.playerBuffData.status == TechTreeBuffStatus.locked)
            {
                continue;
            }

            techTreeBuffs.Add(buff.buffData.type, buff.buffData.levels[buff.playerBuffData.current_lvl]);
        }

        _battleResult.battleType = battleType;

        _battleResult.battleType = battleType;
        int turnsLeft = _limitTurnLimit - _currentTurnLimit;

        battleModel.init(_parameters, settings, generator, _battleResult, _isAutoBattle,
            isPauseAutoBattleButtonAvailable, _modifier, turnsLeft,
            techTreeBuffs, _enemyBuffs,
            getPlayerHeroes(), _enemies.ToArray());

        var battleInfo = new BattleInfo()
        {
            type = battleType,
            eventId = eventId
        };

        battleController.init(_parameters, battleModel, screen, settings, battleInfo, _battleResult);
        battleController.onBattleEnd += battleEnd;
        // sendStat subscribes here on each call and removes itself when it runs, so each
        // initialized battle sends its final stat once.
        onBattleEndReceived += sendStat;
        battleController.onShowEndDialog += showBattleEndDialog;
        battleController.onNewBattleStep += sendBattleStepUpdate;

        // Clearing before registering leaves only the current battle's stat fields in the
        // aggregator.
        removeStatData();
        initStatData();

        return battleController;
    }

    /// <summary>
    /// Sleep stays off for the whole battle until battleEnd turns it back on. A battle with no
    /// preview enemies is generated as an auto battle, which is the path used when
    /// battleServerPrepared passes a null screen.
    /// </summary>
    protected virtual void startBattle(BattleScreen screen)
    {
        PhoneUtility.canSleep = false;

        IBattleController controller = initBattle(screen);
        // An empty result with the flag true is sent before the battle starts, while
        // onPrepareClosed uses the flag false.
        controller.sendStat(new BattleResult(), true);

        if (previewEnemies.Length == 0)
        {
            controller.generateAutoBattle();
        }
        else
        {
            controller.startBattle();
        }
    }

    /// <summary>
    /// Called by the controller when the fight finishes. The subclass's end handling starts the
    /// finish request before "battle_complete" is dispatched with the win flag.
    /// </summary>
    protected void battleEnd()
    {
        PhoneUtility.canSleep = true;
        onBattleEnd();
        _eventDispatcher.executeEvent("battle_complete", _battleResult.isWin);
    }

    /// <summary>
    /// Removes itself first so that a later raise of onBattleEndReceived does not send the stat
    /// again.
    /// </summary>
    private void sendStat()
    {
        onBattleEndReceived -= sendStat;

        if (BattleController.instance != null)
        {
            BattleController.instance.sendStat(_battleResult, false);
        }
    }

    /// <summary>
    /// Called by the controller when it wants the result dialog. If the finish answer has not
    /// arrived yet, the dialog is deferred to onBattleEndReceived. The -= before += keeps repeated
    /// requests from stacking several subscriptions.
    /// </summary>
    private void showBattleEndDialog()
    {
        if (_battleEndShowed)
        {
            return;
        }

        if (_battleResult.resultDataReceived)
        {
            showBattleEndDialogInner();
        }
        else
        {
            onBattleEndReceived -= showBattleEndDialogInner;
            onBattleEndReceived += showBattleEndDialogInner;
        }
    }

    /// <summary>
    /// Overrides must call this base to set the guard flag before showing anything.
    /// </summary>
    protected virtual void showBattleEndDialogInner()
    {
        _battleEndShowed = true;
    }

    /// <summary>
    /// The flags are set before battlePrepared so that the start request already carries the auto
    /// battle choice.
    /// </summary>
    protected virtual void autoBattle(bool isDebug)
    {
        _isAutoBattle = true;
        _isAutoBattleDebug = isDebug;
        battlePrepared();
    }

    /// <summary>
    /// Every value is read under "battle.&lt;currentBattleId&gt;", with the id taken from the
    /// battle server when the answer arrives. Enemies, rival id, tour ident, auto battle flag and
    /// price, buffs, modifier, turn limit and attack probability are all stored before onDone runs.
    /// </summary>
    protected void requestBattle(SMBattlePreviewParams parameters, Action<Dictionary<string, object>> onDone, Action<string> onError = null)
    {
        _battleServer.requestBattle(serverBattleType, parameters, (serverAnswer) =>
        {
            _enemies = getEnemyHeroes(serverAnswer);
            _enemyId = getEnemyId(serverAnswer);

            string tourId = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.battle_params.tour_id", _battleServer.currentBattleId), true) as string;
            string tourIdent = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.battle_params.tour_ident", _battleServer.currentBattleId), true) as string;

            // The activity ident is only set when both tour values are present, e.g. ident
            // "spring" and id "7" give "tour_spring_7".
            if (!string.IsNullOrEmpty(tourId) && !string.IsNullOrEmpty(tourIdent))
            {
                _activityIdent = string.Format("tour_{0}_{1}", tourIdent, tourId);
            }

            _isAutoBattleActive = (bool) ObjectUtils.firstByPath(serverAnswer,
                String.Format("battle.{0}.autobattle_enable", _battleServer.currentBattleId), true);

            var parser = new RecompenseParser();

            _autoBattlePrice =
                parser.parse(ObjectUtils.firstByPath(serverAnswer,
                    String.Format("battle.{0}.autobattle_price", _battleServer.currentBattleId), true)) as
                    RecompenseHelper;

            var buffs = ObjectUtils.firstByPath(serverAnswer,
                String.Format("battle.{0}.buffs", _battleServer.currentBattleId),
                true) as Dictionary<string, object>;

            if (buffs != null)
            {
                foreach (KeyValuePair<string, object> element in buffs)
                {
                    // Each buff value goes through ToString and float.Parse, so integer and
                    // fractional server numbers both end up as floats, e.g. 5 becomes 5f.
                    _enemyBuffs.Add(element.Key, float.Parse(element.Value.ToString()));
                }
            }

            var mods = ObjectUtils.firstByPath<List<object>>(serverAnswer,
                String.Format("battle.{0}.modifiers", _battleServer.currentBattleId), true);
            // Only the first modifier is kept; a missing or empty list gives an empty string.
            _modifier = mods != null && mods.Count > 0 ? mods[0] as string : string.Empty;

            var turnLimit = ObjectUtils.firstByPath<Dictionary<string, object>>(serverAnswer,
                String.Format("battle.{0}.battle_params.turn_limit", _battleServer.currentBattleId), true);
            // Each key is optional; a missing key leaves the previous value of that field
            // unchanged.
            if (turnLimit != null)
            {
                if (turnLimit.ContainsKey("current"))
                {
                    _currentTurnLimit = (int) turnLimit["current"];
                }

                if (turnLimit.ContainsKey("limit"))
                {
                    _limitTurnLimit = (int) turnLimit["limit"];
                }
            }

            updateAttackProbability(serverAnswer);

            if (onDone != null)
            {
                onDone.Invoke(serverAnswer);
            }
        });
    }

    /// <summary>
    /// The subclass value wins when non-zero. Otherwise an int probability_attack from the server
    /// is used, and failing that the probability stays 0, not the initial 75. It runs after the
    /// preview answer and again after the start answer.
    /// </summary>
    protected void updateAttackProbability(Dictionary<string,object> data)
    {
        _attackProbability = currentAttackProbability;
        
        if (_attackProbability == 0 && data != null && data.Count > 0)
        {
            var servProb = getAttackProbabilityFromCommand(data);
            if (servProb is int)
            {
                _attackProbability = (int) servProb;
            }
        }
    }


    /// <summary>
    /// Keeps the team order. Owned heroes are built by the factory and marked as player side.
    /// Unowned ids fall back to the merc copies and are tagged with their MercId, and ids found in
    /// neither place are skipped.
    /// </summary>
    protected virtual GOHero[] getPlayerHeroes()
    {
        var heroes = new List<GOHero>();
        List<string> playerHeroIds = _gameModel.player.heroes.team;
        for (int i = 0; i < playerHeroIds.Count; i++)
        {
            string playerHeroId = playerHeroIds[i];
            if (_gameModel.player.heroes.by_id.ContainsKey(playerHeroId))
            {
                PlayerHero playerHero = _gameModel.player.heroes.by_id[playerHeroId];
                GOHero hero = _heroFactory.getHero(playerHeroId, playerHero);
                hero.Side = HeroSide.Player;
                heroes.Add(hero);
            }
            else
            {
                var merc = _mercs.Find(val => val.id == playerHeroId);
                if (merc != null)
                {
                    heroes.Add(merc.goHero);
                    heroes[heroes.Count - 1].MercId = merc.id;
                }
            }
        }
        return heroes.ToArray();
    }

    /// <summary>
    /// Priority: a flat "enemy" list becomes one pack, otherwise each entry of "enemy_set" becomes
    /// its own pack. Without either, a single empty pack is returned, so _enemies[0] always exists
    /// after a request.
    /// </summary>
    protected List<HeroesPack> getEnemyHeroes(Dictionary<string, object> serverAnswer)
    {
        var enemies = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.enemy", _battleServer.currentBattleId), true) as List<object>;
        var enemySet = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.enemy_set", _battleServer.currentBattleId), true) as List<object>;

        if (enemies != null && enemies.Count > 0)
        {
            return getEnemies(enemies);
        }
        if (enemySet != null && enemySet.Count > 0)
        {
            return getEnemiesPack(enemySet);
        }

        return new List<HeroesPack>()
        {
            new HeroesPack()
            {
                heroes = new GOHero[0]
            }
        };
    }

    /// <summary>
    /// Four server fields are tried in order and the first non-empty one wins. If none is present
    /// the result is null, because the lookup's "as string" cast yields null.
    /// </summary>
    protected string getEnemyId(Dictionary<string, object> serverAnswer)
    {
        string enemy = string.Empty;

        enemy = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.battle_params.rival.id", _battleServer.currentBattleId), true) as string;

        if (string.IsNullOrEmpty(enemy))
        {
            enemy = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.battle_params.rival_id", _battleServer.currentBattleId), true) as string;
        }

        if (string.IsNullOrEmpty(enemy))
        {
            enemy = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.battle_params.owner", _battleServer.currentBattleId), true) as string;
        }

        if (string.IsNullOrEmpty(enemy))
        {
            enemy = ObjectUtils.firstByPath(serverAnswer, String.Format("battle.{0}.battle_params.rival.user_id", _battleServer.currentBattleId), true) as string;
        }

        return enemy;
    }

    /// <summary>
    /// Each entry is a dictionary mapped onto a mission hero, built by the factory and marked as
    /// enemy side.
    /// </summary>
    private GOHero[] getHeroes(List<object> heroes)
    {
        GOHero[] result = new GOHero[heroes.Count];
        for (int i = 0; i < heroes.Count; i++)
        {
            var heroEntry = heroes[i] as Dictionary<string, object>;
            GOMissionHero missionHero = MergeObjectUtility.asObject<GOMissionHero>(heroEntry);
            result[i] = _heroFactory.getHero(missionHero.id, missionHero);
            result[i].Side = HeroSide.Enemy;
        }

        return result;
    }

    private List<HeroesPack> getEnemies(List<object> heroes)
    {
        return new List<HeroesPack>()
        {
            new HeroesPack()
            {
                heroes = getHeroes(heroes)
            }
        };
    }

    /// <summary>
    /// Each element of the set must itself be a list of hero entries, giving one pack per element.
    /// </summary>
    private List<HeroesPack> getEnemiesPack(List<object> packs)
    {
        List<HeroesPack> result = new List<HeroesPack>();
        for (int i = 0; i < packs.Count; i++)
        {
            result.Add(new HeroesPack()
            {
                heroes = getHeroes(packs[i] as List<object>)
            });
        }

        return result;
    }

    /// <summary>
    /// Copies heroes in the order of the given ids, dropping ids the collection does not know. The
    /// copies are separate snapshots of the collection at the time of the call.
    /// </summary>
    protected List<PlayerHero> heroesCopy(List<string> heroIds)
    {
        List<PlayerHero> heroesCollection = _heroCollectionModel.instance.allHeroes;
        List<PlayerHero> result = new List<PlayerHero>();

        foreach (string heroId in heroIds)
        {
            var playerHero = heroesCollection.FirstOrDefault(x => x.id == heroId);
            if (playerHero != null)
            {
                result.Add(playerHero.copy());
            }
        }

        return result;
    }

    protected abstract string getArena();

    protected abstract RecompenseHelper getBattlePrice();

    protected abstract void onBattleEnd();

    /// <summary>
    /// Implementations must send the start request; battleServerPrepared and
    /// battleServerPrepareError are its intended callbacks.
    /// </summary>
    protected abstract void battlePrepared();

    /// <summary>
    /// The player closed the prepare window without fighting. A screenless controller is built only
    /// to send an empty stat with the flag false, the enemy party is removed from the global
    /// buffer, and navigation follows.
    /// </summary>
    protected virtual void onPrepareClosed()
    {
        IBattleController controller = initBattle(null);
        controller.sendStat(new BattleResult(), false);

        _globalBuffer.removeFromBuffer(GlobalBufferType.LastEnemyParty);

        dialogClosed();
    }

    /// <summary>
    /// Goes back only when the flow asks for it, the battle screen is on top and there is a screen
    /// below it.
    /// </summary>
    protected virtual void dialogClosed()
    {
        if (_parameters.isReturnOnPreviousScreen && _guiManager.currentScreen is BattleScreen && _guiManager.screenStackSize > 1)
        {
            _guiManager.openPreviousScreen();
            shutdown();
        }
    }

    /// <summary>
    /// Start request failed: the window queue is released and the current window, if there is one
    /// and it is hidden, is shown again.
    /// </summary>
    protected virtual void battleServerPrepareError(string a)
    {
        _guiManager.blockWindowQueue = false;
        if (!(_guiManager.currentWindow == null || _guiManager.currentWindow.isShowed))
        {
            _guiManager.currentWindow.show();
        }
    }

    /// <summary>
    /// The after-battle list is rebuilt from the same ids as the before-battle list. The attack
    /// probability is refreshed from the start answer. With preview enemies the battle screen opens
    /// with startBattle as its ready callback; otherwise startBattle runs at once with no screen.
    /// </summary>
    protected virtual void battleServerPrepared(Dictionary<string, object> message)
    {
        _battleResult.heroesAfterBattle = heroesCopy(_battleResult.heroesBeforeBattle.ConvertAll(hero => hero.id));

        updateAttackProbability(message);
        
        if (previewEnemies.Length > 0)
        {
            _guiManager.openScreen<BattleScreen>(arenaName, startBattle);
        }
        else
        {
            startBattle(null);
        }
    }

    /// <summary>
    /// Reads "battle.&lt;currentBattleId&gt;.probability_attack" from the given answer; a missing
    /// value leaves updateAttackProbability on its current result.
    /// </summary>
    protected virtual object getAttackProbabilityFromCommand(Dictionary<string, object> message)
    {
        return ObjectUtils.firstByPath(message, String.Format("{0}.{1}.{2}", "battle", _battleServer.currentBattleId, "probability_attack"), true);
    }

    /// <summary>
    /// Forwards each step reported by the controller to the server together with the shared result
    /// object.
    /// </summary>
    protected virtual void sendBattleStepUpdate()
    {
        _battleServer.sendBattleStep(_battleResult);
    }

    protected virtual void initStatData()
    {
        
    }

    /// <summary>
    /// Removes every battle stat group the mediators register, so groups from other battle kinds do
    /// not leak into this one.
    /// </summary>
    protected void removeStatData()
    {
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattlePvE);
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattlePvP);
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattlePvPBuiding);
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattlePvPShip);
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattleClanWar);
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattleTreasureHunt);
        _statDataAggregator.removeGroup(StatFieldsName.FieldGroups.BattleHeroStamina);
    }
}

/// <summary>
/// Mission (pve) battles: one mission episode is fought per mediator, with rewards taken from the
/// episode template.
/// </summary>
public class GUIBattleMediator : GUIBaseBattleMediator
{
    private const string LogTag = "GUIBattleMediator";
    protected readonly IMissionHelper _missionHelper;
    
    /// <summary>
    /// Set by initBattle and reused when the player repeats the episode from the end dialog.
    /// </summary>
    protected string _missionId;
    protected string _battleId;
    protected BattleType _type;

    protected MissionWrapper _missionWrapper;

    public GUIBattleMediator(ILog log, IGameModel gameModel, IGUIManager guiManager, IGOHeroFactory heroFactory, IMissionHelper missionHelper) :
        base(log, gameModel, guiManager, heroFactory)
    {
        _missionHelper = missionHelper;
    }

    protected override BattleType battleType
    {
        get
        {
            return _type;
        }
    }

    protected override string serverBattleType
    {
        get
        {
            return "pve";
        }
    }

    /// <summary>
    /// The episode's battle_difficulty; a non-zero value overrides the server's attack probability.
    /// </summary>
    protected override int currentAttackProbability
    {
        get
        {
            return _missionWrapper.missionTemplate.episodes[_battleId].battle_difficulty;
        }
    }

    /// <summary>
    /// Encounter missions use one arena for the whole mission; other missions take it from the
    /// current episode.
    /// </summary>
    protected override string getArena()
    {
        var mission = _missionWrapper.missionTemplate;
        return mission.type == "encounter" ? mission.battle_arena : mission.episodes[_battleId].battle_arena;
    }

    /// <summary>
    /// Entry point for a mission battle. If the mission is not active, only an error is logged and
    /// no request is sent, so nothing else in the flow runs.
    /// </summary>
    public void initBattle(BattleType type, string missionId, string battleId, BattleFlowParameters battleParameters)
    {
        _missionId = missionId;
        _battleId = battleId;
        _parameters = battleParameters;
        _type = type;

        _missionWrapper = _missionHelper.getActiveMission(missionId);
        if (_missionWrapper == null)
        {
            _log.LogErrorFormat(LogTag, "Mission '{0}' hasn't been started!", missionId);
            return;
        }

        requestBattle(new SMBattlePreviewParams() {mission = _missionWrapper.mission.id, episode = battleId}, battleRequested, null);
    }

    /// <summary>
    /// The shown reward is the episode's "win" action rewards. With preview enabled the prepare
    /// window only opens after the preview presenter's next event; otherwise it opens right away.
    /// </summary>
    private void battleRequested(Dictionary<string, object> data)
    {
        var mission = _missionWrapper.missionTemplate;
        _reward = mission.episodes[_battleId].actions["win"].rewards;

        if (_parameters.isPreviewWindowAvailable)
        {
            var presenter = IoCHelper.instantiate<BattlePresenter>();
            presenter.init(_type, _battleId, _enemies[0].heroes, _reward, null);
            presenter.onNext += () => showPrepareScreen();

            _guiManager.currentWindow.isModal |= _parameters.isOpenDialogsModal;
        }
        else
        {
            showPrepareScreen();
        }
    }

    /// <summary>
    /// The team is snapshotted before the start request so the result can compare heroes before and
    /// after.
    /// </summary>
    protected override void battlePrepared()
    {
        _battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);
        _battleServer.sendStartBattle(_isAutoBattle,
            battleServerPrepared,
            battleServerPrepareError);
    }

    /// <summary>
    /// Without an end sequence the final stat is sent immediately. In every case the finish answer
    /// is stored, and resultDataReceived is set before onBattleEndReceived fires, because
    /// showBattleEndDialog checks that flag.
    /// </summary>
    protected override void onBattleEnd()
    {
        if (!_parameters.isShowEndSequence)
        {
            BattleController.instance.sendStat(_battleResult, false);
        }

        _battleServer.sendFinishBattle(_battleResult, result =>
        {
            _battleResult.resultRecompense = result;
            _battleResult.rewards = result.recompense;
            _battleResult.resultDataReceived = true;

            if (onBattleEndReceived != null)
            {
                onBattleEndReceived();
            }
        });
    }

    /// <summary>
    /// With an end sequence the result presenter is shown, and closing it navigates back. Repeat
    /// detaches that close handler so closing does not leave the screen, turns off the preview
    /// window, and starts a new mediator on the same episode with the same parameters object.
    /// Without an end sequence the recompense is disposed directly.
    /// </summary>
    protected override void showBattleEndDialogInner()
    {
        base.showBattleEndDialogInner();

        if (_parameters.isShowEndSequence)
        {
            var end = IoCHelper.instantiate<BattleEndPresenter>();
            end.show(_parameters, _battleResult, getBattleEndMode(_battleResult), _battleResult.resultRecompense);
            end.onClose += dialogClosed;
            end.onRepeat += () =>
            {
                end.onClose -= dialogClosed;
                end.close();
                _parameters.isPreviewWindowAvailable = false;

                var mediator = IoCHelper.instantiate<GUIBattleMediator>();
                mediator.initBattle(_type, _missionId, _battleId, _parameters);
            };
        }
        else
        {
            _battleResult.resultRecompense.Dispose();
        }
    }

    /// <summary>
    /// Same navigation rule as the base version, but without calling shutdown.
    /// </summary>
    protected override void dialogClosed()
    {
        if (_parameters.isReturnOnPreviousScreen && _guiManager.currentScreen is BattleScreen && _guiManager.screenStackSize > 1)
        {
            _guiManager.openPreviousScreen();
        }
    }

    /// <summary>
    /// Mission battles carry no entry price, so the prepare window gets an empty one.
    /// </summary>
    protected override RecompenseHelper getBattlePrice()
    {
        return new RecompenseHelper();
    }

    /// <summary>
    /// A win with non-empty rewards gives Claim, a loss with the replay button enabled gives Retry,
    /// and everything else, including a win with no rewards, gives Continue.
    /// </summary>
    private BattleEndMode getBattleEndMode(BattleResult battleResult)
    {
        if (battleResult.isWin)
        {
            if (battleResult.rewards != null)
            {
                if (!RecompenseHelperInfo.getInfo(battleResult.rewards).isEmpty)
                {
                    return BattleEndMode.Claim;
                }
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

    /// <summary>
    /// Values are registered as lambdas that the aggregator reads later. The captured mission
    /// template and ids must stay valid until the stats are sent.
    /// </summary>
    protected override void initStatData()
    {
        base.initStatData();

        var mission = _missionWrapper.missionTemplate;
        
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE,
             "battle_reason", EventFieldType.td,
            () => "pve");
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE,
            "mission_id", EventFieldType.td16,
            () => _missionId);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE,
            "episode_id", EventFieldType.td16,
            () => _battleId);        
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvE,
            "VIP_type", EventFieldType.pd16,
            () => mission.episodes[_battleId].vip_multiplier_type);
        
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleHeroStamina,
            "mission_id", EventFieldType.td16,
            () => _missionId);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleHeroStamina,
            "episode_id", EventFieldType.td16,
            () => _battleId);
    }


}
