/*
 * Drives the battle screen's interface around a running battle, and reports the player's actions
 * back through its events: tactic choice, hero ability use, speed changes, skip, surrender,
 * double-click to leave letterbox, start and close. init must run before the visual methods,
 * because it stores the animation, effects and particle services that they call. It also saves
 * camera and bloom values that shutdown and setDefaultBloom later restore. Readiness waits two
 * frames after init, or is granted at once when the screen opens over BattlePrepareWindow. Tactic
 * icons come from a fixed pool built in Start: one neutral icon plus up to maxTacticsCount
 * tactics, and two more icons show the current player and enemy tactics. _checkUnletterbox is set
 * when letterbox mode starts. It makes Update watch for a double-click and blocks the surrender
 * button.
 */
using Core;
using Data.Battle;
using Data.GameObjects;
using Game;
using Game.Sequences;
using GameGUI;
using GameGUI.Animations;
using GameGUI.Windows;
using Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public class BattleScreen : GUIScreen, IBattleScreen
	{
		public event Action onBattleStart;
		public event Action onBattleClose;
		public event Action<int> onUseAbility;
		public event Action onUnletterboxing;
		public event Action<int, bool> onTacticSelected;
		public event Action<float> onChangeSpeed;
		public event Action onAutobattleSkip;
		public event System.Action onSurrender;

		public override UIMode uiMode { get { return UIMode.None; } }
		public BattleCameraShaker cameraShaker;
		public GameObject battleUI;
		public BattleArenaMaterialHelper battleArenaMaterialHelperGO;
		public HeroesManager heroesManagerGO;
		public GestureManagerView gestureManagerGO;
		public SequenceLoader sequenceLoaderGO;
		public HeroesHealthPanel overallInitiativePanel;
		public RageBar rageBar;
		public Transform autobattlePanel;
		public GameObject pauseAutobattleButton;
		public ParticleSystem specialParticle;
		public Canvas uiCanvas;
		/// <summary>
		/// The pool holds this many tactic icons plus one neutral "no tactic" icon, so showTactics
		/// accepts at most three tactics.
		/// </summary>
		const int maxTacticsCount = 3;

		[SerializeField]
		private TacticIcon _tacticIconPrefab;
		[SerializeField]
		private Button _speedUpButton;
		[SerializeField]
		private Button _cheatWinButton;

		public GridLayoutGroup tacticsPlaceholder;
		public Transform currentTacticPlayer;
		public Transform currentTacticEnemy;
		const string tacticBackAppearedTrigger = "TacticBackAppeared";
		const string normalBackAppearedTrigger = "NormalBackAppeared";
		public GameObject[] autobattlePlayElements;
		public Animator modificationAnimator;
		public Image modificationImage;
		public TextMeshProUGUI modificationName;
		[SerializeField]
		private GameObject _turnsCounterRoot;
		[SerializeField]
		private TextMeshProUGUI _turnCounterText;
		public Animator surrenderAnimator;

		private IResourceManager _resourceManager;
		private GameGUI.Animations.IGUIAnimation _guiAnimation;
		private IParticlePlayer _particlePlayer;
		private IGameEffects _gameEffects;
		private bool _isAutofocus;

		private DofAutofocus _autofocus;
		private bool _hasWaitedForReady;
		private float _camNearValueTemp;
		private bool _tacticShowed;
		private BattleTacticExtension[] _tacticsData;
		private bool _autobattleActive;

		private readonly LazyInjection<IEventDispatcher>	_eventDispatcher = new LazyInjection<IEventDispatcher>();
		private readonly LazyInjection<IGUIManager>			_guiManager = new LazyInjection<IGUIManager>();
		private readonly LazyInjection<ILog>				_log = new LazyInjection<ILog>();
		private readonly LazyInjection<IGUILoader>			_guiLoader = new LazyInjection<IGUILoader>();

		const string LogTag = "BattleScreen";
		const float NearCamSetting = -500f;
		public bool isAutofocusDisabled = true;

		private bool _isBattleUIShowed = true;
		private bool _canShowSurrenderButton = false;

		/// <summary>
		/// Starts at infinity so the first Update resets it to zero instead of counting an old
		/// click; zero means "no pending first click".
		/// </summary>
		private float _lastClickTime = float.PositiveInfinity;
		private MessageBoxWindow _surrenderMsgBox;
		private List<TacticIcon> _tacticIcons = new List<TacticIcon>();
		private Sprite[] _tacticSprites;
		private TimerHint _timerHint;
		const string ModifierIconsPath = "GUI/Sprites/icon_modifiers";

		const string BloomItensityTweenName = "BloomItensityTween";
		const string BloomTresholdTweenName = "BloomTresholdName";

		private float _defaultBloomItensityValue;
		private float _defaultBloomTresholdValue;
		/// <summary>
		/// A value of -1 means no bloom tween has captured values yet; setDefaultBloom restores
		/// nothing while either value is still -1.
		/// </summary>
		private float _lastBloomItensityValue = -1f;
		private float _lastBloomTresholdValue = -1f;

		private int _currentAutobattleSpeedIndex;
		/// <summary>
		/// speedUp cycles through these multipliers by index; refreshPlayAutobattleButton also uses
		/// the index to light the play elements.
		/// </summary>
		private readonly float[] AutobattleSpeed = new float[] { 1.0f, 1.5f, 2.0f };
		private ImageEffects _imageEffects;
		private string _modification;
		public TacticIcon _currentTacticPlayer;
		public TacticIcon _currentTacticEnemy;

		public BattleArenaMaterialHelper battleArenaMaterialHelper{ get{ return battleArenaMaterialHelperGO; } }

		public HeroesManager heroesManager { get { return heroesManagerGO; } }
		public GestureManagerView gestureManager { get { return gestureManagerGO; } }
		public ISequenceLoader sequenceLoader { get { return sequenceLoaderGO; } }
		public HeroesHealthPanel initiativePanel { get { return overallInitiativePanel; } }

		/// <summary>
		/// Needs both the base screen's own readiness and the two-frame wait, or the shortcut taken
		/// in show().
		/// </summary>
		public override bool isReady
		{
			get
			{
				return base.isReady &&
					_hasWaitedForReady;
			}
		}
		
		protected override void Start()
		{
			// Loaded before base.Start and before the pool is built, because loadTacticTo hands
			// these sprites to every icon it creates.
			_tacticSprites = Resources.LoadAll<Sprite>("GUI/Sprites/icon_tactics");
			base.Start();

			tacticsPlaceholder.transform.parent.gameObject.SetActive(false);
			_tacticIconPrefab.gameObject.SetActive(false);

			// Builds maxTacticsCount + 1 icons: one for the neutral choice (id -1) and one for
			// each possible tactic.
			for (int i = 0; i < maxTacticsCount + 1; ++i)
			{
				_tacticIcons.Add(loadTacticTo(tacticsPlaceholder.transform));
			}
			_currentTacticPlayer = loadTacticTo(currentTacticPlayer);
			GUIInfoTactic infoTactic = _currentTacticPlayer.GetComponent<GUIInfoTactic>();
			infoTactic.hideAllInfo();
			_currentTacticEnemy = loadTacticTo(currentTacticEnemy);
			infoTactic = _currentTacticEnemy.GetComponent<GUIInfoTactic>();
			infoTactic.hideAllInfo();

			// Subscribes to the static DofAutofocus event so that whenever an autofocus component
			// turns on, it is set back to this screen's _isAutofocus flag.
			if (isAutofocusDisabled)
			{
				DofAutofocus.onEnabled += autofocusEnabled;
				autofocusEnabled();
			}
			// onBattleStart fires two frames after Start, giving listeners time to subscribe.
			StartCoroutine(startDelay());
		}

		public override void show()
		{
			// When the screen opens over BattlePrepareWindow, readiness skips the two-frame wait
			// in waitForReady.
			if (_guiManager.instance.currentWindow != null && _guiManager.instance.currentWindow is BattlePrepareWindow)
				_hasWaitedForReady = true;
			base.show();
		}

		private void autofocusEnabled()
		{
			// Unity's overloaded == makes a destroyed component compare equal to null. This guards
			// against the static event calling into a screen that has already been destroyed.
			if (this == null)
				return;
			_autofocus = SceneUtils.objectOfType<DofAutofocus>();
			if (_autofocus != null)
				_autofocus.enabled = _isAutofocus;
		}

		private void Update()
		{
			// Double-click detection while letterboxed. The first click records the time, and a
			// second click within 1 second raises onUnletterboxing and turns detection off.
			if (_checkUnletterbox && Input.GetMouseButtonDown(0))
			{
				if (Mathf.Abs(Time.unscaledTime - _lastClickTime) < 1.0f)
				{
					if (onUnletterboxing != null)
						onUnletterboxing();
					_lastClickTime = 0.0f;
					_checkUnletterbox = false;
				}
				else
					_lastClickTime = Time.unscaledTime;
			}
			// Clears a first click that was never followed up within 1 second, so two slow clicks
			// never count as a double-click.
			if (_lastClickTime != 0.0f && Mathf.Abs(Time.unscaledTime - _lastClickTime) > 1.0f)
				_lastClickTime = 0.0f;
		}

		/// <summary>
		/// Must run before toggleUI, changeBattleUIVisible, letterboxing or tactic effects, because
		/// these use the services stored here.
		/// </summary>
		public void init(IScheduler scheduler, IResourceManager resourceManager, GameGUI.Animations.IGUIAnimation guiAnimation, IParticlePlayer particlePlayer, IPlatformStuff platform, IGameEffects gameEffects)
		{
			_resourceManager = resourceManager;
			_guiAnimation = guiAnimation;
			_particlePlayer = particlePlayer;
			_gameEffects = gameEffects;

			gestureManager.init(particlePlayer, _eventDispatcher.instance, resourceManager);
			var statsPanel = Game.SceneObjects.StatsPanel.instance;
			if (statsPanel != null)
				statsPanel.hide();
			initiativePanel.init(_particlePlayer, _resourceManager);
			var camera = SceneUtils.objectOfType<GUICanvasGlobalContainer>().UICamera;
			// The original near clip plane is saved here so that shutdown can put it back after
			// the battle's -500 setting.
			_camNearValueTemp = camera.nearClipPlane;
			camera.nearClipPlane = NearCamSetting;

			rageBar.gameObject.SetActive(true);
			rageBar.onAnimateComplete += rageTweenComplete;
			// Resets the rage bar to empty at the start of each battle.
			setRageValue(true, 0.0f, String.Empty);

			// These bloom values are captured before any hit effect runs, and setDefaultBloom
			// later returns to them.
			_defaultBloomItensityValue = Game.SceneObjects.SceneObjectInstance<ImageEffects>.instance.bloom.intensity;
			_defaultBloomTresholdValue = Game.SceneObjects.SceneObjectInstance<ImageEffects>.instance.bloom.treshold;

			StartCoroutine(waitForReady());
		}


		private IEnumerator waitForReady()
		{
			// Waits two frames before declaring readiness, then calls TryReady so the base screen
			// can finish.
			yield return null;
			yield return null;

			_hasWaitedForReady = true;
			TryReady();

			// The environment receives whatever setModification stored before this point. If it
			// was never called, it receives null.
			ModificationEnvironment environment = GameObject.FindObjectOfType<ModificationEnvironment>();
			if (environment != null)
			{
				environment.setupEnvironment(_modification);
			}
		}

		public void shutdown()
		{
			// Clears these subscribers before anything else. As a result, a hide() after shutdown
			// no longer raises onBattleClose.
			onBattleStart = null;
			onBattleClose = null;

			var statsPanel = Game.SceneObjects.StatsPanel.instance;
			if (statsPanel != null)
				statsPanel.show();
			_gameEffects.unLetterboxing();
			var container = SceneUtils.objectOfType<GUICanvasGlobalContainer>();
			if (container != null && container.UICamera != null)
			{
				// Puts back the near clip plane that init saved.
				container.UICamera.nearClipPlane = _camNearValueTemp;
			}
			rageBar.onAnimateComplete -= rageTweenComplete;

			ImageEffects imageEffects = GameObject.FindObjectOfType<ImageEffects>();
			if (imageEffects != null)
			{
				GameObject.Destroy(imageEffects.MainCamera);
			}

			heroesManager.deleteHeroesWithGameObjects();
			sequenceLoader.removeAllShots();
			initiativePanel.shutdown();
			gestureManager.shutdown();
			DofAutofocus.onEnabled -= autofocusEnabled;

			ModificationEnvironment environment = GameObject.FindObjectOfType<ModificationEnvironment>();
			if (environment != null)
			{
				environment.setDefault();
			}
		}
		
		public override void hide()
		{
			base.hide();
			
			if (onBattleClose != null)
				onBattleClose();
		}

		public void toggleUI(BattleInterface type)
		{
			_log.instance.LogFormat(LogTag, "switching interface to '{0}'", type);
			// All three placement or prepare modes turn the autofocus flag off. The flag takes
			// effect the next time autofocusEnabled runs.
			bool isPlacement = type == BattleInterface.Placement || type == BattleInterface.PreparePlayerPreviewEnemy || type == BattleInterface.PreparePlayerNoPreviewEnemy;
			_isAutofocus = !isPlacement;
			// Only the Battle mode slides the battle UI in; every other mode slides it out.
			changeBattleUIVisible(type == BattleInterface.Battle);
			changeLetterboxVisible(type == BattleInterface.LetterboxMode);
			if (type == BattleInterface.LetterboxMode)
				closeAllMessageBoxes();
		}

		public void setAutobattleButtonsActive(bool isActive, bool pauseButtonActive = true)
		{
			// changeBattleUIVisible reads this flag to decide whether the autobattle panel slides
			// along with the other panels.
			_autobattleActive = isActive;
			if (pauseAutobattleButton != null)
			{
				pauseAutobattleButton.SetActive(pauseButtonActive);
			}
			setAutobattleButtonsShowed(isActive);
		}

		public void setAutobattleButtonsShowed(bool isShowed)
		{
			autobattlePanel.gameObject.SetActive(isShowed);
		}

		public void setArena(string arenaName, string[] parameters)
		{
		}

		Sprite[] _modifierSprites
		{
			get
			{
				// Loads the modifier icons on first use and reuses them on every later call.
				if (__modifierSprites == null)
				{
					__modifierSprites = Resources.LoadAll<Sprite>(ModifierIconsPath);
				}
				return __modifierSprites;
			}
		}

		private Sprite[] __modifierSprites;

		public void setModification(string modification)
		{
			if (string.IsNullOrEmpty(modification))
				return;
			// Finds the icon whose sprite name equals the modification key. If none matches, the
			// previous sprite stays in place.
			Sprite sprite = Array.Find(_modifierSprites,
				delegate (Sprite s) {
					return s.name == modification;
				});
			if (sprite != null)
			{
				modificationImage.sprite = sprite;
			}
			// The localization key is built from the modification, e.g. "storm" gives
			// "modification/storm/name". The same text goes into both labels.
			string locName = this.GetComponent<GUILocalized>().localized(string.Format("modification/{0}/name", modification));
			modificationName.text = locName;
			modificationAnimator.GetComponent<TextMeshProUGUI>().text = locName;

			_modification = modification;
		}

		public void showModification()
		{
			modificationAnimator.SetTrigger("show");

			// In letterbox mode the panel moves 150 units lower. The offset adds up: two calls
			// while letterboxed move it 300 units.
			if (_checkUnletterbox)
			{
				RectTransform rt = modificationAnimator.GetComponent<RectTransform>();
				Vector2 pos = rt.anchoredPosition;
				pos.y -= 150.0f;
				rt.anchoredPosition = pos;
			}
		}

		public void showTurnCounter(int currentCounter, int maxCount)
		{
			_turnsCounterRoot.SetActive(true);
			// Shows the count as, for example, "3 / 10".
			_turnCounterText.text = string.Format("{0} / {1}", currentCounter, maxCount);
		}

		public void hideCounter()
		{
			_turnsCounterRoot.SetActive(false);
		}

		public void setCanShowSurrenderButton(bool canShowSurrenderButton)
		{
			_canShowSurrenderButton = canShowSurrenderButton;
		}

		public void onBattleEnd()
		{
			// Closes any open surrender dialog and turns surrender off, so nothing from the fight
			// stays active on the result screen.
			closeAllMessageBoxes();
			hideSurrenderButton();
			setCanShowSurrenderButton(false);
			gestureManager.hideGesture();
			hideCounter();
			if (_timerHint != null)
				_timerHint.close();
		}
		
		private void showSurrenderButton()
		{
			surrenderAnimator.SetBool("show", true);
			// Cancelling first restarts the 2-second auto-hide, so repeated taps keep the button
			// visible.
			CancelInvoke("hideSurrenderButton");
			Invoke("hideSurrenderButton", 2.0f);
		}

		private void hideSurrenderButton()
		{
			surrenderAnimator.SetBool("show", false);
		}

		public void heroDamaged(bool isQTESuccess)
		{
			_imageEffects = Game.SceneObjects.SceneObjectInstance<ImageEffects>.instance;

			// The bloom flash only plays on a successful quick-time event, and only when an
			// ImageEffects instance exists.
			if (_imageEffects != null && isQTESuccess)
			{
				StartCoroutine(executeBloomTweens());
			}
		}

		IEnumerator executeBloomTweens()
		{
			// Stops any running flash first, so a new hit restarts the effect instead of stacking
			// two tweens.
			stopBloomTweens();
			yield return null;
			yield return null;

			// The bloom values at this moment become the targets that setBloomItensityDefault and
			// setBloomTresholdDefault return to.
			_lastBloomItensityValue = _imageEffects.bloom.intensity;
			_lastBloomTresholdValue = _imageEffects.bloom.treshold;

			// Intensity rises to 3.5 times its current value in 0.1 s, ignoring time scale, e.g.
			// 1.2 becomes 4.2. On completion, it tweens back over 0.3 s.
			iTween.ValueTo(gameObject, iTween.Hash(
					"name", BloomItensityTweenName,
					"from", _lastBloomItensityValue,
					"to", _lastBloomItensityValue * 3.5f,
					"time", 0.1f,
					"onupdate", "setBloomItensityValue",
					"oncomplete", "setBloomItensityDefault",
					"ignoretimescale", true
				));

			// Threshold drops to 0.02 in 0.1 s to widen the glow, then returns to the captured
			// value over 0.3 s.
			iTween.ValueTo(gameObject, iTween.Hash(
					"name", BloomTresholdTweenName,
					"from", _lastBloomTresholdValue,
					"to", 0.02f,
					"time", 0.1f,
					"onupdate", "setBloomTresholdValue",
					"oncomplete", "setBloomTresholdDefault",
					"ignoretimescale", true
				));
		}

		private void setBloomItensityValue(float value)
		{
			// Reads the bloom settings, changes one field and assigns the settings back through
			// the property.
			var bs = _imageEffects.bloom;
			bs.intensity = value;
			_imageEffects.bloom = bs;
		}

		private void setBloomTresholdValue(float value)
		{
			var bs = _imageEffects.bloom;
			bs.treshold = value;
			_imageEffects.bloom = bs;
		}

		void setBloomItensityDefault()
		{
			iTween.ValueTo(base.gameObject, iTween.Hash(
					"name", BloomItensityTweenName,
					"from", _imageEffects.bloom.intensity,
					"to", _lastBloomItensityValue,
					"time", 0.3f,
					"onupdate", "setBloomItensityValue",
					"ignoretimescale", true
				));
		}

		void setBloomTresholdDefault()
		{
			iTween.ValueTo(base.gameObject, iTween.Hash(
					"name", BloomTresholdTweenName,
					"from", 0.02f,
					"to", _lastBloomTresholdValue,
					"time", 0.3f,
					"onupdate", "setBloomTresholdValue",
					"ignoretimescale", true
				));
		}

		public void setDefaultBloom()
		{
			stopBloomTweens();

			// The -1 sentinels show no flash has run, so the bloom values are still untouched and
			// nothing needs restoring.
			if (_lastBloomItensityValue > -1f && _lastBloomTresholdValue > -1f)
			{
				setBloomItensityValue(_defaultBloomItensityValue);
				setBloomTresholdValue(_defaultBloomTresholdValue);
			}
		}

		private void stopBloomTweens()
		{
			iTween.StopByName(gameObject, BloomItensityTweenName);
			iTween.StopByName(gameObject, BloomTresholdTweenName);
		}

		private void changeBattleUIVisible(bool isVisible, float duration = 0.5f)
		{
			// The guard stops the panels sliding again when they are already in the requested
			// state.
			if (_isBattleUIShowed != isVisible)
			{
				// Each panel slides vertically by its own offset: -1000 for the initiative panel,
				// -250 for the rage bar and -1500 for the autobattle panel.
				SlidingSettings settings = new SlidingSettings { target = initiativePanel.gameObject, slideIn = isVisible, horizontal = false, time = duration, offset = -1000f };
				_guiAnimation.slideObject(settings);
				settings = new SlidingSettings { target = rageBar.gameObject, slideIn = isVisible, horizontal = false, time = duration, offset = -250f };
				_guiAnimation.slideObject(settings);
				if (_autobattleActive)
				{
					settings = new SlidingSettings { target = autobattlePanel.gameObject, slideIn = isVisible, horizontal = false, time = duration, offset = -1500f };
					_guiAnimation.slideObject(settings);
				}
				_isBattleUIShowed = isVisible;
			}
		}

		public void startBattle()
		{
			cameraShaker.startShake();
		}

		public void removeAllPortraits()
		{
			initiativePanel.clearPortraits();
		}

		public void createPortrait(int heroNum, Data.GameObjects.GOHero hero, string appendId = "")
		{
			// Dead heroes get no portrait.
			if (!hero.IsLive)
				return;
			battleUI.SetActive(true);
			BattlePortrait portrait = null;
			portrait = initiativePanel.addPortrait(heroNum, hero.HeroName, hero.BaseMaxHealth, hero.CurrentHealth, hero.Side, hero.SpecialAbility.AbilityName, appendId);
			portrait.setEnhancement(hero.EnhanceLevel, hero.Rarity);
			portrait.setLevel(hero.Level);
			portrait.setRarity(hero.Rarity);
            // Only player-side portraits take clicks. The click raises onUseAbility with the
            // heroNum captured when the portrait was created.
            if (portrait != null && hero.Side == Data.GameObjects.HeroSide.Player) // ally hero?
            {
                portrait.onButtonClick += () => 
				{
					if (onUseAbility != null)
						onUseAbility(heroNum);
				};
			}
		}

		public void setRageValue(bool isPlayer, float rageValue, string rageDescription)
		{
			rageBar.setRageValue(rageValue, rageDescription);
		}

		private void rageTweenComplete(RageBar bar)
		{
			if (!bar.showParticle)
				return;
			// Particles stop only when the bar shows particles and is still below its maximum.
			if (rageBar.value < rageBar.maxValue)
				_particlePlayer.stopAllParticles(rageBar.transform);
		}

		public void damaged()
		{
		}

		private bool _checkUnletterbox = false;
	
		private void changeLetterboxVisible(bool toVisible)
		{
			// This flag turns on double-click detection in Update, moves the modification panel
			// down, and blocks the surrender paths.
			_checkUnletterbox = toVisible;
			if (toVisible)
			{
				_gameEffects.letterboxing(0.5f);
			}
			else
			{
				_gameEffects.unLetterboxing(0.5f);
			}
		}
		
		public void unLetterboxing(Action unletterboxingAction)
		{
			 // Letterboxing and the faders are removed while the screen is fully faded, and then
			 // the callback runs. The callback must not be null.
			 _gameEffects.showFader(true, null,
			 () =>
			 {
				_gameEffects.unLetterboxing();
				_gameEffects.hideFaders()  ;
				unletterboxingAction();                
			 });
		}

		public void showTactics(BattleTacticExtension[] tacticsData)
		{
			_tacticShowed = true;
			_tacticsData = tacticsData;
			tacticsPlaceholder.transform.parent.gameObject.SetActive(true);

			RectTransform transform = tacticsPlaceholder.GetComponent<RectTransform>();
			// The height covers one more cell than there are tactics, for the neutral icon. For
			// example, 3 tactics, 10 spacing, 100 cell and 20+20 padding give 30 + 400 + 40 = 470.
			float verticalSize = tacticsPlaceholder.spacing.y * tacticsData.Length +
				tacticsPlaceholder.cellSize.y * (tacticsData.Length + 1) + tacticsPlaceholder.padding.top + tacticsPlaceholder.padding.bottom;
			float horisontalSize = transform.rect.width;
			var tacticsMovement = tacticsPlaceholder.GetComponent<Animator>().GetBehaviour<SizeDelta>();
			tacticsMovement.target = transform;
			tacticsMovement.start = new Vector2(horisontalSize, 0);
			tacticsMovement.end = new Vector2(horisontalSize, verticalSize);

			// The panel starts at zero height, and the animator's SizeDelta behaviour then grows
			// it to the full height.
			transform.sizeDelta = tacticsMovement.start;

			hideTactics();

			int i = 0;
			// The loop starts at -1 so the first pooled icon becomes the neutral choice. Each
			// later icon takes tacticsData[tacticIndex], so tacticsData.Length must not exceed
			// maxTacticsCount.
			for (int tacticIndex = -1; tacticIndex < tacticsData.Length; ++tacticIndex)
			{
				var tactic = _tacticIcons[i++];
				tactic.gameObject.SetActive(true);
				var animator = tactic.GetComponent<Animator>();
				// Removing the handler before adding it keeps one handler per icon, even though
				// the pooled icons are reused every time tactics are shown.
				tactic.onUseTactic -= selectTactic;
				tactic.onUseTactic += selectTactic;
				tactic.tacticId = tacticIndex;
				GUIInfoTactic infoTactic = tactic.GetComponent<GUIInfoTactic>();
				infoTactic.hideAllInfo();
				if (tacticIndex > -1)
				{
					tactic.show(tacticsData[tacticIndex].TacticName, tacticsData[tacticIndex].Level);
					infoTactic.setTactic(tacticsData[tacticIndex]);
					animator.SetTrigger(tacticBackAppearedTrigger);
				}
				else
				{
					tactic.show();
					animator.SetTrigger(normalBackAppearedTrigger);
				}
				// Names run from Tactic0 for the neutral icon up to TacticN.
				tactic.name = string.Format("Tactic{0}", tacticIndex + 1);
			}

			overallInitiativePanel.changeSpecialVisible(true);
		}

		public void showCurrentTactic(Data.Battle.BattleTacticExtension tacticData, bool isPlayer)
		{
			TacticIcon icon = isPlayer ? _currentTacticPlayer : _currentTacticEnemy;
			icon.gameObject.SetActive(true);
			var animator = icon.GetComponent<Animator>();

			GUIInfoTactic infoTactic = icon.GetComponent<GUIInfoTactic>();
			if (tacticData != null)
			{
				infoTactic.setTactic(tacticData);
				// Enemy tactic details are always hidden; only the name and level are shown.
				if (!isPlayer)
					infoTactic.hideAllInfo();
				icon.show(tacticData.TacticName, tacticData.Level);
			}
			else
			{
				if (isPlayer)
					infoTactic.hideAllInfo();
				icon.show();
			}
			if (isPlayer)
			{
				string triggerName = tacticData != null ? tacticBackAppearedTrigger : normalBackAppearedTrigger;
				animator.SetTrigger(triggerName);
			}

			RectTransform rectTransform = icon.GetComponent<RectTransform>();
			// The player icon is pivoted at its left edge and the enemy icon at its right edge, so
			// both sit at their container's origin.
			rectTransform.pivot = new Vector2(isPlayer ? 0 : 1, 0);
			rectTransform.anchoredPosition = Vector3.zero;
		}
		
		private void tacticSelected(int id, bool isSelected)
		{
			// Ignored once a choice has been made, so a late tacticsTimeout after a selection does
			// nothing.
			if (!_tacticShowed)
				return;
			if (onTacticSelected != null)
				onTacticSelected(id, isSelected);
			overallInitiativePanel.changeSpecialVisible(false);
			hideTactics(id);
		}

		TacticIcon loadTacticTo(Transform parent)
		{
			var tactic = GUIUtils.dupe(_tacticIconPrefab);
			tactic.setIconsCache(_tacticSprites);
			tactic.transform.SetParent(parent);
			tactic.gameObject.SetActive(false);
			return tactic;
		}

		public void tacticsTimeout()
		{
			// A timeout counts as choosing the neutral option (-1), with isSelected set to false.
			tacticSelected(-1, false);
		}

		private void hideTactics(int selectedTactic)
		{
			hideTactics();
			tacticsPlaceholder.transform.parent.gameObject.SetActive(false);
			// An id of -1 maps to null, so the current-tactic icon shows the neutral look.
			BattleTacticExtension tacticData = selectedTactic > -1 ? _tacticsData[selectedTactic] : null;
			showCurrentTactic(tacticData, true);
			_tacticShowed = false;
		}

		public void setCurrentTactic(string imageName, bool isPlayer, BattleTacticExtension tacticData)
		{
			if (isPlayer)
				hideCurrentTactic();
		}

		void hideTactics()
		{
			foreach(var icon in _tacticIcons)
				icon.gameObject.SetActive(false);
		}

		public void hideCurrentTactic(bool hideBack = false)
		{
			if (_currentTacticPlayer != null)
				_currentTacticPlayer.gameObject.SetActive(false);
			if (_currentTacticEnemy)
				_currentTacticEnemy.gameObject.SetActive(false);
			// This turns off the grid itself; showTactics only re-enables its parent.
			if (hideBack)
				tacticsPlaceholder.gameObject.SetActive(false);
		}
		
		public override void onBackButton()
		{
			// Surrender is offered only outside letterbox mode, when allowed, and while
			// _surrenderMsgBox is null.
			if (!_checkUnletterbox && _canShowSurrenderButton && _surrenderMsgBox == null)
			{
				showSurrenderButton();
				onSurrenderButtonClick();
			}
		}


		
		private void battleStartHandler()
		{
			if (onBattleStart != null)
				onBattleStart();
		}

		private IEnumerator startDelay()
		{
			yield return null;
			yield return null;
			if (onBattleStart != null)
				onBattleStart();
		}

		public void selectTactic(int id)
		{
			tacticSelected(id, true);
		}

		#region IBattleScreen

		public void blinkFader(float time, Action onFadeIn)
		{
			// Fades in over time, runs the callback at full fade, then fades out over the same
			// time.
			_gameEffects.showFader(true, time, () => 
			                            { if (onFadeIn != null) onFadeIn();
												  _gameEffects.hideFaders(time); });
		}

		#endregion

		public void battleUIToggle()
		{
		}

		public void cheatWinClick()
		{
		}

		#region Autobattle speed
		public void speedUp()
		{
			// Cycles through 1.0, 1.5 and 2.0, then back to 1.0. After changeSpeed(0) has set the
			// index to -1, the next call lands on index 0, which is 1.0.
			_currentAutobattleSpeedIndex++;
			if (_currentAutobattleSpeedIndex >= AutobattleSpeed.Length)
			{
				_currentAutobattleSpeedIndex = 0;
			}
			changeSpeed(AutobattleSpeed[_currentAutobattleSpeedIndex]);
		}

		public void changeSpeed(float speed)
		{
			if (onChangeSpeed != null)
				onChangeSpeed(speed);
			if (speed == 0.0f)
			{
				// Speed 0 means paused. Index -1 turns off every play element and makes the next
				// speedUp start again at 1.0.
				_currentAutobattleSpeedIndex = -1;
			}
			refreshPlayAutobattleButton();
		}

		public void autobattleSkip()
		{
			if (onAutobattleSkip != null)
				onAutobattleSkip();
		}

		void refreshPlayAutobattleButton()
		{
			for (int i = 0; i < autobattlePlayElements.Length; i++)
			{
				// Elements below the current index are active. For example, index 2 lights
				// elements 0 and 1, while index 0 or -1 lights none.
				autobattlePlayElements[i].SetActive(i < _currentAutobattleSpeedIndex);
			}
		}
		#endregion

		public void onSurrenderButtonClick()
		{
			var messageParams = new MessageBoxWindow.Params
			{
				titleLocale = string.Empty,
				descriptionLocale = "dialog/message/description/want_surrender",
				okButtonLocale = "dialog/general/button/yes",
				cancelButtonLocale = "dialog/general/button/no",
				buttonType = MessageBoxWindow.ButtonsType.OkCancel
			};

			// The dialog is kept so that onBackButton can see it is open and closeAllMessageBoxes
			// can close it. Confirming raises onSurrender.
			_surrenderMsgBox = GameGUI.Windows.SimpleWarningWindow.show(messageParams, onSurrenderConfirm);
		}

		public void showSuspendedMessage()
		{
			// Reuses an existing hint instance. Otherwise it loads one into the global canvas's
			// topping container.
			if (_timerHint == null)
				_timerHint = TimerHint.getInstance();
			if (_timerHint == null)
				_timerHint = _guiLoader.instance.loadWidget<TimerHint>(Game.SceneObjects.SceneObjectInstance<GUICanvasGlobalContainer>.instance._toppingContainer.transform);
			_timerHint.show(TimerHint.Position.Top, 0L, TimerHint.SuspendEnd);
		}

		private void onSurrenderConfirm()
		{
			if(onSurrender != null)
				onSurrender();
		}

		public void onBackgroundClick()
		{
			if (!_checkUnletterbox && _canShowSurrenderButton)
				showSurrenderButton();
		}

		private void closeAllMessageBoxes()
		{
			if (_surrenderMsgBox != null)
				_surrenderMsgBox.close();
		}

		protected override void OnDestroy()
		{
			// Destroys the pooled tactic icon objects built in Start, then empties the list.
			for(int i = 0; i < maxTacticsCount + 1; ++i)
				GameObject.Destroy(_tacticIcons[i].gameObject);
			_tacticIcons.Clear();
			GameObject.Destroy(_currentTacticPlayer);
			GameObject.Destroy(_currentTacticEnemy);
			base.OnDestroy();
		}
	}
}
