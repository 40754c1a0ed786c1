/*
 * Runs one battle by pairing a battle model, which produces steps, hero state and outcomes, with a
 * battle screen that plays a cutscene sequence for each step. The constructor stores services and
 * publishes the static instance. init builds the state table and, when a view is given, sets up
 * the view, the sequence set and the playback timescale. startBattle then subscribes to view,
 * cutscene-event and dispatcher callbacks and starts the first segment. After that, control loops
 * through playNextSequence: the current state chooses the next state and step, prepareNextSequence
 * picks and loads a cutscene, and the sequence controller's end callback calls playNextSequence
 * again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Core;
using GameGUI;
using GameGUI.Animations;
using Platform;
using Data;
using Data.GameObjects;
using Data.Battle;
using Game.Battle.Generator;
using Game.Quest;
using Game.Sequences;
using Game.Stat;
using CinemaDirector;
using StringInject;

namespace Game.Battle {
	/// <summary>
	/// Gesture results return through gestureComplete and drive the model's next step, while
	/// counters gathered along the way feed updateBattleResult and sendStat. The constructor
	/// overwrites the static field, so instance returns the most recently constructed controller
	/// until shutdownModel sets it to null.
	/// </summary>
	public class BattleController : IBattleController {
		public static BattleController instance {
			get {
				return _instance;
			}
		}
        /// <summary>
        /// init first sets this to the full arena setting, and initView then replaces it with the
        /// part before the first underscore; sound group names are built from this value.
        /// </summary>
        public string currentArena { get; private set; }

		public BattleType battleType {
			get {
				return _battleInfo.type;
			}
		}
		public bool isAutoBattle {
			get {
				return _battleModel.isAutoBattle;
			}
		}
		/// <summary>
		/// Becomes true at the start of startBattle, before onBattleReady fires; nothing here
		/// resets it.
		/// </summary>
		public bool isBattleReady { get; private set; }
		/// <summary>
		/// Set only by onHeroesTurnsCountChanged, when the hero turn count passes the configured
		/// limit and the battle is ended as a loss.
		/// </summary>
		public bool isTreasureHuntStepIsOver { get; private set; }
		public bool isLastTreasureHuntBattle { get; set; }


		static BattleController _instance;
		/// <summary>
		/// The {0} slot receives the sequence set name, so changeSequenceSet("Sequences") reads
		/// from "BattleScenes/Sequences" with the index file index.txt.
		/// </summary>
		const string SequenceFolderPath = "BattleScenes/{0}";
		const string DefaultSequenceFolder = "Sequences";
		const string SequenceIndexFileName = "index.txt";
		/// <summary>
		/// Duration passed to blinkFader by finishBattleImmediately and onAutobattleSkip; their
		/// state changes run inside the blink callback.
		/// </summary>
		const float FaderBlinkTime = 0.5f;

		const string LogTag = "BattleController";
		readonly ILog _log;
		readonly IGUIAnimation _guiAnimation;
		readonly IGameModel _gameModel;
		readonly IScheduler _scheduler;
		readonly IParticlePlayer _particlePlayer;
		readonly IResourceManager _resourceManager;
		readonly IPlatformStuff _platform;
		readonly IGameEffects _gameEffects;
		readonly ILocalization _localization;
		readonly IStat _stat;

		ISequenceLoader _sequenceLoader;
		IBattleModel _battleModel;
		IBattleScreen _battleView;
		IEventDispatcher _eventDispatcher;
		BattleScreen _battleScreen;
		SequenceManager _sequenceManager;
		SequenceController _sequenceController;
		BattleStep _battleStep;
		CutsceneSequence _sequence;
		HeroesManager _heroesManager;
		BattleSettings _battleSettings;
		BattleFlowParameters _battleFlowParameters;
		BattleDifficultyResult _difficulty;

		/// <summary>
		/// Seeded with the current millisecond and shared with the SequenceController; here it
		/// picks among equally ranked cutscenes and picks random targets in auto battle.
		/// </summary>
		RandomWithChance _rnd;

		/// <summary>
		/// Built in initModel with one instance for each state type; playNextSequence uses the
		/// indexer, so a state type missing from this table throws KeyNotFoundException.
		/// </summary>
		Dictionary<BattleStateType, IBattleState> _states;
		IBattleState _battleState;

		/// <summary>
		/// Holds the gesture loaded by showGesture until gestureComplete or gestureData clears it;
		/// shotEnd and hideGesture end the gesture timer only while it is set.
		/// </summary>
		ISpecialGesture _gesture;
		/// <summary>
		/// Null until a gesture completes in the current sequence; several checks treat a value
		/// above 0 as a successful QTE, including socket selection, cutscene type and the damage
		/// effect.
		/// </summary>
		float? _gestureResult;
		object _gestureData;
		/// <summary>
		/// Set in getNextSocketId to force the next state to Dodge, or to Action for _fatality;
		/// playNextSequence reads both flags and then clears them at its end.
		/// </summary>
		bool _freeAttackDodge;
		bool _fatality;
		/// <summary>
		/// Lets showDamage run once per sequence; playNextSequence resets it.
		/// </summary>
		bool _damageShowed;
		/// <summary>
		/// Set by every playNextSequence and cleared by skipCutscene, so the unletterbox callback
		/// stops only the sequence that was playing when the skip began.
		/// </summary>
		bool _isNewSequence;
		/// <summary>
		/// Counts consecutive qualifying free-attack or free-defend shots; the free attack label is
		/// shown on the second one, and any other shot resets the count to 0.
		/// </summary>
		int _freeAttackShotId;
		
		/// <summary>
		/// Makes the battle-end notification fire once, whether cancelBattle or battleFinished
		/// reaches it first; showEndDialog also requires it.
		/// </summary>
		bool _isBattleEndSended;
		BattleInfo _battleInfo;
		BattleResult _battleResult;
		bool _isSurrender;
		bool _isAbilityState;
		/// <summary>
		/// _suspendTime sums the values of suspend events and _suspendCount counts separate
		/// suspensions; _lastFrameCount stores the frame of the last event, with 0 meaning none
		/// yet.
		/// </summary>
		double _suspendTime;
		int _suspendCount;
		float _lastFrameCount;
		/// <summary>
		/// Gesture statistics: successful QTEs, successful free attacks, target selections shown
		/// and target selections completed, all reported by updateBattleResult or sendStat.
		/// </summary>
		int _qteDone;
		int _qteFreeAttackDone;
		int _qteSelectedShowed;
		int _qteSelectedDone;
		DateTime? _startBattleTime;
		/// <summary>
		/// Indexed by tactic id plus one, so ids -1 through 2 map to slots 0 through 3.
		/// </summary>
		int[] _playerTacticsSelected = new int[4];
		/// <summary>
		/// Slot 0 is the time at which a warning appears and slot 1 the time at which the battle is
		/// forfeited; initView replaces these defaults when the battle parameters give at least two
		/// values.
		/// </summary>
		int[] _suspendTimeLimit = new int[] {
			4,
			27
		};
		/// <summary>
		/// Slot 0 is the suspension count that shows the warning and slot 1 the count that
		/// forfeits; initView can replace these values in the same way.
		/// </summary>
		int[] _suspendCountLimit = new int[] {
			4,
			5
		};
        string _arena;

		/// <summary>
		/// Results of each gesture, keyed by the name of the gesture's rect transform; sendStat
		/// reports their average and their count.
		/// </summary>
		Dictionary<string, List<float>> _qteComplete = new Dictionary<string, List<float>>();
		/// <summary>
		/// One counter per player hero, indexed by the hero's position among player heroes;
		/// sendStat reports exactly three slots.
		/// </summary>
		int[] _heroesAbilityCount = new int[3];

		/// <summary>
		/// Recently played cutscenes; a played sequence enters twice (OldSequenceQueueDepth), and
		/// each later match removes one copy, so a sequence is held back for its next two chances.
		/// </summary>
		List<CutsceneSequence> _oldSequences = new List<CutsceneSequence>();
		const float OldSequenceQueueDepth = 2;
		/// <summary>
		/// Suspend events no more than two frames apart from the previous one count as the same
		/// suspension.
		/// </summary>
		const int FrameCountSuspendMinDiff = 2;

		//EVENTS
		public static event Action onBattleReady;
		public event Action<GOHero[]> onHeroesCreate;
		public event Action<CutsceneSequence> onPlayNextSequence;
		public event Action<string> onShowGesture;
		public event Action<float> onGestureComplete;
		public event Action onBattleEnd;
		public event Action onShowEndDialog;
		private event Action<BattleType> _onBattleIsStarted;
		/// <summary>
		/// A handler added after the fight has started is invoked at once with the battle type and
		/// is never stored, so it runs exactly once; handlers added earlier are stored and fired by
		/// startBattle.
		/// </summary>
		public event Action<BattleType> onBattleIsStarted {
			add {
				if (fightStarted) {
					value.Invoke(_battleInfo.type);
				} else {
					_onBattleIsStarted += value;
				}
			}
			remove {
				_onBattleIsStarted -= value;
			}
		}
		public event Action onFreeAttack;
		public event Action<bool> onFreeAttackQTEComplete;
		public event Action<bool> onSelector;
		public event Action onTacticsShowed;
		public event Action onTacticSelected;
		public event Func<string[]> onTacticSet;
		public event Action<int> onPlayerRageChanged;
		public event Action onNewBattleStep;

        /// <summary>
        /// True once startBattle or generateAutoBattle has recorded a start time.
        /// </summary>
        bool fightStarted {
			get {
				return _startBattleTime.HasValue;
			}
		}

		/// <summary>
		/// Only stores services, seeds the random source and publishes the instance; no model or
		/// view exists until init is called.
		/// </summary>
		public BattleController (ILog log, IResourceManager resourceManager, IGUIAnimation guiAnimation, IGameModel gameModel, IScheduler scheduler, IParticlePlayer particlePlayer, IPlatformStuff platform, IGameEffects gameEffects, ILocalization localization, IStat stat, IEventDispatcher eventDispatcher) {
			_log = log;
			_guiAnimation = guiAnimation;
			_gameModel = gameModel;
			_scheduler = scheduler;
			_particlePlayer = particlePlayer;
			_resourceManager = resourceManager;
			_platform = platform;
			_gameEffects = gameEffects;
			_localization = localization;
			_stat = stat;
			_eventDispatcher = eventDispatcher;
			_rnd = new RandomWithChance(DateTime.Now.Millisecond);

			_instance = this;
		}

		/// <summary>
		/// Must be called before startBattle. The model is set first because the later lines and
		/// initView read _battleModel.
		/// </summary>
		public void init(BattleFlowParameters battleFlowParameters, IBattleModel battleModel, IBattleScreen battleView, BattleSettings battleSettings, BattleInfo battleInfo, BattleResult battleResult) {
			_battleSettings = battleSettings;
			_battleFlowParameters = battleFlowParameters;
			initModel(battleModel);
			_battleInfo = battleInfo;
			// With a null view, no view, sequence controller or sequence set is created; the
			// generator settings and the result object are still stored.
			if (battleView != null) {
                // Holds the full arena setting only until initView shortens it.
                currentArena = battleSettings.arenaName;
				initView(battleView, battleSettings.arenaName);
				changeSequenceSet(DefaultSequenceFolder);
			}
			_battleModel.battleGenerator.setAttackProbability(battleSettings.attackProbability);
			_battleModel.battleGenerator.setFatality(battleSettings.isUseFatality);
			_battleResult = battleResult;
		}

		/// <summary>
		/// Every state receives the same log, the model and this controller; the states themselves
		/// choose the next state, the next step and the sequence query.
		/// </summary>
		void initModel(IBattleModel battleModel) {
			_battleModel = battleModel;
			_states = new Dictionary<BattleStateType, IBattleState>() {
				{ BattleStateType.AlliesPresent, new AlliesPresentBattleState(_log, _battleModel, this) },
				{ BattleStateType.Action, new ActionBattleState(_log, _battleModel, this) },
				{ BattleStateType.Dodge, new DodgeBattleState(_log, _battleModel, this) },
				{ BattleStateType.Selector, new SelectorBattleState(_log, _battleModel, this) },
				{ BattleStateType.Neutral, new NeutralBattleState(_log, _battleModel, this) },
				{ BattleStateType.End, new EndBattleState(_log, _battleModel, this) },
				{ BattleStateType.EndLoop, new EndBattleStateLoop(_log, _battleModel, this) },
				{ BattleStateType.PhaseEnd, new PhaseEndBattleState(_log, _battleModel, this) }
			};
		}

		/// <summary>
		/// Wires the view, creates the sequence controller and sets its timescale from the player's
		/// victory counters, then connects the sequence controller's callbacks back into this
		/// class.
		/// </summary>
		void initView(IBattleScreen battleView, string arenaName) {
			_battleView = battleView;
			_battleScreen = _battleView as BattleScreen;
			_battleView.init(_scheduler, _resourceManager, _guiAnimation, _particlePlayer, _platform, _gameEffects);
			_sequenceLoader = _battleView.sequenceLoader;
			_sequenceController = new SequenceController(_log, _sequenceLoader, _rnd);

			IBattleParameters battleParameters = _battleModel.battleParameters;

			float ELOPVE = 0;
			float ELOPVPBuilding = 0;
			float ELOPVPShip = 0;
			float ELOPVPTournament = 0;

			// TryGetValue writes the default 0 when a counter is missing, so an absent counter
			// adds nothing to the sum.
			_gameModel.player.counters.TryGetValue(CountersHelper.CounterType.pve_battle_victory.ToString(), out ELOPVE);
			_gameModel.player.counters.TryGetValue(CountersHelper.CounterType.pvp_building_battle_victory.ToString(), out ELOPVPBuilding);
			_gameModel.player.counters.TryGetValue(CountersHelper.CounterType.pvp_ship_battle_victory.ToString(), out ELOPVPShip);
			_gameModel.player.counters.TryGetValue(CountersHelper.CounterType.pvp_tournament_battle_victory.ToString(), out ELOPVPTournament);

			// The float sum is truncated to int and floored at 0 before it scales the timescale.
			int sumELO = (int)(ELOPVE + ELOPVPBuilding + ELOPVPShip + ELOPVPTournament);
			sumELO = Mathf.Max(sumELO, 0);

			// The timescale is start + step * sumELO, clamped to the range from start to end; for
			// example start 1, step 0.01 and sumELO 30 give 1.3, which becomes 1.2 if the end
			// value is 1.2.
			_sequenceController.init(false, Mathf.Clamp(battleParameters.parameters.startBattleTimescale + battleParameters.parameters.battleTimescaleStep*sumELO, battleParameters.parameters.startBattleTimescale, battleParameters.parameters.endBattleTimescale));

			if (battleParameters.parameters.suspend_time.Count > 1) {
				_suspendTimeLimit = new int[] { battleParameters.parameters.suspend_time[0], battleParameters.parameters.suspend_time[1] };
			}
			if (battleParameters.parameters.suspend_count.Count > 1) {
				_suspendCountLimit = new int[] { battleParameters.parameters.suspend_count[0], battleParameters.parameters.suspend_count[1] };
			}
			_heroesManager = _battleView.heroesManager;

			// Destroying the screen triggers the full shutdown of the controller.
			_battleView.onDestroy += (screen) => screenDestroy(screen);
			// This closes the playback loop: playNextSequence raises onPlayNextSequence, which
			// reaches the sequence controller, and the controller's onSequenceEnd calls
			// playNextSequence again.
			onPlayNextSequence += _sequenceController.playSequence;
			_sequenceController.onSequenceEnd += playNextSequence;
			_sequenceController.onPrepareShot += prepareShot;
			_sequenceController.onShotEnd += shotEnd;
			_sequenceController.onGetNextSocketId += getNextSocketId;
			_sequenceController.onGetNextShot += getNextShot;
			_sequenceController.onLastShot += lastShot;

			// Splits the name at the first underscore; for example "castle_night_rain" gives the
			// arena "castle" and the extras ["night", "rain"], while a name with no underscore
			// gives empty extras.
			string[] remain = new string[0];
			if (arenaName.Contains("_")) {
				int index = arenaName.IndexOf('_');
				remain = arenaName.Substring(index + 1).Split('_');
				arenaName = arenaName.Substring(0, index);
			}
            currentArena = arenaName;
			_battleView.setArena(arenaName, remain);
			_battleView.setModification(_battleModel.modifier);
			_battleView.setAutobattleButtonsActive(_battleModel.isAutoBattle, _battleModel.isPauseAutoBattleButtonAvailable);
			_battleView.setCanShowSurrenderButton(_battleSettings.canSurrend);

			// The turn counter appears only when a positive hero turn limit is set.
			if (_battleModel.heroTurnsLimit > 0) {
				_battleView.showTurnCounter(_battleModel.battleGenerator.heroesTurnsCount, _battleModel.heroTurnsLimit);
			}
		}

		/// <summary>
		/// Called once, from startBattle. Many of these are static events on cutscene-event
		/// classes, which keep a reference to this controller until unsubscribeViewEvent removes
		/// it, so a second subscribed controller would receive the same callbacks.
		/// </summary>
		void initViewBattle() {
			_battleModel.battleGenerator.onCreateSpecialTurn += setPortraitAsSpecial;
			_battleModel.battleGenerator.onCreateSpecialTurn += activateAbilityStat;
			_battleModel.battleGenerator.onAdditionalDamage += showPoisonDamage;
			_battleModel.battleGenerator.onHeroesOrderChange += heroesOrderChange;
			_battleModel.battleGenerator.onRageChanged += rageChanged;
			_battleModel.battleGenerator.onHeroesTurnsCountChanged += onHeroesTurnsCountChanged;
			onHeroesCreate += _battleView.heroesManager.createHeroes;
			_battleView.onUseAbility += _battleModel.useAbility;
			_battleView.onUnletterboxing += skipCutscene;

			_battleView.gestureManager.onGestureComplete += gestureComplete;
			_battleView.gestureManager.onGestureData += gestureData;
			_battleView.onTacticSelected += tacticsSelected;
			_battleScreen.onChangeSpeed += onChangeSpeed;
			_battleScreen.onAutobattleSkip += onAutobattleSkip;
			_battleScreen.onBattleStart += showIntroModifier;
			_battleScreen.onSurrender += surrender;

			ShowGestureGlobal.onShowGesture += showGesture;
			ShowGestureGlobal.onHideGesture += hideGesture;
			HeroDamage.onHeroDamaged += showDamage;
			HeroDamage.onHeroDamaged += _battleScreen.initiativePanel.updatePortraitsPositions;
			HeroChangeWeapon.onChangeWeapon += heroChangeWeapon;
			ChangeWeaponVisible.onChangeWeaponVisible += changeWeaponVisible;
			ShowTactics.onShowTactics += showTactics;
			ShowTactics.onHideTactics += _battleView.tacticsTimeout;
			ShowCurrentTactic.onShowCurrentTactic += showCurrentTactic;
			CameraShake.onCheckCrit += isCritShot;
            CinemaDirector.PlayAnimationEvent.onCheckEnabled += checkAnimOnEnabled;
            PlayAudio.onGetHeroSoundGroups += getHeroSoundGroup;
			ActivateParticle.onPlayParticle += playParticle;

            // Suspend notifications from the dispatcher feed onSuspended, which can forfeit
            // tournament and clan war battles.
            _eventDispatcher.addEventListener("suspend_app", onSuspended);
		}

		/// <summary>
		/// unloadSoundGroups reads heroes and the arena material through the view, so it runs
		/// before the view and sequence controller are shut down; the model is shut down last.
		/// </summary>
		public void shutdown() {
			unsubscribeViewEvent();
            PlayAudio.onGetHeroSoundGroups -= getHeroSoundGroup;
			unloadSoundGroups();
			_sequenceController.shutdown();
			_battleView.shutdown();
			shutdownModel ();
		}

		/// <summary>
		/// Mirrors the subscriptions from initView, initViewBattle and playNextSequence. Removing a
		/// handler that was never added, such as showEndDialog, has no effect on a C# event.
		/// </summary>
		private void unsubscribeViewEvent() {
			_battleModel.battleGenerator.onCreateSpecialTurn -= setPortraitAsSpecial;
			_battleModel.battleGenerator.onCreateSpecialTurn -= activateAbilityStat;
			_battleModel.battleGenerator.onAdditionalDamage -= showPoisonDamage;
			_battleModel.battleGenerator.onHeroesOrderChange -= heroesOrderChange;
			_battleModel.battleGenerator.onRageChanged -= rageChanged;
			_battleModel.battleGenerator.onHeroesTurnsCountChanged -= onHeroesTurnsCountChanged;
			onPlayNextSequence -= _sequenceController.playSequence;
			_sequenceController.onSequenceEnd -= playNextSequence;
			_sequenceController.onPrepareShot -= prepareShot;
			_sequenceController.onShotEnd -= shotEnd;
			_sequenceController.onGetNextSocketId -= getNextSocketId;
			_sequenceController.onGetNextShot -= getNextShot;
			_sequenceController.onLastShot -= lastShot;
			onHeroesCreate -= _battleView.heroesManager.createHeroes;
			_battleView.onUseAbility -= _battleModel.useAbility;
			_battleView.onUnletterboxing -= skipCutscene;
			_battleView.onUnletterboxing -= showEndDialog;

			_battleView.gestureManager.onGestureComplete -= gestureComplete;
			_battleView.gestureManager.onGestureData -= gestureData;
			_battleView.onTacticSelected -= tacticsSelected;
			_battleScreen.onChangeSpeed -= onChangeSpeed;
			_battleScreen.onAutobattleSkip -= onAutobattleSkip;
			_battleScreen.onBattleStart -= showIntroModifier;
			_battleScreen.onSurrender -= surrender;

			ShowGestureGlobal.onShowGesture -= showGesture;
			ShowGestureGlobal.onHideGesture -= hideGesture;
			HeroDamage.onHeroDamaged -= showDamage;
			HeroDamage.onHeroDamaged -= _battleScreen.initiativePanel.updatePortraitsPositions;
			ActivateParticle.onPlayParticle -= playParticle;
			HeroChangeWeapon.onChangeWeapon -= heroChangeWeapon;
			ChangeWeaponVisible.onChangeWeaponVisible -= changeWeaponVisible;
			ShowTactics.onShowTactics -= showTactics;
			ShowTactics.onHideTactics -= _battleView.tacticsTimeout;
			ShowCurrentTactic.onShowCurrentTactic -= showCurrentTactic;
			CameraShake.onCheckCrit -= isCritShot;
            CinemaDirector.PlayAnimationEvent.onCheckEnabled -= checkAnimOnEnabled;

            _eventDispatcher.removeEventListener("suspend_app", onSuspended);
		}

		/// <summary>
		/// After this, _states and the static instance are null, so playNextSequence and instance
		/// must not be used again.
		/// </summary>
		public void shutdownModel() {
			_battleModel.shutdown();
			_states = null;
			_battleState = null;
			_instance = null;
		}

		private void screenDestroy(GUIScreen screen) {
			shutdown();
		}

		/// <summary>
		/// Order matters: view events are subscribed first, then initBattle prepares the view and
		/// model and loads sounds, then startNewSegment plays the first sequence, and only then are
		/// sequences preloaded and the start time recorded.
		/// </summary>
		public void startBattle() {
            isBattleReady = true;
            if (onBattleReady != null) {
                onBattleReady.Invoke();
            }

			// A missing flow parameter object is replaced with a default one, so the start and end
			// sequence flags read later are never null.
			if (_battleFlowParameters == null) {
				_log.Log(LogTag, "battleFlowParameters == null, going for defaults");
				_battleFlowParameters = new BattleFlowParameters();
			}

			initViewBattle();
			initBattle();
			startNewSegment();
			
			// At quality level 3 every sequence any hero could play is preloaded; at other levels
			// only the hit and defend sequences and the swordsman selector sequences are
			// preloaded.
			int qualityOption = QualitySettings.GetQualityLevel();
			if (qualityOption == 3) {
				loadAllSequences();
			} else {
				loadMainSequences();
			}

			// Recording the start time makes fightStarted true; onBattleIsStarted handlers added
			// after this point are invoked immediately.
			_startBattleTime = DateTime.Now;
			_suspendTime = 0;
			_suspendCount = 0;
			_lastFrameCount = 0;

            // Handlers that were stored before the fight began are fired here with the battle
            // type.
            if (_onBattleIsStarted != null) {
                _onBattleIsStarted(battleType);
            }

            if (_gameModel.getGlobalFlag(GlobalFlags.tutorial_finished)) {
				AudioHelper.fireAudioEvent("SetBattleMusic", AudioHelper.AudioEventType.MusicEvent);
			} else {
				AudioHelper.fireAudioEvent("SetTutorialBattleMusic", AudioHelper.AudioEventType.MusicEvent);
			}
		}

		/// <summary>
		/// Resolves the whole battle in the model without playing cutscenes, then runs the end path
		/// and asks for the end dialog straight away.
		/// </summary>
		public void generateAutoBattle () {
			_startBattleTime = DateTime.Now;
			_battleModel.initBattle();
			_battleModel.generateBattle();
			battleFinished();
			showEndDialog();
		}

		public void initBattle(){
			_battleView.startBattle();
			_battleModel.initBattle();
			loadSoundGroups();
		}

		/// <summary>
		/// Setting the flag makes a later battleFinished skip onBattleEnd; the view is told about
		/// the end only if it exists.
		/// </summary>
		public void cancelBattle() {
			if (!_isBattleEndSended) {
				_isBattleEndSended = true;
				if (_battleView != null) {
					_battleView.onBattleEnd();
				}
			}
		}

		/// <summary>
		/// Called at battle start and whenever the model reports a completed segment. Unloads
		/// sounds, resets the step and state, rebuilds heroes and portraits for the next segment,
		/// restores pending player abilities, reloads sounds and plays the first sequence of the
		/// segment.
		/// </summary>
		void startNewSegment() {
			unloadSoundGroups();
			_battleState = null;
			_battleStep = null;

			// Records, before the model advances, the live player heroes whose turn entries after
			// the first one are of Attack type; their abilities are activated again once the new
			// segment's order is sorted.
			List<int> tempHeroIdForSpecialTurn = new List<int>();
			HeroTurnMeta[] heroesTurns = _battleModel.battleGenerator.getTurnOrder();
			bool isFirstHero = true;
			if (heroesTurns != null) {
				foreach (HeroTurnMeta heroTurn in heroesTurns) {
					if (isFirstHero) {
						isFirstHero = false;
						continue;
					}
					GOHero hero = _battleModel.getHero(heroTurn.heroId);
					if (hero != null && hero.IsLive && hero.Side == HeroSide.Player && heroTurn.abilityType == AbilityType.Attack) {
						tempHeroIdForSpecialTurn.Add(heroTurn.heroId);
					}
				}
			}
			// Hero lists and turn order read below describe the new segment, because they are read
			// after this call.
			_battleModel.startNextBattleSegment();
			
			// Fires heroesManager.createHeroes, which initViewBattle subscribed, with the new
			// segment's heroes.
			if (onHeroesCreate != null) {
				onHeroesCreate(_battleModel.getHeroes());
			}
			_battleView.removeAllPortraits();
			GOHero[] heroes = _battleModel.getHeroes();
			// Portraits use the hero's index in the model's array as its id, and only living
			// heroes get one.
			for (int i = 0; i < heroes.Length; i++) {
				if (heroes[i].IsLive) {
					createPortrait(i);
				}
			}
			_battleModel.battleGenerator.initialSortHeroes();
			heroesOrderChange();
			_battleScreen.initiativePanel.animateNewTurn();
			_battleModel.battleGenerator.addRageToSide(HeroSide.Player, 0);

			if (tempHeroIdForSpecialTurn.Count > 0) {
				for (int i = 0; i < tempHeroIdForSpecialTurn.Count; i++) {
					_battleModel.battleGenerator.activateHeroAbility(tempHeroIdForSpecialTurn[i], HeroSide.Player);
				}
			}
			loadSoundGroups();

			// Set 1 continues with the normal state choice, while later sets begin in the PhaseEnd
			// state.
			if (_battleModel.getCurrentSet() == 1) {
				playNextSequence();
			} else {
				playNextSequence(BattleStateType.PhaseEnd);
			}
		}

		public void changeSequenceSet(string setName) {
			SequenceImporter importer = new SequenceImporter(_log, _resourceManager);
			List<CutsceneSequence> sequences = importer.loadSequences(string.Format(SequenceFolderPath, setName), SequenceIndexFileName);
			_sequenceManager = new SequenceManager(_log, sequences);
		}

        /// <summary>
        /// Handler for the sequence controller's onSequenceEnd, so every finished cutscene leads
        /// here.
        /// </summary>
        void playNextSequence() {
            playNextSequence(null);
        }

        /// <summary>
        /// Chooses the next state and step, handles the end of the battle, selects and plays a
        /// cutscene, and then updates the initiative panel, tactics and UI. Some paths call this
        /// method again recursively: when a segment ends, when a failed FreeDefend step is skipped,
        /// or when no sequence is found.
        /// </summary>
        void playNextSequence (BattleStateType? withState) {
			_battleScreen.hideCurrentTactic(false);
			_isNewSequence = true;
			_damageShowed = false;
			_gestureResult = null;
			_isAbilityState = false;

			// A finished segment in a battle that is not finished starts a new segment, which
			// plays its own first sequence.
			if (_battleModel.isBattleSegmentComplete && !_battleModel.isBattleComplete) {
				_log.LogFormat(LogTag, "Start new segment");
				startNewSegment();
				return;
			} 

			// Id of the first hero of the previous step, or -1 before any step; onNewBattleStep
			// fires only when this hero changes.
			int oldStepHero = _battleStep == null ? -1 : _battleStep.Heroes[0].Id;

			// Priority: an explicit state, then the dodge flag, then the fatality flag, then the
			// first state of the battle (AlliesPresent if a start sequence is wanted), and
			// otherwise the current state's own next state.
			BattleStateType stateType;
			if (withState != null) {
				stateType = (BattleStateType)withState;
			} else if (_freeAttackDodge) {
				stateType = BattleStateType.Dodge;
			} else if (_fatality) {
				stateType = BattleStateType.Action;
			} else if (_battleState == null) {
				stateType = _battleFlowParameters.isShowStartSequence ? BattleStateType.AlliesPresent : BattleStateHelper.getBattleState(_battleModel);
			} else {
				stateType = _battleState.getNextState();
			}

			// When a start sequence is not wanted, the first state comes from BattleStateHelper.
			if (stateType == BattleStateType.End && _battleModel.isBattleComplete) {
				// With an end sequence, the battle is finished and the sequence plays, and tapping
				// the letterbox now opens the end dialog instead of skipping. Without one, the
				// dialog is shown at once and nothing else plays.
				if (_battleFlowParameters.isShowEndSequence) {
					battleFinished();
				} else {
					battleFinished();
					showEndDialog();
					return;
				}
				_battleView.onUnletterboxing -= skipCutscene;
				_battleView.onUnletterboxing += showEndDialog;
			}
			// Only on the first move into EndLoop: show the dialog, switch the UI to the complete
			// state and keep the camera where it is.
			if (stateType == BattleStateType.EndLoop && !(_battleState is EndBattleStateLoop)) {
				showEndDialog();
				_battleView.toggleUI(BattleInterface.BattleComplete);
				CutscenePlayer player = SceneUtils.objectOfType<CutscenePlayer>();
				if (player != null) {
					player.retainCameraPosition = true;
				}
			}
			_battleState = _states[stateType];

			// After a free-attack dodge, the model's current step is replayed instead of asking
			// the state for a new step.
			if (_freeAttackDodge) {
				_battleStep = _battleModel.currentStep;
			} else {
				_battleStep = _battleState.getNextStep();
			}
			if (_battleStep != null) {
				// isWin being null means the battle is not decided; the result is refreshed only
				// when someone listens to onNewBattleStep.
				if (_battleModel.isWin == null && _battleStep.Heroes[0].Id != oldStepHero) {
					if (onNewBattleStep != null) {
						updateBattleResult();
						onNewBattleStep();
					}
				}
			}
			// Any action type whose name contains "Fatality", FatalityDefend included, or the End
			// state removes every tutorial tip, going through the list from the end.
			if ((_battleStep != null && _battleStep.ActionType.ToString().Contains(SequenceType.Fatality.ToString())) || stateType == BattleStateType.End) {
				TutorialTip[] tips = SceneUtils.objectsFromAll<TutorialTip>();
				if (tips != null) {
					for (int i = tips.Length - 1; i >= 0; i--) {
						_eventDispatcher.executeEvent("tip_remove", tips[i].name);
					}
				}
			}
			// A FreeDefend step whose QTE is already known to have failed plays nothing and moves
			// straight on to the next step.
			if (_battleStep != null && _battleStep.ActionType == SequenceType.FreeDefend && _battleStep.isQTEWin != null && _battleStep.isQTEWin == false) {
				playNextSequence();
			} else {
				// On false, prepareNextSequence has already logged the problem and advanced to the
				// next step, so this call must stop here.
				if (!prepareNextSequence()) {
					return;
				}
				_log.LogFormat(LogTag, "Is shooter sequence: {0}", _sequence.isShooting);

				if (_sequence != null && _battleStep != null && onPlayNextSequence != null) {
					onPlayNextSequence(_sequence);
				}

				// Tells selector listeners whether the attacker has any enemies of the faction its
				// ability targets.
				if (stateType == BattleStateType.Selector && onSelector != null) {
					onSelector(getHatedEnemies().Count > 0);
				}
			}

			// Highlights the attacker and its defenders in the initiative panel; in the selector
			// state no defender is highlighted because the target is not chosen yet.
			if (_battleModel.currentStep != null) {
				BattleStepHero sourceAttacker = Array.Find(_battleModel.currentStep.Heroes, hero => hero.Role == HeroRole.Attacker);
				BattleStepHero[] sourceDefenders = Array.FindAll(_battleModel.currentStep.Heroes, hero => hero.Role == HeroRole.Defender);
				int[] destinationDefenders = Array.ConvertAll(sourceDefenders, defender => defender.Id);

				if (_battleState is SelectorBattleState) {
					destinationDefenders = new int[] { };
				}

				_battleView.initiativePanel.animateNewTurn(sourceAttacker.Id, destinationDefenders);
				// Ability names are shown for Special actions, detected by the name containing
				// "Special", or for a passive ability; _isAbilityState keeps a passive-ability
				// free attack from counting toward the free attack label in prepareShot.
				if (stateType != BattleStateType.Selector) {
					if (_battleModel.currentStep.ActionType.ToString().Contains(SequenceType.Special.ToString())) {
						showPortraitSpecialName(_battleModel.currentStep.SpecialName);
					} else if (_battleModel.currentStep.PassiveAbility != null) {
						_isAbilityState = true;
						showPortraitSpecialName(_battleModel.currentStep.PassiveAbility.AbilityName);
					}

					if (_battleModel.currentStep.ActionType == SequenceType.Poison || _battleModel.currentStep.ActionType == SequenceType.PoisonDefend || _battleModel.currentStep.ActionType == SequenceType.PoisonDeath || _battleModel.currentStep.ActionType == SequenceType.PoisonDefendDeath) {
						_battleView.initiativePanel.showState(_battleModel.currentStep.Heroes[0].Id, _localization.localizedOrKey("battle/action/poisoned/name"), true);
					}
					if (_battleModel.currentStep.ActionType == SequenceType.Stun || _battleModel.currentStep.ActionType == SequenceType.StunDefend) {
						_battleView.initiativePanel.showState(_battleModel.currentStep.Heroes[0].Id, _localization.localizedOrKey("battle/action/stunned/name"), true);
					}
					// The dodge label goes on the step's second hero, while the poison and stun
					// labels go on the first.
					if (_battleModel.currentStep.ActionType == SequenceType.Dodge || _battleModel.currentStep.ActionType == SequenceType.DodgeDefend) {
						_battleView.initiativePanel.showState(_battleModel.currentStep.Heroes[1].Id, _localization.localizedOrKey("battle/action/dodge/name"), false);
					}
				}

				// With tactics on, the player's current tactic is shown while an enemy attack
				// (Defend or DefendDeath) plays in the Action state and hidden otherwise; in auto
				// battle it is also shown on player Hit steps.
				if (_battleSettings.isUseTactics) {
					if ((_battleModel.currentStep.ActionType == SequenceType.Defend || _battleModel.currentStep.ActionType == SequenceType.DefendDeath) && stateType == BattleStateType.Action) {
						_battleView.showCurrentTactic(_battleModel.getCurrentTactic(), false);
					} else {
						_battleView.hideCurrentTactic(false);
					}
				}
				if (_battleSettings.isUseTactics && _battleModel.isAutoBattle && _battleModel.currentStep.ActionType == SequenceType.Hit && stateType == BattleStateType.Action && isPlayerTurn()) {
					_battleView.showCurrentTactic(_battleModel.getCurrentTactic(), true);
				}
			}

			// The modifier display on dodge covers the Dodge state as well as dodge action types.
			bool isDodgeStep = stateType == BattleStateType.Dodge || (_battleStep != null && (_battleStep.ActionType == SequenceType.DodgeDefend || _battleStep.ActionType == SequenceType.Dodge));
			if (isDodgeStep && _battleModel.battleGenerator.modification.isShowOnDodge) {
				_battleScreen.showModification();
			}
			_battleScreen.setDefaultBloom();
			// Surrender is offered only during the enemy's turn and only while the battle is not
			// finished.
			_battleScreen.setCanShowSurrenderButton(_battleSettings.canSurrend && !isPlayerTurn() && !_battleModel.isBattleComplete);
			// The forced-state flags are used only once, by the state choice above.
			_freeAttackDodge = false;
			_fatality = false;
		}

		/// <summary>
		/// Shows the ability name on the acting hero's portrait; the battle description is filled
		/// with the ability's fields through Inject, and stays empty when the hero has no ability
		/// with that name.
		/// </summary>
		void showPortraitSpecialName(string abilityName) {
			BattlePortrait selectedPortrait = _battleView.initiativePanel.getPortraitById(_battleModel.currentStep.Heroes[0].Id);
			if (selectedPortrait != null) {
				string specialDescription = string.Empty;
				GOHeroAbility ability = _battleModel.getHero(_battleModel.currentStep.Heroes[0].Id).HeroAbilities.Find(ability1 => ability1.AbilityName == abilityName);
				if (ability != null) {
					specialDescription = _localization.localizedOrKey(string.Format("hero/ability/{0}/description_battle", abilityName));
					specialDescription = specialDescription.Inject(ability);
				}
				selectedPortrait.showSpecialName (_localization.localizedOrKey(string.Format("hero/ability/{0}/name", abilityName)), specialDescription);
			}
		}

		/// <summary>
		/// Returns false only when no sequence matches, after logging the step details and
		/// advancing with playNextSequence. Otherwise it picks a cutscene that was not used
		/// recently, of the highest priority, at random, sets the UI mode and loads it.
		/// </summary>
		bool prepareNextSequence() {
			SequenceQuery query = _battleState.getSequenceQuery(_battleStep);
			List<SequenceType> actionTypes = null;
			if (query.actions != null) {
				actionTypes = new List<SequenceType>();
				// For a death step, a query that contains Defend or FreeDefend is narrowed to just
				// DefendDeath or FreeDefendDeath; if both are present, Defend wins.
				if (query.actions.Contains(SequenceType.Defend) && _battleStep.isDeathType) {
					actionTypes.Add(SequenceType.DefendDeath);
				} else if (query.actions.Contains(SequenceType.FreeDefend) && _battleStep.isDeathType) {
					actionTypes.Add(SequenceType.FreeDefendDeath);
				} else {
					actionTypes = query.actions;
				}
			}
			// The new query holds the chosen action list; the other criteria are copied from the
			// state's query.
			SequenceQuery newQuery = new SequenceQuery {
				actions = actionTypes,
				categories = query.categories,
				heroes = query.heroes,
				specialName = query.specialName,
                arena = query.arena
			};


            List<CutsceneSequence> sequences = _sequenceManager.selectSequences (newQuery);
			if (sequences.Count == 0) {
				string heroData = string.Empty;
				string debugMessage = "Prepare";
				BattleStep battleStep = _battleModel.currentStep;
				if (battleStep != null) {
					for (int i = 0; i < battleStep.Heroes.Length; i++) {
						GOHero hero = _battleModel.getHero(battleStep.Heroes[i].Id);
						heroData += string.Format("{0} ({1},{2}); ", hero.HeroName, battleStep.Heroes[i].Role.ToString(), hero.heroType);
					}
					debugMessage = string.Format("Action data: specialName: {0}, action: {1}, isDeath: {2}, heroes: {3}", battleStep.SpecialName, battleStep.ActionType, battleStep.isDeathType, heroData);
				}
				_log.LogError(LogTag, "Sequence not found! " + debugMessage);
				playNextSequence();
				return false;
			}

			// Keeps the full match list so it can be restored if the history filter removes every
			// candidate.
			CutsceneSequence[] tempSequences = sequences.ToArray();
			int tempSeqCount = sequences.Count;

			int tempCount = sequences.Count - 1;
			// Each candidate found in the history removes one copy from the history and drops out
			// of this round; for example, if A and B match and A played last, A is skipped now and
			// once more, then allowed again.
			for (int i = tempCount;  i >= 0; i--) {
				int oldSeqIndex = _oldSequences.FindIndex(sequence => sequence == sequences[i]);
				if (oldSeqIndex > -1) {
					_oldSequences.RemoveAt(oldSeqIndex);
					sequences.RemoveAt(i);
				}
			}

			// If every candidate was recently used, the filter is dropped and the full list is
			// used.
			if (sequences.Count == 0) {
				sequences = new List<CutsceneSequence>(tempSequences);
			}

			List<CutsceneSequence> entablatureSequences = getMostPrioritiesSequences(sequences);
			_sequence = entablatureSequences[_rnd.Next(entablatureSequences.Count)];

			// Only a pick made from several candidates is recorded, so a cutscene that is the only
			// match never blocks itself.
			if (tempSeqCount > 1) {
				for (int i = 0; i < OldSequenceQueueDepth; i++) {
					_oldSequences.Add(_sequence);
				}
			}
			// Skippable cutscenes use letterbox mode; other cutscenes restore the battle UI unless
			// the battle is finished.
			if (_sequence.isSkipable) {
				_battleView.toggleUI(BattleInterface.LetterboxMode);
			} else if (!_battleModel.isBattleComplete) {
				_battleView.toggleUI(BattleInterface.Battle);
			}
			_sequenceLoader.loadSequence(_sequence);
			return true;
		}

		/// <summary>
		/// Sorts the list in place, highest priority first, and returns the leading run that shares
		/// the top priority; for example, priorities [1, 3, 3, 2] give the two entries with
		/// priority 3. A null or empty list gives an empty list.
		/// </summary>
		List<CutsceneSequence> getMostPrioritiesSequences(List<CutsceneSequence> sequences) {
			List<CutsceneSequence> mostPrioritiesSequences = new List<CutsceneSequence>();
			if (sequences == null || sequences.Count == 0) {
				return mostPrioritiesSequences;
			}
			sequences.Sort((sequence1, sequence2) => sequence2.priority.CompareTo(sequence1.priority));
			float mostPriority = sequences[0].priority;

			for (int i = 0; i < sequences.Count; i++) {
				if (sequences[i].priority == mostPriority) {
					mostPrioritiesSequences.Add(sequences[i]);
				} else {
					break;
				}
			}
			return mostPrioritiesSequences;
		}

		/// <summary>
		/// Assigns a battle hero to each hero slot in the shot, then sets up gesture, slow motion
		/// and cutscene type for the shot and updates the free-attack shot count.
		/// </summary>
		void prepareShot(SequenceShotBase currentShot) {
			// Snapshot of the model's current step heroes; getHeroByRole uses it to prefer heroes
			// that took no damage.
			List<BattleStepHero> currentHeroes = _battleModel.currentStep != null && _battleModel.currentStep.Heroes != null ? new List<BattleStepHero>(_battleModel.currentStep.Heroes) : null;
			List<SequenceShotHero> sequenceShotHeroes = currentShot.heroes;
			// Slots are sorted by internal name using ordinal comparison, so heroes are assigned
			// to slots in a fixed order.
			sequenceShotHeroes.Sort((shotHero1, shotHero2) => String.Compare(shotHero1.internalHeroName, shotHero2.internalHeroName, StringComparison.Ordinal));
			// These copies shrink as getHeroByRole claims heroes, so each slot gets a different
			// hero.
			List<BattleStepHero> battleStepHeroes = new List<BattleStepHero>(_battleStep.Heroes);
			bool isQteScene = _battleModel.currentStep != null && (_battleModel.currentStep.ActionType == SequenceType.FreeAttack || _battleModel.currentStep.ActionType == SequenceType.FreeDefend); 
			bool hasSpecialScene = _battleModel.currentStep != null && _battleModel.currentStep.ActionType.ToString().Contains(SequenceType.Special.ToString());
			bool heroSideIsPlayer = _battleStep.Heroes.Length > 0 && _battleStep.Heroes[0].Side == HeroSide.Player;

			List<GOHero> heroes = new List<GOHero>(_battleModel.getHeroes());
			for (int i = 0; i < sequenceShotHeroes.Count; i++) {
				var shotHero = sequenceShotHeroes[i];
				// A slot with no matching hero is left empty.
				int heroId = getHeroByRole(shotHero, battleStepHeroes, heroes, currentHeroes, currentShot.setDeadHeroes);
				if (heroId == -1) {
					continue;
				}
				HeroController controller = _heroesManager.getHero(heroId);
				_heroesManager.setWeapons(controller, _battleModel.getHero(heroId).Weapon);
				_sequenceController.prepareHero(controller, shotHero.internalHeroName);
			}

			// A QTE shot enables the gesture. Slow motion is used for free attack, free defend and
			// special steps, but not on the QTE shot itself.
			_sequenceController.prepareGesture((currentShot as SequenceShot).isQTEScene);
			_sequenceController.prepareSlowmo(heroSideIsPlayer, (isQteScene || hasSpecialScene) && !(currentShot as SequenceShot).isQTEScene);
			if (_battleModel.currentStep != null) {
				// The cutscene type reflects whether the gesture in this sequence already
				// succeeded.
				_sequenceController.prepareShotWithType(_battleModel.currentStep.getCutsceneType(_gestureResult != null && _gestureResult > 0));
			}

			if (_battleModel.currentStep != null) {
                // Selector-state shots, and free attacks that come from a passive ability, reset
                // the count instead of adding to it.
                if (!(_battleState is SelectorBattleState) && ((_battleModel.currentStep.ActionType == SequenceType.FreeAttack && !_isAbilityState) || _battleModel.currentStep.ActionType == SequenceType.FreeDefend)) {
					_freeAttackShotId++;
					if (_freeAttackShotId == 2) {
						_battleView.initiativePanel.showState(_battleModel.currentStep.Heroes[0].Id, _localization.localizedOrKey("battle/action/freeattack/name"), false);
					}
				} else {
					_freeAttackShotId = 0;
				}
			}
		}

		/// <summary>
		/// Lets an animation event play unless it is marked to turn off on death and the hero at
		/// that position is dead or unknown to the model; a position with no hero returns true.
		/// </summary>
		bool checkAnimOnEnabled(string heroPosition, bool turnOffOnDeath) {
			if (turnOffOnDeath) {
				HeroController heroController = _sequenceController.getHeroByPosition(heroPosition);
				if (heroController != null) {
					int heroId = _heroesManager.getHeroId(heroController);
					GOHero hero = _battleModel.getHero(heroId);
					return hero == null ? false : hero.IsLive;
				}
			}
			return true;
		}

		/// <summary>
		/// Picks a step hero with the slot's role, preferring one whose current damage is 0, and
		/// removes it from both lists; the result is that hero's step id.
		/// </summary>
		int getHeroByRole(SequenceShotHero shotHero, List<BattleStepHero> battleStepHeroes, List<GOHero> heroes, List<BattleStepHero> currentHeroes = null, bool isSetDeadHeroes = false) {
			int heroIndex = -1;
			// If the step has no hero with that role, it falls back to the first remaining model
			// hero on the turn side (for an attacker) or the other side (for a defender), dead
			// heroes allowed only when isSetDeadHeroes is set, and returns that hero's model
			// index. It returns -1 when no hero is found.
			if (currentHeroes != null) {
				heroIndex = battleStepHeroes.FindIndex(hero => hero.Role == shotHero.heroRole && currentHeroes.Find(h => h.Id == hero.Id) != null && currentHeroes.Find(h => h.Id == hero.Id).Damage.fullDamage == 0);
			}
			if (heroIndex == -1) {
				heroIndex = battleStepHeroes.FindIndex(hero => hero.Role == shotHero.heroRole);
			}
			int heroNumber = -1;

			if (heroIndex != -1) {
				heroNumber = battleStepHeroes[heroIndex].Id;
				battleStepHeroes.RemoveAt(heroIndex);
				heroes.Remove(_battleModel.getHero(heroNumber));
			} else {
				GOHero foundHero = null;
				switch (shotHero.heroRole) {
					case HeroRole.Attacker:
						foundHero = heroes.Find(goHero => (isSetDeadHeroes || goHero.IsLive) && goHero.Side == _battleStep.turnSide);
						break;
					case HeroRole.Defender:
						foundHero = heroes.Find(goHero => (isSetDeadHeroes || goHero.IsLive) && goHero.Side != _battleStep.turnSide);
						break;
				}
				if (foundHero != null) {
					heroNumber = _battleModel.getHeroIndex(foundHero);
					heroes.Remove(foundHero);
				}
			}
			return heroNumber;
		}

		/// <summary>
		/// Hides every hero when a shot ends and ends the timer of a gesture that is still active.
		/// </summary>
		void shotEnd(SequenceShotBase endedShot) {
			_heroesManager.hideAllHeroes();
			if (_gesture != null) {
				_battleView.gestureManager.endGestureTime(null);
			}
		}

		/// <summary>
		/// Free-attack success on a dodge step, or a first Hit shot that the model rates as
		/// fatality, stops the sequence and sets a flag so playNextSequence replays in the Dodge or
		/// Action state.
		/// </summary>
		int getNextSocketId(SequenceShot endedShot) {
			BattleStep step = _battleModel.currentStep;
			if (step != null && _battleStep != null && _battleStep.SpecialName == "free_attack" && _gestureResult != null && _gestureResult > 0) {
				if (step.ActionType == SequenceType.Dodge || step.ActionType == SequenceType.DodgeDefend) {
					_freeAttackDodge = true;
					_sequenceController.stopSequence();
					return 0;
				}
			} 

			if (step != null && _battleStep != null && _battleStep.ActionType == SequenceType.Hit && _sequenceController.isFirstShot) {
				if (_battleModel.isFatality()) {
					_fatality = true;
					_sequenceController.stopSequence();
					return 0;
				}
			}

			if (endedShot == null || _battleModel.currentStep == null) {
				return 0;
			}
			// After a QTE shot, a death Hit or FreeAttack goes to socket 2, success to 0, and
			// failure or no result to 1; any other shot goes to 0.
			if (endedShot.isQTEScene) {
				if (_battleModel.currentStep != null) {
					if (_battleModel.currentStep.ActionType == SequenceType.Hit || _battleModel.currentStep.ActionType == SequenceType.FreeAttack) {
						if (_battleModel.currentStep.isDeathType) {
							return 2;
						}
					}
				}
				return _gestureResult != null && _gestureResult > 0 ? 0 : 1;
			}

			return 0;
		}

		/// <summary>
		/// Returns a shot index, with -1 meaning no choice. For a three-shot area free attack, the
		/// chance to match depends on how many defenders took 0 damage: none gives 1, one gives
		/// 0.5, more give 0.
		/// </summary>
		int getNextShot(List<SequenceShot> shots) {
			BattleStep step = _battleModel.currentStep;
			if (step == null) {
				return -1;
			}
			if (step.SpecialName == "aoe_free_attack" && shots != null && shots.Count == 3) {
				int defendedHeroCount = 0;
				for (int i = 0; i < step.Heroes.Length; i++) {
					if (step.Heroes[i].Role == HeroRole.Defender && step.Heroes[i].Damage.fullDamage == 0) {
						defendedHeroCount++;
					}
				}
				float nextShotChance = 0;
				if (defendedHeroCount == 0) {
					nextShotChance = 1;
				} else if (defendedHeroCount == 1) {
					nextShotChance = 0.5f;
				}
				// For example, two defenders with one unharmed select the shot whose chance is
				// 0.5, with shot 0 as the fallback when none matches.
				int nextShotIndex = shots.FindIndex(shot => shot != null && shot.chance == nextShotChance);
				if (nextShotIndex >= 0) {
					return nextShotIndex;
				}
				return 0;
			}

			// A crit that does not kill selects the win shot, or -1 if the list has none.
			if (step.IsCrit && !step.isDeathType){
				return shots.FindIndex(shot => shot != null && shot.isWinShot);
			}

			return -1;
		}

		public void generateBattleStepWithResult(float result) {
			_battleModel.generateNextBattleStepWithQTE(result);
		}

		/// <summary>
		/// Runs once and only while someone listens to onBattleEnd; with no listener the flag stays
		/// false, so a later call can still fire.
		/// </summary>
		void battleFinished() {
			if (!_isBattleEndSended && onBattleEnd != null) {
				_isBattleEndSended = true;
				updateBattleResult();
				// The view is told about the end only when the model reports a non-empty last
				// enemy set.
				if (_battleModel.getLastEnemiesSet() != null && _battleModel.getLastEnemiesSet().Count > 0) {
					_battleView.onBattleEnd();
				}
				onBattleEnd();
			}
		}

		/// <summary>
		/// Fires only after the battle end was sent, so showing the dialog cannot come before the
		/// end notification.
		/// </summary>
		void showEndDialog() {
			if (_isBattleEndSended) {
				if (onShowEndDialog != null) {
					onShowEndDialog();
				}
			}
			
		}

		/// <summary>
		/// QTE counts are written only in manual battles. A victory is flawless when every player
		/// hero lost at most 1 health point; for example 100 max and 99 current stays flawless,
		/// while 98 does not.
		/// </summary>
		void updateBattleResult() {
			if (!_battleModel.isAutoBattle) {
				_battleResult.qteWinCount = _qteDone;
				_battleResult.qteFreeAttackCount = _qteFreeAttackDone;
			}
			_battleResult.dmg = (int)_battleModel.battleGenerator.dmg;
			_battleResult.dmg_taken = (int)_battleModel.battleGenerator.dmg_taken;
			_battleResult.heal = (int)_battleModel.battleGenerator.heal;
			_battleResult.enemySetKilled = _battleModel.getKilledSet();
            _battleResult.turn_count = _battleModel.battleGenerator.heroesTurnsCount;

			GOHero[] playerHeroes = _battleModel.getHeroes(HeroSide.Player);
			GOHero[] enemyHeroes = _battleModel.getHeroes(HeroSide.Enemy);
			List<int> playerHeroesKilled = new List<int>();
			List<int> enemyHeroesKilled = new List<int>();
			bool flawlessVictory = true;

			for (int i = 0; i < playerHeroes.Length; i++) {
				if (playerHeroes[i].BaseMaxHealth - playerHeroes[i].CurrentHealth > 1) {
					flawlessVictory = false;
				}
				// The kill arrays hold one entry per hero in model order for each side: 1 for dead
				// and 0 for alive.
				playerHeroesKilled.Add(playerHeroes[i].IsLive ? 0 : 1);
			}

			for (int i = 0; i < enemyHeroes.Length; i++) {
				enemyHeroesKilled.Add(enemyHeroes[i].IsLive ? 0 : 1);
			}

			_battleResult.team_killed = playerHeroesKilled.ToArray();
			_battleResult.enemy_killed = enemyHeroesKilled.ToArray();
			_battleResult.flawless_victory = flawlessVictory ? 1 : 0;
		}

		/// <summary>
		/// Handler for the screen's battle start; it shows the modifier only during the opening
		/// AlliesPresent state when the modifier asks for it.
		/// </summary>
		void showIntroModifier() {
			if (_battleState is AlliesPresentBattleState && _battleModel.battleGenerator.modification.isShowOnIntro) {
				_battleScreen.showModification();
			}
		}

		bool isCritShot() {
			if (_battleModel.currentStep == null) {
				return false;
			}
			return _battleModel.currentStep.IsCrit;
		}

        /// <summary>
        /// Returns the audio group of the hero placed at a cutscene position, or an empty string
        /// when no hero is there.
        /// </summary>
        string getHeroSoundGroup(string heroPosition) {
            string group = string.Empty;
            HeroController heroController = _sequenceController.getHeroByPosition(heroPosition);
            if (heroController != null) {
                group = heroController.audioGroup;
            }
            return group;
        }

		void heroChangeWeapon(string positionName, string weaponName) {
			HeroController controller = _sequenceController.getHeroByPosition(positionName);
			if (controller != null) {
				_heroesManager.setWeapons(controller, weaponName);
			}
		}

		void changeWeaponVisible(string heroPosition, bool showRight, bool showLeft) {
			HeroController controller = _sequenceController.getHeroByPosition(heroPosition);
			if (controller != null) {
				_heroesManager.changeWeaponsVisible(controller, showRight, showLeft);
			}
		}

		void createPortrait(int heroNum) {
			GOHero hero = _battleModel.getHero(heroNum);
			_battleView.createPortrait(heroNum, hero, hero.HeroName);
		}

        /// <summary>
        /// Handler for the generator's special-turn event; it marks the portrait and repositions
        /// the portraits.
        /// </summary>
        void setPortraitAsSpecial(int heroId, bool isActiveSpecial) {
			_battleScreen.initiativePanel.setPortraitSpecial(heroId, isActiveSpecial);
			_battleScreen.initiativePanel.updatePortraitsPositions();
		}

		/// <summary>
		/// Places portraits in turn order by first appearance, skipping passive entries and
		/// updating buff icons. A hero gets the special icon if its first entry is Active or a
		/// later entry is Attack; for example, entries [3 Attack, 5 Active, 3 Attack] mark both 3
		/// and 5.
		/// </summary>
		void heroesOrderChange() {
			HeroTurnMeta[] heroesTurn = _battleModel.battleGenerator.getTurnOrder();

			_battleView.initiativePanel.startArrangePortraits();

			Dictionary<int, bool> isHeroHaveAttackIcon = new Dictionary<int, bool>();
			for (int i = 0; i < heroesTurn.Length; i++) {
				if (heroesTurn[i].abilityType == AbilityType.Passive) {
					continue;
				}
				int heroId = heroesTurn[i].heroId;
				if (isHeroHaveAttackIcon.ContainsKey(heroId)) {
					if (heroesTurn[i].abilityType == AbilityType.Attack) {
						isHeroHaveAttackIcon[heroId] = true;
					}
					continue;
				}

				GOHero hero = _battleModel.getHero(heroId);
				_battleView.initiativePanel.changePortraitPosition(heroId);

                changeBuff(heroId, hero, false);
				isHeroHaveAttackIcon.Add(heroId, heroesTurn[i].abilityType == AbilityType.Active);
			}

			_battleView.initiativePanel.endArrangePortraits();
			foreach (KeyValuePair<int, bool> keyValue in isHeroHaveAttackIcon) {
				_battleView.initiativePanel.setPortraitSpecial(keyValue.Key, keyValue.Value);
			}
		}

		/// <summary>
		/// Does nothing without a positive limit or in auto battle. The counter updates, and
		/// passing the limit ends the battle as a loss; with a limit of 10, the eleventh turn ends
		/// it.
		/// </summary>
		void onHeroesTurnsCountChanged() {
			if (_battleModel.heroTurnsLimit <= 0) {
				return;
			}

			if (isAutoBattle) {
				return;
			}

			_battleView.showTurnCounter(_battleModel.battleGenerator.heroesTurnsCount, _battleModel.heroTurnsLimit);

			if (_battleModel.battleGenerator.heroesTurnsCount > _battleModel.heroTurnsLimit) {
				isTreasureHuntStepIsOver = true;
				finishBattleImmediately(false, BattleReason.Finish);
			}
		}

		/// <summary>
		/// Handler for HeroDamage events, limited to once per sequence. It updates rage, then each
		/// step hero's health, damage, heal and buffs on its portrait, sorts the damage numbers and
		/// plays the screen damage effect.
		/// </summary>
		public void showDamage() {
			if (_damageShowed) {
				return;
			}
			_damageShowed = true;
			BattleStep step = _battleModel.currentStep;
			if (step.IsRageChange){
				rageChanged(true, _battleModel.battleGenerator.getPlayerRage(), _battleModel.battleGenerator.getPlayerRageDescription());
			}
			for (int i = 0; i < step.Heroes.Length; i++) {
				int number = step.Heroes[i].Id;
				GOHero hero = _battleModel.getHero(number);
				_battleView.initiativePanel.hideSpecialName(number);
				_battleView.initiativePanel.updateHealth(number, hero.CurrentHealth, step.Heroes[i].Damage, !hero.IsLive, step.Heroes[i].Heal);
                changeBuff(number, hero, true);
				// A stunned hero loses its special icon.
				if (hero.HeroBuffs.Stun) {
					_battleView.initiativePanel.setPortraitSpecial(number, false);
				}
			}
			_battleView.initiativePanel.sortDamage();
			
			// The view's damaged effect plays only when an enemy was the first hero of the step.
			if (step.Heroes[0].Side == HeroSide.Enemy) {
				_battleView.damaged();
			}

			_battleScreen.heroDamaged(_gestureResult != null && _gestureResult > 0);
			if (_battleModel.battleGenerator.modification.isShowOnDamage && _battleModel.getHero(step.Heroes[0].Id).IsShooter) {
				_battleScreen.showModification();
			}
		}

		/// <summary>
		/// Applies generator damage that happens outside a cutscene, with no heal, and shows the
		/// modifier.
		/// </summary>
		public void showPoisonDamage(int heroId, Damage damage) {
			GOHero hero = _battleModel.getHero(heroId);
			_battleView.initiativePanel.updateHealth(heroId, hero.CurrentHealth, damage, !hero.IsLive, 0);
			_battleView.showModification();
		}

        void changeBuff(int heroId, GOHero hero, bool isShowNewBuffs) {
            _battleView.initiativePanel.changePortraitBuff(heroId, hero.HeroBuffs.positiveBuffsCount(), hero.HeroBuffs.negativeBuffsCount());
		}

		/// <summary>
		/// With no current step, it counts as the player's turn.
		/// </summary>
		bool isPlayerTurn() {
			if (_battleModel.currentStep != null) {
				return _battleModel.currentStep.turnSide == HeroSide.Player;
			}
			return true;
		}

		/// <summary>
		/// The stop is deferred until the unletterboxing ends; if a new sequence started in the
		/// meantime, that sequence is not stopped.
		/// </summary>
		void skipCutscene() {
			_isNewSequence = false;
			_battleView.unLetterboxing(() => {
				if (!_isNewSequence) {
					_sequenceController.stopSequence();
				}
			});
		}

		public void setFatalityChance(float newFatalityChance) {
			_battleModel.battleParameters.parameters.fatalityChance = newFatalityChance;
		}

		/// <summary>
		/// Returns the ids of step heroes on the other side from the attacker whose faction matches
		/// the target of the attacker's Faction ability; it is empty when there is no such ability.
		/// The step must contain an attacker.
		/// </summary>
		List<int> getHatedEnemies() {
			List<int> enemiesId = new List<int>();
			GOHero attacker = _battleModel.getHero(Array.Find(_battleStep.Heroes, hero => hero.Role == HeroRole.Attacker).Id);
			GOHeroAbility ability = attacker.HeroAbilities.Find(ability1 => ability1.AbilityType == AbilityType.Faction);
			BattleStepHero[] enemies = Array.FindAll(_battleStep.Heroes, hero => hero.Side != attacker.Side);
			GOHero[] enemyHeroes = Array.ConvertAll(enemies, hero => _battleModel.getHero(hero.Id));
			if (ability == null) {
				return enemiesId;
			}
			for (int i = 0; i < enemyHeroes.Length; i++) {
				if (enemyHeroes[i].Faction == ability.target_faction) {
					enemiesId.Add(enemies[i].Id);
				}
			}
			return enemiesId;
		}

		/// <summary>
		/// Returns one id per turn-order entry of a living enemy, so an enemy with several entries
		/// appears several times.
		/// </summary>
		List<int> getEnemiesId() {
			List<int> enemiesId = new List<int>();
			HeroTurnMeta[] heroesTurn = _battleModel.battleGenerator.getTurnOrder();
			for (int i = 0; i < heroesTurn.Length; i++) {
				GOHero hero = _battleModel.getHero(heroesTurn[i].heroId);
				if (hero.IsLive && hero.Side == HeroSide.Enemy) {
					enemiesId.Add(heroesTurn[i].heroId);
				}
			}
			return enemiesId;
		}

		/// <summary>
		/// Returns the fraction of health each living enemy has lost, for its Attack entries in
		/// turn order only, to be passed to gestures.
		/// </summary>
		List<float> getEnemiesHealth() {
			List<float> enemiesHealth = new List<float>();
			HeroTurnMeta[] heroesTurn = _battleModel.battleGenerator.getTurnOrder();
			for (int i = 0; i < heroesTurn.Length; i++) {
				GOHero hero = _battleModel.getHero(heroesTurn[i].heroId);
				if (heroesTurn[i].abilityType == AbilityType.Attack && hero.IsLive && hero.Side == HeroSide.Enemy) {
					enemiesHealth.Add(1 - (hero.CurrentHealth / hero.BaseMaxHealth));
				}
			}
			return enemiesHealth;
		}

		/// <summary>
		/// For each hero, preloads Hit sequences where a player hero attacks and Defend sequences
		/// for enemy heroes, plus every swordsman selector sequence.
		/// </summary>
		void loadMainSequences() {
			GOHero[] heroes = _battleModel.getHeroes();
			for (int i = 0; i < heroes.Length; i++) {
				List<CutsceneSequence> sequences = _sequenceManager.selectSequences(new SequenceQuery() {
					actions = new List<SequenceType>{ heroes[i].Side == HeroSide.Player ? SequenceType.Hit : SequenceType.Defend },
					heroes = new List<HeroQuery> {
						new HeroQuery(){ 
							heroRole = HeroRole.Attacker, 
							heroType = heroes[i].heroType, 
							heroName = heroes[i].HeroName 
						}
					},
				});
				foreach(var sequence in sequences){
					_sequenceLoader.loadSequence(sequence);
				}
			}
			List<CutsceneSequence> selectorSequences = _sequenceManager.selectSequences(new SequenceQuery() {
				categories = new List<CutsceneSequenceCategory>{ CutsceneSequenceCategory.Selector },
				heroes = new List<HeroQuery> {
					new HeroQuery(){ 
						heroRole = HeroRole.Attacker, 
						heroType = HeroType.Swordsman
					}
				},
			});
			foreach(var sequence in selectorSequences){
				_sequenceLoader.loadSequence(sequence);
			}
		}

		/// <summary>
		/// For each hero, preloads its own action sequences (the attack set for player heroes, the
		/// defend set for enemies), its start, end and selector sequences, and the end-loop
		/// sequences in which it is the dead hero. A sequence matching several heroes may be loaded
		/// more than once.
		/// </summary>
		void loadAllSequences() {
			GOHero[] heroes = _battleModel.getHeroes();
			List<CutsceneSequence> sequences = new List<CutsceneSequence>();
			for (int i = 0; i < heroes.Length; i++) {
				if (heroes[i].Side == HeroSide.Player) {
					sequences.AddRange(_sequenceManager.selectSequences(new SequenceQuery() {
						actions = new List<SequenceType>{
							SequenceType.Hit,
							SequenceType.FreeAttack,
							SequenceType.Fatality,
							SequenceType.Dodge,
							SequenceType.Poison,
							SequenceType.PoisonDeath
						},
						categories = new List<CutsceneSequenceCategory>{
							CutsceneSequenceCategory.Action,
							CutsceneSequenceCategory.Consequence
						},
						heroes = new List<HeroQuery> {
							new HeroQuery(){ 
								heroRole = HeroRole.Attacker, 
								heroType = heroes[i].heroType, 
								heroName = heroes[i].HeroName 
							}
						}
					}));
				} else {
					sequences.AddRange(_sequenceManager.selectSequences(new SequenceQuery() {
						actions = new List<SequenceType>{
							SequenceType.Defend,
							SequenceType.DefendDeath,
							SequenceType.FreeDefend,
							SequenceType.StunDefend,
							SequenceType.DodgeDefend,
							SequenceType.PoisonDefend,
							SequenceType.SpecialDefend,
							SequenceType.FatalityDefend,
							SequenceType.FreeDefendDeath,
							SequenceType.PoisonDefendDeath,
							SequenceType.SpecialDefendDeath
						},
						categories = new List<CutsceneSequenceCategory>{
							CutsceneSequenceCategory.Action,
							CutsceneSequenceCategory.Consequence
						},
						heroes = new List<HeroQuery> {
							new HeroQuery(){ 
								heroRole = HeroRole.Attacker, 
								heroType = heroes[i].heroType, 
								heroName = heroes[i].HeroName 
							}
						}
					}));
				}
				sequences.AddRange(_sequenceManager.selectSequences(new SequenceQuery() {
					actions = new List<SequenceType>{
						SequenceType.Special,
						SequenceType.None
					},
					categories = new List<CutsceneSequenceCategory>{
						CutsceneSequenceCategory.EndWin,
						CutsceneSequenceCategory.EndLoss,
						CutsceneSequenceCategory.Start,
                        CutsceneSequenceCategory.Selector
					},
					heroes = new List<HeroQuery> {
						new HeroQuery(){ 
							heroRole = HeroRole.Attacker, 
							heroType = heroes[i].heroType, 
							heroName = heroes[i].HeroName 
						}
					}
				}));
				sequences.AddRange(_sequenceManager.selectSequences(new SequenceQuery() {
					actions = new List<SequenceType>{
						SequenceType.Special
					},
					categories = new List<CutsceneSequenceCategory>{
						CutsceneSequenceCategory.EndWinLoop,
						CutsceneSequenceCategory.EndLossLoop
					},
					heroes = new List<HeroQuery> {
						new HeroQuery(){ 
							heroRole = HeroRole.Dead, 
							heroType = heroes[i].heroType, 
							heroName = heroes[i].HeroName 
						}
					}
				}));
			}
			foreach(var sequence in sequences){
				_sequenceLoader.loadSequence(sequence);
			}
		}

		void lastShot() {
		}

		/// <summary>
		/// Public entry point that passes the rage change to the generator; the UI follows through
		/// the generator's onRageChanged event.
		/// </summary>
		public void addRageToSide(HeroSide side, float rageCount) {
			_battleModel.battleGenerator.addRageToSide(side, rageCount);
		}

		/// <summary>
		/// Shows the rage value for either side; for the player, 100 or more shows the special
		/// buttons and less hides them, and listeners receive the value truncated to an int.
		/// </summary>
		void rageChanged(bool isPlayer, float newValue, string rageDescription) {
			_battleView.setRageValue(isPlayer, newValue, rageDescription);
			if (isPlayer) {
				if (newValue >= 100f) {
					changeSpecialVisible(true);
				}
				if (newValue < 100) {
					changeSpecialVisible(false);
				}

				if (onPlayerRageChanged != null) {
					onPlayerRageChanged((int)newValue);
				}
			}
		}

		/// <summary>
		/// Skipped in auto battle. It uses the model hero index as the portrait id; when showing,
		/// stunned heroes and heroes that already have an Active entry in turn order stay hidden.
		/// </summary>
		void changeSpecialVisible(bool isVisible) {
			if (_battleModel.isAutoBattle) {
				return;
			}
			HeroTurnMeta[] battleOrder = _battleModel.battleGenerator.getTurnOrder();
			GOHero[] heroes = _battleModel.getHeroes();
			bool isSetSpecialVisible = isVisible;
			for (int i = 0; i < heroes.Length; i++) {
				isSetSpecialVisible = isVisible;
				if (heroes[i].Side == HeroSide.Player) {
					if (isVisible) {
						if (heroes[i].HeroBuffs.Stun || Array.Find(battleOrder, turn => turn.heroId == i && turn.abilityType == AbilityType.Active) != null) {
							isSetSpecialVisible = false;
						}
					}
					_battleView.initiativePanel.toggleSpecialActive(i, isSetSpecialVisible);
				}
			}
			_battleView.initiativePanel.updatePortraitsPositions();
		}

		/// <summary>
		/// Passes through to the gesture manager's tutorial lock flag.
		/// </summary>
		public bool tutorialLockGestureFail {
			get {
				return _battleView.gestureManager.tutorialLockGestureFail;
			}
			set {
				_battleView.gestureManager.tutorialLockGestureFail = value;
			}
		}

        /// <summary>
        /// Handler for cutscene gesture events. A result already known for the step is replayed,
        /// auto battle makes up a result, and otherwise a real gesture is loaded and started.
        /// </summary>
        public void showGesture(string gestureName, GestureChangedMeta meta, bool isLast) {
            
			// A known QTE result completes the gesture as 1 or 0, except in the selector state.
			if (_battleModel.currentStep != null && _battleModel.currentStep.isQTEWin != null && !(_battleState is SelectorBattleState)) {
				gestureComplete(_battleModel.currentStep.isQTEWin == true ? 1 : 0);
				return;
            }

            float? defaultBattleDynamicDifficultyResult = null;
            if (_battleModel.isAutoBattle) {
                // Expected success E = coef1 * attackProbability / coef2 + coef3. Both random
                // ranges are centred on E: the first always, the second while E is between 0.25
                // and 0.75. For E = 0.6 they are [0.2, 1.0] and [0.35, 0.85], and the average of
                // the two draws is the result.
                float expectedAutoBattleValue = _battleModel.battleParameters.parameters.SuccessEVCoef1 * _battleModel.battleGenerator.attackProbability / _battleModel.battleParameters.parameters.SuccessEVCoef2 + _battleModel.battleParameters.parameters.SuccessEVCoef3;
                float randomValue1 = UnityEngine.Random.Range(Mathf.Max(2 * expectedAutoBattleValue - 1, 0), 2 * Mathf.Min((1 - expectedAutoBattleValue), expectedAutoBattleValue) + Mathf.Max(2 * expectedAutoBattleValue - 1, 0));
                float randomValue2 = UnityEngine.Random.Range(Mathf.Max(Mathf.Min(expectedAutoBattleValue - 0.25f, 0.5f), 0), Mathf.Max(Mathf.Min(expectedAutoBattleValue - 0.25f, 0.5f), 0) + 0.5f);
                defaultBattleDynamicDifficultyResult = 0.5f * (randomValue1 + randomValue2);
            }

			if (defaultBattleDynamicDifficultyResult != null) {
                if (_battleModel.currentStep != null && !(_battleState is SelectorBattleState)) {
					gestureComplete((float) defaultBattleDynamicDifficultyResult);
                } else if (_battleState is SelectorBattleState) {
                    GOHero[] heroes = Array.FindAll(_battleModel.getHeroes(HeroSide.Enemy), hero => hero.IsLive);
                    gestureData(heroes[_rnd.Next(heroes.Length)]);
                }
				return;
			}

            // Position, scale and duration in meta replace the defaults only when their changed
            // flags are set.
            GestureMeta defaultMeta = new GestureMeta();
            _gesture = _battleView.gestureManager.loadGesture(
                gestureName,
                meta.positionChanged ? meta.gesturePosition : defaultMeta.gesturePosition,
                meta.scaleChanged ? meta.gestureScale : defaultMeta.gestureScale,
                isLast);
			// A gesture that cannot be loaded counts as a failed result of 0.
			if (_gesture == null) {
				gestureComplete(0);
				return;
			}
			_gesture.setGestureTime(meta.durationChanged ? meta.gestureDuration : _gesture.getDefaultDuration);
			_gesture.setMeta(meta);
			// Gesture setup data, in order: living enemy count, ids of hated enemies, enemy ids in
			// turn order, and enemy lost-health fractions.
			_battleState.setupGesture(_gesture, new object[] { Array.FindAll(_battleModel.getHeroes(), hero => hero.Side == HeroSide.Enemy && hero.IsLive).Length, getHatedEnemies(), getEnemiesId(), getEnemiesHealth() });
			_battleView.gestureManager.startGesture();


			if (onShowGesture != null) {
				onShowGesture(gestureName);
			}

			if (_battleModel.currentStep != null && _battleModel.currentStep.ActionType == SequenceType.FreeAttack && !(_battleState is SelectorBattleState) && onFreeAttack != null) {
				onFreeAttack();
			}

			// Only multi-select gestures count toward the target selections shown.
			if (_gesture is GestureMultiSelect) {
				_qteSelectedShowed++;
			}
			// Results are cleared only after the gesture has started.
			_gestureData = null;
			_gestureResult = null;
		}

		void hideGesture() {
			if (_gesture != null) {
				_battleView.gestureManager.endGestureTime(null);
			}
		}

		/// <summary>
		/// Records the result for statistics, switches off the gesture and QTE slow motion, stores
		/// the value, and has the model generate the next step from it; the step read afterwards is
		/// the new one.
		/// </summary>
		public void gestureComplete(float value) {
			if (onGestureComplete != null) {
				onGestureComplete(value);
			}

			// Free attack results are stored as 1 or 0, other results as the raw value; any
			// exception while recording is swallowed so completion still goes on.
			if (_gesture != null && _gesture.gestureRectTransform != null) {
				List<float> gestureResults = null;
				try {
					if (!_qteComplete.TryGetValue(_gesture.gestureRectTransform.name, out gestureResults)) {
						gestureResults = new List<float>();
						_qteComplete.Add(_gesture.gestureRectTransform.name, gestureResults);
					}

					if (_battleModel.currentStep.ActionType == SequenceType.FreeAttack) {
						gestureResults.Add(value > 0 ? 1 : 0);
					} else {
						gestureResults.Add(value);
					}
				} catch {
				}
			}

			_sequenceController.prepareGesture(false);
			_sequenceController.turnOffCurrentQTESlowmo();
			_gesture = null;
			_gestureResult = value;
			generateBattleStepWithResult(value);

			if (_battleModel.currentStep != null && _battleModel.currentStep.ActionType == SequenceType.FreeAttack && onFreeAttackQTEComplete != null) {
				onFreeAttackQTEComplete(true);
			}

			if (_battleModel.currentStep != null) {
				_sequenceController.prepareShotWithType(_battleModel.currentStep.getCutsceneType(true));
			}

			// A free attack counts as done when its value is above 0, and another gesture when its
			// value is 0.5 or more; for example 0.4 on a Hit is recorded but not counted.
			if (_battleModel.currentStep.ActionType == SequenceType.FreeAttack) {
				if (value > 0) {
					_qteFreeAttackDone++;
				}
			} else {
				if (value >= 0.5f) {
					_qteDone++;
				}
			}

			if (_battleModel.currentStep != null && _battleModel.currentStep.PassiveAbility != null) {
				showPortraitSpecialName(_battleModel.currentStep.PassiveAbility.AbilityName);
			}
		}

		/// <summary>
		/// Sets the failure cutscene type; a failed free attack also tells listeners and stops the
		/// shot after a delay.
		/// </summary>
		public void gestureFail() {
			if (_battleModel.currentStep != null) {
				_sequenceController.prepareShotWithType(_battleModel.currentStep.getCutsceneType(false));
			}

			if (_battleModel.currentStep != null && _battleModel.currentStep.ActionType == SequenceType.FreeAttack) {
				if (onFreeAttackQTEComplete != null) {
					onFreeAttackQTEComplete(false);
				}
				_sequenceController.stopShotwithDelay();
			}
		}

		/// <summary>
		/// Completion for target selection: listeners get 1, the chosen object is stored for
		/// getLastGestureData, and the selection counts as done. No model step is generated here.
		/// </summary>
		public void gestureData(object obj) {
			if (onGestureComplete != null) {
				onGestureComplete(1);
			}

			_gestureData = obj;
			_sequenceController.prepareGesture(false);
			_sequenceController.turnOffCurrentQTESlowmo();
			_qteSelectedDone++;
			_gesture = null;
		}

		/// <summary>
		/// Returns the object chosen by the last target selection; showGesture clears it to null.
		/// </summary>
		public object getLastGestureData() {
			return _gestureData;
		}

		public void changeGestureEnabled(bool enabled) {
			_battleView.gestureManager.gestureEnable = enabled;
		}

		/// <summary>
		/// Name is "Material" followed by the arena material group that the view's helper gives for
		/// the current arena.
		/// </summary>
		public string getMaterialSoundGroupName() {
			return string.Format("Material{0}", _battleView.battleArenaMaterialHelper.GetArenaMaterialSoundGroupName(currentArena));
		}

		const string SFXBattle = "SFXBattle";
		const string SFXBattle2D = "SFXBattle_2D";

		/// <summary>
		/// Loads the hero audio groups attached to the screen transform, the two shared battle
		/// groups, and the arena's step and material groups; unloadSoundGroups releases the same
		/// set.
		/// </summary>
		void loadSoundGroups() {
			List<string> groups = getHeroesAudioGroups();
			foreach (var group in groups) {
				AudioHelper.loadAudioGroup(group, string.Empty, _battleScreen.transform);
			}

			AudioHelper.loadAudioGroup(SFXBattle);
			AudioHelper.loadAudioGroup(SFXBattle2D);

			string stepFxSoundGroup = string.Format("Steps{0}", _battleView.battleArenaMaterialHelper.GetArenaMaterialSoundGroupName(currentArena));
			if (!string.IsNullOrEmpty(stepFxSoundGroup)) {
				AudioHelper.loadAudioGroup(stepFxSoundGroup, string.Empty, _battleScreen.transform);
			}

			string materialSoundGroup = getMaterialSoundGroupName();
			if (!string.IsNullOrEmpty(materialSoundGroup)) {
				AudioHelper.loadAudioGroup(materialSoundGroup, string.Empty, _battleScreen.transform);
			}
		}

		/// <summary>
		/// Unloads the hero groups in reverse order, then the shared and arena groups.
		/// </summary>
		void unloadSoundGroups() {
			List<string> groups = getHeroesAudioGroups();
			for (int i = groups.Count - 1; i >= 0; i--) {
				AudioHelper.unloadAudioGroup(groups[i]);
			}
			AudioHelper.unloadAudioGroup(SFXBattle);
			AudioHelper.unloadAudioGroup(SFXBattle2D);

            string stepFxSoundGroup = string.Format("Steps{0}", _battleView.battleArenaMaterialHelper.GetArenaMaterialSoundGroupName(currentArena));
            if (!string.IsNullOrEmpty(stepFxSoundGroup)) {
                AudioHelper.unloadAudioGroup(stepFxSoundGroup);
            }

            string materialSoundGroup = getMaterialSoundGroupName();
            if (!string.IsNullOrEmpty(materialSoundGroup)) {
                AudioHelper.unloadAudioGroup(materialSoundGroup);
            }
		}

		/// <summary>
		/// Collects the distinct groups from every hero's semicolon-separated list; for example
		/// "a;b" and "b;c" give a, b, c.
		/// </summary>
		List<string> getHeroesAudioGroups() {
			List<string> audioGroups = new List<string>();

			for (int i = 0, len = _heroesManager.heroesCount; i < len; i++) {
				string[] groups = _heroesManager.getHero(i).audioGroup.Split(';');
				for (int j = 0; j < groups.Length; j++) {
					if (!audioGroups.Contains(groups[j])) {
						audioGroups.Add(groups[j]);
					}
				}
			}
			return audioGroups;
		}

		/// <summary>
		/// Attaches a new particle to the activator itself or to a bone of its hero. A weapon
		/// particle needs a child under the bone, whose first child's name must match weaponName
		/// when one is given.
		/// </summary>
		void playParticle(ActivateParticle particleActivator) {
			if (particleActivator == null) {
				_log.LogError(LogTag, "The object of type 'ActivateParticle' has been destroyed but you are still trying to access it");
				return;
			}
			Transform parent = particleActivator.transform;

			if (particleActivator.hero != null) {
				parent = particleActivator.hero.findChildRecursive(particleActivator.boneName);
				if (particleActivator.isWeapon) {
					if (parent.childCount == 0) {
						parent = null;
					} else {
						if (!string.IsNullOrEmpty(particleActivator.weaponName) && parent.GetChild(0).name != particleActivator.weaponName) {
							parent = null;
						}
					}
				}
			}

			// The activator keeps the spawned object through setParticle.
			if (parent != null && particleActivator.particlePrefab != null) {
				ParticleSystem particle = UnityEngine.Object.Instantiate(particleActivator.particlePrefab);
				_particlePlayer.playParticle(particle, parent, particleActivator.offsetPosition, particleActivator.offsetRotation, particleActivator.isRotate);
				particleActivator.setParticle(particle.gameObject);
			}
		}

		/// <summary>
		/// Skipped in auto battle or with tactics off; listeners are told either way, but the
		/// selection UI opens only on the player's turn.
		/// </summary>
		void showTactics() {
			if (_battleModel.isAutoBattle) {
				return;
			}
			if (!_battleSettings.isUseTactics) {
				return;
			}

			if (onTacticsShowed != null) {
				onTacticsShowed();
			}

			if (_battleStep.turnSide == HeroSide.Player) {
				_battleView.showTactics(_battleModel.getTactics());
			}
		}

		/// <summary>
		/// For example, id -1 increments slot 0 and id 2 increments slot 3. A confirmed selection
		/// stops the shot after a delay.
		/// </summary>
		void tacticsSelected(int id, bool isTacticSelected) {
			if (!_battleSettings.isUseTactics) {
				return;
			}

			if (onTacticSelected != null) {
				onTacticSelected();
			}
			_battleModel.setTactic(id);
			_playerTacticsSelected[id + 1]++;
			if (isTacticSelected) {
				_sequenceController.stopShotwithDelay();
			}
		}

		/// <summary>
		/// Shows the current tactic name (empty when none) and whether it belongs to the player,
		/// once a step exists.
		/// </summary>
		void showCurrentTactic() {
			if (!_battleSettings.isUseTactics) {
				return;
			}

			if (_battleSettings.isUseTactics && _battleModel != null && _battleModel.currentStep != null) {
				var tacticCallback = _battleModel.getCurrentTactic();
				_battleView.setCurrentTactic(tacticCallback == null ? string.Empty : tacticCallback.TacticName, _battleModel.currentStep.turnSide == HeroSide.Player, tacticCallback);
			}
		}

		/// <summary>
		/// Surrender is recorded for statistics and ends the battle as a loss.
		/// </summary>
		void surrender() {
			_isSurrender = true;
			finishBattleImmediately(false, BattleReason.Finish);
		}

		/// <summary>
		/// Counts only in tournament and clan war battles; the event value must be a boxed double.
		/// With the default limits, the fourth separate suspension or 4 accumulated shows a
		/// warning, and the fifth suspension or 27 accumulated forfeits.
		/// </summary>
		void onSuspended(object obj) {
			if (_battleInfo.type == BattleType.Tournament || _battleInfo.type == BattleType.ClanWar) {
				double diff = (double)obj;
				if (_lastFrameCount == 0 || Time.frameCount - _lastFrameCount > FrameCountSuspendMinDiff) {
					_suspendCount++;
				}

				_lastFrameCount = Time.frameCount;
				_suspendTime += diff;
				if (_suspendCount == _suspendCountLimit[0] || _suspendTime >= _suspendTimeLimit[0]) {
					_battleScreen.showSuspendedMessage();
				}
				if (_suspendCount >= _suspendCountLimit[1] || _suspendTime >= _suspendTimeLimit[1]) {
					finishBattleImmediately(false, BattleReason.Suspend);
				}
			}
		}

		/// <summary>
		/// Does nothing once the battle is finished. Inside the fader blink it disables gestures,
		/// pauses the shot, sets the losing side's health to 0, finishes the model, and plays the
		/// End state before resuming.
		/// </summary>
		void finishBattleImmediately(bool win, BattleReason reason = BattleReason.Finish) {
			if (!_battleModel.isBattleComplete) {
				_battleScreen.blinkFader(FaderBlinkTime, () => {
					changeGestureEnabled(false);
					_sequenceController.pauseShot();
					GOHero[] fallenHeroes = _battleModel.getHeroes(win ? HeroSide.Enemy : HeroSide.Player);
					for (int i = 0; i < fallenHeroes.Length; i++) {
						fallenHeroes[i].CurrentHealth = 0;
					}
					_heroesManager.hideAllHeroes();
					_battleModel.battleFinish(win, reason);
					playNextSequence(BattleStateType.End);

					_battleView.hideCurrentTactic(true);
					_battleView.setAutobattleButtonsShowed(false);
					_sequenceController.resumeShot();
				});
			}
		}

		/// <summary>
		/// A speed of 0 pauses the shot and freezes Time.timeScale; any other speed is passed to
		/// the sequence controller, which then resumes.
		/// </summary>
		void onChangeSpeed(float newSpeed) {
			if (newSpeed == 0) {
				_sequenceController.pauseShot();
				Time.timeScale = 0;
			} else {
				_sequenceController.setSpeed(newSpeed);
				_sequenceController.resumeShot();
			}
		}

		/// <summary>
		/// Like finishBattleImmediately, but the model resolves the remaining battle itself before
		/// the End state plays.
		/// </summary>
		void onAutobattleSkip() {
			if (!_battleModel.isBattleComplete) {
				_battleScreen.blinkFader(FaderBlinkTime, () => {
					_sequenceController.pauseShot();
					_heroesManager.hideAllHeroes();
					_battleModel.generateBattle();
					playNextSequence(BattleStateType.End);
					_battleView.hideCurrentTactic(true);
					_battleView.setAutobattleButtonsShowed(false);
					_sequenceController.resumeShot();
				});
			}
		}

		/// <summary>
		/// Enemy abilities are ignored; a player hero's slot is its position among the player
		/// heroes in the model array.
		/// </summary>
		void activateAbilityStat(int heroId, bool isActiveSpecial) {

            if (_battleModel.getHero(heroId).Side == HeroSide.Enemy) {
                return;
            }
            
			GOHero[] heroes = _battleModel.getHeroes();
			GOHero[] playerHeroes = Array.FindAll(heroes, currentHero => currentHero.Side == HeroSide.Player);
			GOHero currentHero = heroes[heroId];
			_heroesAbilityCount[Array.IndexOf(playerHeroes, currentHero)]++;
		}

		/// <summary>
		/// Builds one battle_data event. Fields describing heroes, tactics and the modifier are
		/// always sent; fields for rewards, length, abilities, tactics, QTE and suspend are added
		/// only once the battle has a result.
		/// </summary>
		public void sendStat(BattleResult result, bool isBattleStart = false) {
			StatEvent sevent = new StatEvent(StatEventType.battle_data, null);
			GOHero[] heroes = _battleModel.getHeroes();
			GOHero[] playerHeroes = Array.FindAll(heroes, hero => hero.Side == HeroSide.Player);
			GOHero[] enemyHeroes = Array.FindAll(heroes, hero => hero.Side == HeroSide.Enemy);

			int proportion = -1;
			try {
				// The weight ratio is sent as a percentage; if the conversion throws, the value
				// stays -1, which is then sent as 0.
				proportion = Convert.ToInt16(BattleUtility.getBattleDifficulty(_battleModel.getHeroesForWeight()).weightRatio*100);
			} catch {
			}
			sevent.customFields.Add(new EventField("ratio", EventFieldType.ui16, proportion < 0 ? 0 : proportion));

			int restCount = 0;
			foreach (KeyValuePair<string, PlayerHero> hero in _gameModel.player.heroes.by_id) {
				if (hero.Value.status == GOHeroStatus.recovery) {
					restCount++;
				}
			}

			sevent.customFields.Add(new EventField("resting_heroes_in_party", EventFieldType.ui8, restCount));
			sevent.customFields.Add(new EventField("dynamic_difficulty", EventFieldType.ui16, _battleModel.battleGenerator.attackProbability));
			

			BattleTacticExtension[] tactics = _battleModel.getTactics();
			for (int i = 0; i < tactics.Length; i++) {
				sevent.customFields.Add(new EventField(string.Format("player_tactic_{0}", i + 1), EventFieldType.pd, tactics[i].TacticName));
			}

			for (int i = 0; i < playerHeroes.Length; i++) {
				sevent.customFields.Add(new EventField(string.Format("player_hero_id_{0}", i + 1), EventFieldType.pd16, playerHeroes[i].HeroName));
				sevent.customFields.Add(new EventField(string.Format("player_hero_level_{0}", i + 1), EventFieldType.ui16, playerHeroes[i].Level));
				sevent.customFields.Add(new EventField(string.Format("player_hero_enhanced_{0}", i + 1), EventFieldType.ui16, playerHeroes[i].EnhanceLevel));
				// Type 1 is a hero without a mercenary id and type 2 is one with a mercenary id.
				sevent.customFields.Add(new EventField(string.Format("player_hero_type_{0}", i + 1), EventFieldType.ui8, string.IsNullOrEmpty(playerHeroes[i].MercId) ? 1 : 2));
			}

			for (int i = 0; i < enemyHeroes.Length; i++) {
				sevent.customFields.Add(new EventField(string.Format("enemy_hero_id_{0}", i + 1), EventFieldType.pd16, enemyHeroes[i].HeroName));
				sevent.customFields.Add(new EventField(string.Format("enemy_hero_level_{0}", i + 1), EventFieldType.ui16, enemyHeroes[i].Level));
				sevent.customFields.Add(new EventField(string.Format("enemy_hero_enhanced_{0}", i + 1), EventFieldType.ui16, enemyHeroes[i].EnhanceLevel));
			}

			sevent.customFields.Add(new EventField("battle_modifier", EventFieldType.pd, string.IsNullOrEmpty(_battleModel.modifier) ? "none" : _battleModel.modifier));

			// The result is "battle_start" when called at start, "win" or "lose" once decided, and
			// otherwise "quit_in_preview".
			string resultLog = "quit_in_preview";
			if (isBattleStart) {
				resultLog = "battle_start";
			} else if (_battleModel.isWin != null) {
				resultLog = (bool)_battleModel.isWin ? "win" : "lose";
			}
			sevent.customFields.Add(new EventField("result", EventFieldType.td16, resultLog));

			if (_battleModel.isWin != null) {
				if (result.rewards != null) {
					sevent.customFields.Add(new EventField("player_exp", EventFieldType.ui16, result.rewards.exp));
					sevent.customFields.Add(new EventField("gold_reward", EventFieldType.ui16, result.rewards.gold));
				}

				try {
					// The catch covers a missing start time as well as a failed conversion.
					int battleLength = Convert.ToInt32((DateTime.Now - (DateTime)_startBattleTime).TotalSeconds);
					sevent.customFields.Add(new EventField("battle_length", EventFieldType.ui32, battleLength < 0 ? 0 : battleLength));
				} catch {
				}
				sevent.customFields.Add(new EventField("player_ability_1_count", EventFieldType.ui8, _heroesAbilityCount[0]));
				sevent.customFields.Add(new EventField("player_ability_2_count", EventFieldType.ui8, _heroesAbilityCount[1]));
				sevent.customFields.Add(new EventField("player_ability_3_count", EventFieldType.ui8, _heroesAbilityCount[2]));
				for (int i = 0; i < _playerTacticsSelected.Length; i++) {
					sevent.customFields.Add(new EventField(string.Format("player_tactic_{0}_count", i), EventFieldType.ui8, _playerTacticsSelected[i]));
				}
				sevent.customFields.Add(new EventField("is_autobattle", EventFieldType.ui8, _battleModel.isAutoBattle ? 1 : 0));
				sevent.customFields.Add(new EventField("is_surrender", EventFieldType.ui8, _isSurrender ? 1 : 0));
				foreach (KeyValuePair<string, List<float>> item in _qteComplete) {
					List<float> gestureResults = item.Value;
					float value = 0;
					for (int i = 0; i < gestureResults.Count; i++) {
						value += gestureResults[i];
					}
					// Each gesture's average is sent as a whole percent; for example, results [1,
					// 0, 0.5] give 50.
					sevent.customFields.Add(new EventField(string.Format("QTE_{0}", item.Key), EventFieldType.ui8, (int)((value / gestureResults.Count) * 100)));
					sevent.customFields.Add(new EventField(string.Format("QTE_{0}_showed", item.Key), EventFieldType.ui8, gestureResults.Count));
				}
				// For example, 3 selections done out of 4 shown gives 75; none shown gives 0.
				sevent.customFields.Add(new EventField("targetselect_done_percentage", EventFieldType.ui8, _qteSelectedShowed == 0 ? 0 : (int)(((float)_qteSelectedDone / (float)_qteSelectedShowed) * 100)));
				sevent.customFields.Add(new EventField("suspend_time", EventFieldType.ui8, _suspendTime));
				sevent.customFields.Add(new EventField("suspend_count", EventFieldType.ui8, _suspendCount));
			}
			_stat.sendEvent(sevent, StatFieldsName.FieldGroups.Global, StatFieldsName.FieldGroups.BattlePvE, StatFieldsName.FieldGroups.BattlePvP, StatFieldsName.FieldGroups.BattlePvPBuiding, StatFieldsName.FieldGroups.BattlePvPShip, StatFieldsName.FieldGroups.BattleClanWar, StatFieldsName.FieldGroups.BattleTreasureHunt);
		}
	}
}
