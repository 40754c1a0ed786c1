/*
 * Plays cutscene sequences by name, in edit mode or at runtime, and supplies each shot with
 * heroes, weapons, gestures, particles and sounds. The Inspector lists the sequence names; the
 * imported sequences are matched against them to build a queue. The lazily created
 * SequenceController drives playback and calls back into this component. It raises onPrepareShot
 * to place heroes, onShotEnd to hide them, and onSequenceEnd to send stats and start the next
 * queued sequence. Static events from shot actions (gestures, damage, weapon swaps, particles,
 * audio) are resolved through heroesPositionsCache, which maps position names to the heroes placed
 * for the current shot. Update watches for a double key press to skip a skippable sequence.
 */
namespace Game.Sequences
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Core;
	using Data.Battle;
	using Data.GameObjects;
	using Game.Battle;
	using Game.Stat;
	using GameGUI;
	using Platform;
	using Platform.Storage;
	using UnityEngine;

	/// <summary>
	/// Runs in edit mode too, so every Application.isPlaying check separates editor preview from
	/// runtime play.
	/// </summary>
	[ExecuteInEditMode]
	public class SequencePlayer : MonoBehaviour
	{
		/// <summary>
		/// Services are resolved on first use through instance, not when the component is built.
		/// </summary>
		private readonly LazyInjection<ILog> log = new LazyInjection<ILog>();
		private readonly LazyInjection<ISequenceImporter> sequenceImporter = new LazyInjection<ISequenceImporter>();
		private readonly LazyInjection<IParticlePlayer> particlePlayer = new LazyInjection<IParticlePlayer>();
		private readonly LazyInjection<IHeroesLibrary> heroesLibrary = new LazyInjection<IHeroesLibrary>();
		private readonly LazyInjection<IGameEffects> _gameEffects = new LazyInjection<IGameEffects>();
		private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
		private readonly LazyInjection<IResourceManager> _resourcesManager = new LazyInjection<IResourceManager>();

		/// <summary>
		/// Names of imported sequences to queue, played in this order.
		/// </summary>
		public string[] sequenceToPlay;
		/// <summary>
		/// Audio groups loaded in Awake and unloaded in OnDestroy.
		/// </summary>
		public string[] soundsToLoad;
		
		/// <summary>
		/// When true at runtime, every hero is created once in Start and then reused; otherwise
		/// heroes are deleted and rebuilt for each shot.
		/// </summary>
		public bool reUseHeroes;
		public HeroesManager heroesManager;
		public GetHeroType getHeroType;

		public SequenceLoader sequenceLoader;

		public GestureManagerView gestureManagerView;
		public WeaponsHelper weaponsHelper;
		public HeroesHealthPanel healthPanel;
		/// <summary>
		/// ByIndex looks heroes up by their running placement counter, ByName by hero name.
		/// </summary>
		public enum GetHeroType
		{
			ByIndex,
			ByName
		}

		public int heroEnhanceLevel;
		public CutsceneObjectType currentCutsceneObjectType;

		public bool autoPlaySequences = true;
		public bool blinkHeroes = true;
		public bool showGestures = true;
		public bool activateParticle = true;
		public float sequencesSpeed = 1;

		/// <summary>
		/// Hero names per role, used to fill shot roles in order and, outside play mode, to create
		/// heroes.
		/// </summary>
		public string[] attackers = new string[0];
		public string[] defenders = new string[0];
		public string[] neutrals = new string[0];
		public string[] deads = new string[0];

		public string[] cutscenes = new string[0];

		/// <summary>
		/// Position name (for example "attacker" or "defender2") to the hero placed there for the
		/// current shot; cleared when a shot ends.
		/// </summary>
		private Dictionary<string, HeroController> heroesPositionsCache = new Dictionary<string, HeroController>();

		private List<CutsceneSequence> _sequences;
		private List<CutsceneSequence> _sequencesQueue;
		private int _currentSequenceId;
		private CutsceneSequence _currentSequence;
		private float _lastClickTime;
		private bool _sceneIsSkiped;

		/// <summary>
		/// если пользователь скипнул сцену, сохраняем последний тайм для стат
		/// </summary>
		private float _lastRunningTime;
		private CinemaDirector.Cutscene _currentCutscene;
		private List<string> _blinkedHeroes = new List<string>();
		private bool _isFirstUpdate = true;
		private bool _topPanelPrevState;
		/// <summary>
		/// Null until a QTE shot is prepared; false while its gesture is pending; true once the
		/// gesture completes.
		/// </summary>
		private bool? _isQTEHided;

		private SequenceController _sequenceController;

		/// <summary>
		/// хранит длительность загруженных ссылок + основную
		/// используется для стат
		/// </summary>
		private List<LoadedShotDuration> _loadedShotsWithDuration = new List<LoadedShotDuration>();

		/// <summary>
		/// Created on first access, which OnEnable always triggers, so Update and other methods can
		/// use the _sequenceController field directly. sequencesSpeed is read only here, so later
		/// changes to it have no effect on an existing controller. The random seed is the current
		/// millisecond, 0 to 999.
		/// </summary>
		public SequenceController sequenceController
		{
			get
			{
				if(_sequenceController == null)
				{
					_sequenceController = new SequenceController(
						log.instance, 
						sequenceLoader,
						new RandomWithChance(DateTime.Now.Millisecond));
					_sequenceController.init(true, sequencesSpeed);
					_sequenceController.onPrepareShot += prepareShot;
					// Matches Start: hiding heroes at shot end only makes sense when they are
					// created once and reused.
					if(Application.isPlaying && reUseHeroes)
					{
						_sequenceController.onShotEnd += shotEnd;
					}
				}
				return _sequenceController;
			}
		}

		private void Awake()
		{
			loadAllSounds();
		}

		void Start()
		{
			if(Application.isPlaying && reUseHeroes)
			{
				createAllHeroes();
			}
		}
	
		void OnEnable()
		{
			// Keeps the device awake while playing; this is restored only in OnDestroy, not in
			// OnDisable.
			PhoneUtility.canSleep = false;

			if(gestureManagerView != null)
			{
				gestureManagerView.onGestureComplete += gestureComplete;
				gestureManagerView.onGestureComplete += hideGesture;
			}
			ShowGestureGlobal.onShowGesture += showGesture;
			HeroDamage.onHeroDamaged += heroDamaged;
			HeroChangeWeapon.onChangeWeapon += changeWeapon;
			ChangeWeaponVisible.onChangeWeaponVisible += changeWeaponVisible;
			// Removing before adding keeps these particle handlers from being attached twice if
			// the component is enabled again.
			ActivateParticle.onPlayParticle -= playParticle;
			ActivateParticle.onPlayParticle += playParticle;
			ActivateParticle.onStopParticle -= destroyParticles;
			ActivateParticle.onStopParticle += destroyParticles;
			PlayAudio.onGetHeroSoundGroups += getHeroSoundGroup;
			sequenceController.onSequenceEnd += sequenceEnd;

			// All sequences are reimported on each enable, so the queue built later reflects the
			// current data.
			_sequences = sequenceImporter.instance.loadSequences(string.Empty, string.Empty);
			if(gestureManagerView != null)
			{
				gestureManagerView.init(particlePlayer.instance,
					TheGame.ioc.getClass<IEventDispatcher>(false),
					_resourcesManager.instance);
			}
		}

		void OnDisable()
		{
			if(gestureManagerView != null)
			{
				gestureManagerView.onGestureComplete -= gestureComplete;
				gestureManagerView.onGestureComplete -= hideGesture;
			}
			ShowGestureGlobal.onShowGesture -= showGesture;
			HeroDamage.onHeroDamaged -= heroDamaged;
			HeroChangeWeapon.onChangeWeapon -= changeWeapon;
			ChangeWeaponVisible.onChangeWeaponVisible -= changeWeaponVisible;
			ActivateParticle.onPlayParticle -= playParticle;
			ActivateParticle.onStopParticle -= destroyParticles;
			PlayAudio.onGetHeroSoundGroups -= getHeroSoundGroup;
			sequenceController.onSequenceEnd -= sequenceEnd;
		}

		void OnDestroy()
		{
			PhoneUtility.canSleep = true;

			// Removing a handler that is not attached does nothing, so calling OnDisable again
			// here is harmless and covers the case where it has not already run.
			OnDisable();
			sequenceController.onPrepareShot -= prepareShot;
			sequenceController.onShotEnd -= shotEnd;
			sequenceController.shutdown();

			unloadAllSounds();

			if(gestureManagerView != null)
			{
				gestureManagerView.shutdown();
			}
		}

		void Update()
		{
			// Auto play starts on the first frame rather than in Start, after every component's
			// Start has run.
			if(autoPlaySequences && _isFirstUpdate)
			{
				startPlaySequence();
				_isFirstUpdate = false;
			}

			CinemaDirector.Cutscene 	current = _sequenceController.getCurrentCutscene();
			if(current != null)
			{
				// Skipping takes two key presses less than one second apart once the cutscene has
				// run for more than 0.25 s. Example: presses at 10.0 and 10.6 give a gap of 0.6,
				// so the fader runs and then stops the sequence. A press at 10.0 followed by one
				// at 11.2 does not skip, because the first press is cleared just after 11.0 and
				// the second becomes a new first press.
				if(current.RunningTime > 0.25f && !_sceneIsSkiped && _currentSequence != null &&
				  _currentSequence.isSkipable && Input.anyKeyDown)
				{
					if(Mathf.Abs(Time.time - _lastClickTime) < 1f)
					{
						_sceneIsSkiped = true;
						_gameEffects.instance.showFader(true, null, _sequenceController.stopSequence);
						_lastClickTime = 0;
					}
					else
					{
						_lastClickTime = Time.time;
					}
				}
				if(_lastClickTime != 0 && !_sceneIsSkiped && Mathf.Abs(Time.time - _lastClickTime) > 1f)
				{
					_lastClickTime = 0;
				}

				if(current.RunningTime > 0)
				{
					// Keeps the last positive running time, because the cutscene may report zero
					// after it is stopped; sendStat uses this value.
					_lastRunningTime = current.RunningTime;
				}
			}
		}

		private void showGesture(string gestureName,
		                         GestureChangedMeta meta,
		                         bool isLast)
		{
			if(!showGestures)
			{
				return;
			}

			// Gesture position and scale come from the shot meta only when it marks them changed;
			// otherwise the defaults of a fresh GestureMeta are used.
			GestureMeta gestureMeta = new GestureMeta { gestureName = gestureName };
			if(gestureMeta != null)
			{
				ISpecialGesture specialGesture = gestureManagerView.loadGesture(
					gestureName,
					meta.positionChanged ? meta.gesturePosition : gestureMeta.gesturePosition,
					meta.scaleChanged ? meta.gestureScale : gestureMeta.gestureScale,
					isLast);
				if(specialGesture == null)
				{
					return;
				}
				// The duration likewise falls back to the gesture's own default.
				specialGesture.setGestureTime(
					meta.durationChanged ? meta.gestureDuration : specialGesture.getDefaultDuration);
				specialGesture.setMeta(meta);

				gestureManagerView.startGesture();
			}
		}

		private void hideGesture(float value)
		{
			_isQTEHided = true;
		}

		private void heroDamaged()
		{
			// Damage arriving while a QTE gesture is still pending is logged as a sequence data
			// error.
			if(_isQTEHided.HasValue && !_isQTEHided.Value)
			{
				showQTEError("damage showed before QTE complete");
			}
		}

		private void gestureComplete(float qteResult)
		{
			// Completing the gesture ends the QTE slow motion early.
			_sequenceController.turnOffCurrentQTESlowmo();
		}

		/// <summary>
		/// Builds the queue and plays its first entry; the start event carries that sequence's
		/// name.
		/// </summary>
		private void startPlaySequence()
		{
			findSequencesToPlay();
			playNextSequence();
			if(_eventDispatcher.instance != null && _currentSequence != null)
			{
				_eventDispatcher.instance.executeEvent("sequence_start", _currentSequence.name);
			}
		}

		/// <summary>
		/// Restarts from the head of a newly built queue; use this when sequenceToPlay has changed.
		/// </summary>
		public void playNewSequence()
		{
			findSequencesToPlay();
			_currentSequenceId = 0;
			playNextSequence();
		}

		/// <summary>
		/// Does nothing outside play mode or with an empty queue; findSequencesToPlay must have
		/// built the queue first. The id is advanced after starting playback, so it always points
		/// at the next entry. Once the queue runs out, sequencesEnd fires.
		/// </summary>
		public void playNextSequence()
		{
			if(Application.isPlaying && _sequencesQueue.Count > 0)
			{
				if(_currentSequenceId < _sequencesQueue.Count)
				{
					_currentSequence = _sequencesQueue[_currentSequenceId];
					playSequence(_currentSequence);
					_sceneIsSkiped = false;
					_currentSequenceId++;
				}
				else
				{
					sequencesEnd();
				}
			}
		}

		public void sequencesEnd()
		{
			if(_eventDispatcher.instance != null)
			{
				_eventDispatcher.instance.executeEvent("sequences_end", _currentSequence.name);
			}
		}

		/// <summary>
		/// Called by the controller when a sequence finishes. Stats are sent before the next
		/// sequence starts, because playing it replaces the current sequence and the loaded shot
		/// durations.
		/// </summary>
		private void sequenceEnd()
		{
			sendStat(_sceneIsSkiped);

			_gameEffects.instance.unLetterboxing();

			playNextSequence();
		}

		public void playSequence(CutsceneSequence sequence)
		{
			// Previous shot objects are removed before loading, so only this sequence's shots
			// (including linked ones) are loaded when their durations are captured for stats.
			_blinkedHeroes.Clear();
			sequenceLoader.removeAllShotsWithGameObjects();
			sequenceLoader.loadSequence(sequence);
			sequenceController.playSequence(sequence);

			_loadedShotsWithDuration = getLoadedShotsWithDuration();

			// Only skippable sequences are letterboxed; sequenceEnd removes the letterbox for
			// every sequence.
			if(Application.isPlaying && sequence.isSkipable)
			{
				_gameEffects.instance.letterboxing();
			}
		}

		/// <summary>
		/// Plays a single shot by path, stopping the cutscene started by the previous call to this
		/// method.
		/// </summary>
		public void playShot(string shotPath)
		{
			if(_currentCutscene != null)
			{
				_currentCutscene.Stop();
			}
			sequenceLoader.removeAllShotsWithGameObjects();
			sequenceLoader.loadShot(shotPath);
			sequenceController.playShot(shotPath);
			_currentCutscene = sequenceController.getCurrentCutscene();
		}

		/// <summary>
		/// Called by the controller before each shot. A null shot means the heroes come from the
		/// current BattleCutscene's own hero list; otherwise they come from the shot's hero
		/// entries.
		/// </summary>
		public void prepareShot(SequenceShotBase shot)
		{
			BattleCutscene cutscene = sequenceController.getCurrentCutscene() as BattleCutscene;
			string cutsceneName = string.Empty;
			if(cutscene != null)
			{
				cutsceneName = cutscene.name;
			}

			// In the editor, or at runtime without reuse, all heroes are deleted so each shot
			// builds its own.
			if(!Application.isPlaying || (!reUseHeroes && heroesManager != null))
			{
				heroesManager.deleteHeroesWithGameObjects(); // (UNITY FORCE EDITOR WORK)
			}

			if(shot == null)
			{
				prepareHeroes(cutscene);
			}
			else
			{
				prepareHeroes(cutsceneName, shot);
			}

			SequenceShot sequenceShot = shot as SequenceShot;
			if(sequenceShot != null)
			{
				sequenceController.prepareGesture(sequenceShot.isQTEScene);
				// Marks a QTE as pending so that heroDamaged and shotEnd can report content that
				// arrives before it is completed.
				if(sequenceShot.isQTEScene)
				{
					_isQTEHided = false;
				}
			}
			sequenceController.prepareSlowmo();
			sequenceController.prepareShotWithType(currentCutsceneObjectType);
		}

		/// <summary>
		/// Calls hideAllHeroes once for each cached position, so nothing is hidden when no position
		/// was cached.
		/// </summary>
		private void shotEnd(SequenceShotBase shot)
		{
			//hide heroes
			foreach(KeyValuePair<string, HeroController> keyValuePair in heroesPositionsCache)
			{
				heroesManager.hideAllHeroes();
			}

			heroesPositionsCache.Clear();
			// A shot ending while its QTE is still pending is logged as an error.
			if(_isQTEHided.HasValue && !_isQTEHided.Value)
			{
				showQTEError("show end before QTE complete");
			}
		}

		/// <summary>
		/// Fills each shot hero entry either with the name the shot gives or with the next
		/// Inspector name for its role; a per-role counter walks those lists. Example: two attacker
		/// entries take attackers[0] and attackers[1]. The role list must be long enough or the
		/// indexer throws. Weapons are always looked up by scene type.
		/// </summary>
		private void prepareHeroes(string cutsceneName,
		                           SequenceShotBase shot)
		{
			int heroesCounter = 0;
			int[] heroesRoleCounter = new int[Enum.GetNames(typeof(HeroRole)).Length];
			Dictionary<HeroRole, List<string>> heroesByRole = getAllHeroes();

			for(int i = 0; i < shot.heroes.Count; i++)
			{
				SequenceShotHero shotHero = shot.heroes[i];
				List<string> allHeroes = heroesByRole[shotHero.heroRole];

				string heroName = string.Empty;
				//если надо юзать определенного шотом заданного героя
				if(shot.useCutsceneHeroes)
				{
					heroName = shotHero.heroName;
				}
				//если нет - следующего из списка
				else
				{
					heroName = allHeroes[heroesRoleCounter[(int)shotHero.heroRole]++];
				}

				prepareHero(heroesCounter, heroName, shotHero.internalHeroName, cutsceneName,
					getWeaponName(cutsceneName, true, heroName)[0]);
				heroesCounter++;
			}
		}

		/// <summary>
		/// Places the cutscene's heroes, grouped by role. Weapons and sound come from the scene
		/// type for attackers, or for defenders when the cutscene name contains "block"; other
		/// roles get the default weapons. The hero is picked at random among those whose audio
		/// group matches the weapon sound.
		/// </summary>
		private void prepareHeroes(BattleCutscene cutscene)
		{
			string cutsceneName = cutscene.name;
			int heroesCounter = 0;
			Dictionary<HeroRole, List<string>> heroesByRole = getAllHeroes(cutscene);
			foreach(KeyValuePair<HeroRole, List<string>> heroesKeyValue in heroesByRole)
			{
				List<string> allHeroes = heroesKeyValue.Value;

				for(int j = 0; j < allHeroes.Count; j++)
				{
					string[] weaponName =
						getWeaponName(cutsceneName, cutscene.name.ToLower().Contains("block") ? heroesKeyValue.Key == HeroRole.Defender : heroesKeyValue.Key == HeroRole.Attacker);

					string heroName = getHeroName(weaponName[1]);

					// The first hero of a role tries the bare position name, for example
					// "attacker", and falls back to "attacker1" if the controller rejects it.
					// Later heroes use "attacker2", "attacker3" and so on.
					if(j == 0)
					{
						if(!prepareHero(heroesCounter, heroName, heroesKeyValue.Key.ToString().ToLower(),
							cutsceneName, weaponName[0]))
						{
							prepareHero(heroesCounter, heroName, heroesKeyValue.Key.ToString().ToLower() + (j + 1),
								cutsceneName, weaponName[0]);
						}
					}
					else
					{
						prepareHero(heroesCounter, heroName, heroesKeyValue.Key.ToString().ToLower() + (j + 1),
							cutsceneName, weaponName[0]);
					}

					// The counter advances once per hero even when a retry happened, so ByIndex
					// ids stay one per hero.
					heroesCounter++;
				}
			}
		}


		/// <summary>
		/// Loads every hero prefab found on disk under the Heroes folder and narrows them to those
		/// whose audioGroup contains the sound id, ignoring case. If none match, or the id is
		/// empty, all heroes are candidates. The result is a random pick, since the int overload of
		/// Random.Range excludes its maximum.
		/// </summary>
		private string getHeroName(string weaponSound)
		{
			string resultHeroName = string.Empty;
			
			List<string> heroesNames =
				GetAllHeroesName("Heroes");

			GameObject[] result = Array.ConvertAll(heroesNames.ToArray(),
				heroId =>
				_resourcesManager.instance.getResource<GameObject>("Heroes/" + heroId + "/" + heroId));


			HeroController[] heroes = Array.ConvertAll(result, heroObj => heroObj.GetComponent<HeroController>());

			if(!string.IsNullOrEmpty(weaponSound))
			{
				HeroController[] matchingHeroes =
					Array.FindAll(heroes, heroController => heroController.audioGroup.ToLower().Contains(weaponSound.ToLower()));
				if(matchingHeroes.Length > 0)
				{
					heroes = matchingHeroes;
				}
			}

			int index = UnityEngine.Random.Range(0, heroes.Length);
			resultHeroName = heroes[index].name;

			return resultHeroName;
		}

		/// <summary>
		/// Returns [weapon prefab names, sound id]; either entry may be null. With a helper and
		/// getWeaponBySceneType, the first entry whose type appears between underscores in the
		/// cutscene name is used. For example, "scene_sword_01" matches type "sword". Without a
		/// helper, the hero template's weapon is used and the sound stays null.
		/// </summary>
		private string[] getWeaponName(string cutsceneName,
		                               bool getWeaponBySceneType,
									   string heroName ="")
		{
			string[] resultWeapon = new string[2];
			//если для сцены указанны оружия для юнитов - устанавливаем на месте из каталога оружий
			if(weaponsHelper != null )
			{			
				// ищем оружие и звуки оружия в каталоге для юнитов, также включатель дефолтного оружия существ
				if(getWeaponBySceneType)
				{
					WeaponsHelper.WeaponsHelperSettings weaponHelper =
						Array.Find(weaponsHelper.weapons, weapon => cutsceneName.Contains("_" + weapon.weaponType + "_"));

					if( weaponHelper != null )
					{
						resultWeapon[0] = weaponHelper.weapons;
						resultWeapon[1] = weaponHelper.soundId;
					}
				}
				else
				{
					resultWeapon[0] = weaponsHelper.defaultWeapons;
				}
			}
			else
			{
				GOHeroTemplate template = heroesLibrary.instance.heroById(heroName);
				if(template != null)
					resultWeapon[0] = template.weapon_prefab;
			}

			return resultWeapon;
		}

		/// <summary>
		/// Finds or adds the hero, then caches it under the position name, replacing any earlier
		/// hero there. The result reports whether the controller accepted the position, and
		/// prepareHeroes uses it to retry with a numbered name.
		/// </summary>
		private bool prepareHero(int id, string heroName, string heroPositionName, string cutsceneName, string weaponsName)
		{
			HeroController hero = null;
			if(getHeroType == GetHeroType.ByIndex)
			{
				hero = heroesManager.getHero(id);
			}
			else
			{
				hero = heroesManager.getHero(heroName);
			}

			if(hero == null)
			{
				hero = heroesManager.addHero(heroName, heroEnhanceLevel);
			}

			if(heroesPositionsCache.ContainsKey(heroPositionName))
			{
				heroesPositionsCache[heroPositionName] = hero;
			}
			else
			{
				heroesPositionsCache.Add(heroPositionName, hero);
			}

			// Reused heroes at runtime already received their weapons in createHeroes.
			if(!Application.isPlaying || !reUseHeroes)
			{
				heroesManager.setWeapons(hero, weaponsName);
			}

			return sequenceController.prepareHero(hero, heroPositionName);
		}

		/// <summary>
		/// Returns an empty string when no hero occupies that position in the current shot.
		/// </summary>
		private string getHeroSoundGroup(string heroPosition)
		{
			string heroAudioGroup = string.Empty;

			if(heroesPositionsCache.ContainsKey(heroPosition))
			{
				heroAudioGroup = heroesPositionsCache[heroPosition].audioGroup;
			}

			return heroAudioGroup;
		}

		private void changeWeapon(string heroPosition, string weaponName)
		{
			if(heroesPositionsCache.ContainsKey(heroPosition))
			{
				heroesManager.setWeapons(heroesPositionsCache[heroPosition], weaponName);
			}
		}

		private void changeWeaponVisible(string heroPosition, bool showRight, bool showLeft)
		{
			if(heroesPositionsCache.ContainsKey(heroPosition))
			{
				heroesManager.changeWeaponsVisible(heroesPositionsCache[heroPosition], showRight, showLeft);
			}
		}

		/// <summary>
		/// Particles attach to the activator itself, or to a bone of its hero. For weapon
		/// particles, the bone must hold a child, and if a weapon name is given its first child
		/// must have that name; otherwise nothing is spawned.
		/// </summary>
		private void playParticle(ActivateParticle particleActivator)
		{
			if(!activateParticle )
			{
				return;
			}

			Transform parentTransform = particleActivator.transform;
			if(particleActivator.hero != null)
			{
				parentTransform = particleActivator.hero.findChildRecursive(particleActivator.boneName);

				if(particleActivator.isWeapon)
				{
					if(parentTransform.childCount == 0)
					{
						parentTransform = null;
					}
					else if(!string.IsNullOrEmpty(particleActivator.weaponName) &&
					        parentTransform.GetChild(0).name != particleActivator.weaponName)
					{
						parentTransform = null;
					}
				}
			}

			if(parentTransform != null && particleActivator != null && particleActivator.particlePrefab != null)
			{
				ParticleSystem particleSystem =
					Instantiate(particleActivator.particlePrefab) as ParticleSystem;
				particlePlayer.instance.playParticle(particleSystem, parentTransform,
					particleActivator.offsetPosition,
					particleActivator.offsetRotation,
					particleActivator.isRotate);
				// Hands the spawned object back to the activator.
				particleActivator.setParticle(particleSystem.gameObject);
			}
		}

		/// <summary>
		/// Ignores which activator asked and removes every particle the player manages.
		/// </summary>
		private void destroyParticles(ActivateParticle particleActivator)
		{
			particlePlayer.instance.destroyAllParticles();
		}

		/// <summary>
		/// Start calls this only at runtime. It gathers every named hero from the queued sequences,
		/// including linked shots, and removes duplicates while keeping first-seen order. Outside
		/// play mode it creates the four Inspector role lists as they are.
		/// </summary>
		private void createAllHeroes()
		{
			heroesManager.deleteHeroesWithGameObjects(); // (UNITY FORCE EDITOR WORK)
			if(Application.isPlaying)
			{
				List<string> heroesName = new List<string>();
				Array.ForEach(sequenceToPlay,
					sequenceName =>
					{
						CutsceneSequence sequence =
							_sequences.Find(sq => sq.name == sequenceName);
						if(sequence != null)
						{
							foreach(SequenceShotBase shot in sequence.shots)
							{
								heroesName.AddRange(getHeroesFromShot(shot));
							}
						}
					});

				List<string> deleteDublicat = new List<string>();
				for(int i = 0; i < heroesName.Count; i++)
				{
					if(!deleteDublicat.Contains(heroesName[i]))
					{
						deleteDublicat.Add(heroesName[i]);
					}
				}
				createHeroes(deleteDublicat.ToArray());
			}
			else
			{
				createHeroes(attackers);
				createHeroes(defenders);
				createHeroes(neutrals);
				createHeroes(deads);
			}
		}

		/// <summary>
		/// Recurses through links, so heroes of merged shots at any depth are included; entries
		/// without a name are skipped.
		/// </summary>
		private List<string> getHeroesFromShot(SequenceShotBase shot)
		{
			List<string> heroesName = new List<string>();

			if(shot == null)
			{
				return heroesName;
			}

			foreach(SequenceShotHero hero in shot.heroes)
			{
				if(!string.IsNullOrEmpty(hero.heroName))
				{
					heroesName.Add(hero.heroName);
				}
			}

			foreach(List<SequenceShotBase> mergedShots in shot.links.Values)
			{
				foreach(SequenceShotBase mergedShot in mergedShots)
				{
					heroesName.AddRange(getHeroesFromShot(mergedShot));
				}
			}

			return heroesName;
		}

		private void createHeroes(string[] heroes)
		{
			for(int i = 0; i < heroes.Length; i++)
			{
				// Heroes are added at level 0 and then given heroEnhanceLevel through setEnhance;
				// a hero without a template gets an empty weapon name.
				HeroController heroController = heroesManager.addHero(heroes[i], 0);

				string weaponsName = string.Empty;
				GOHeroTemplate heroTemplate = heroesLibrary.instance.heroById(heroes[i]);
				if(heroTemplate != null)
					weaponsName = heroTemplate.weapon_prefab;

				heroController.setEnhance(heroEnhanceLevel);
				heroesManager.setWeapons(heroController, weaponsName);
			}
		}

		private Dictionary<HeroRole, List<string>> getAllHeroes()
		{
			Dictionary<HeroRole, List<string>> allHeroes =
				new Dictionary<HeroRole, List<string>>
				{
					{
						HeroRole.Attacker,
						new List<string>(attackers)
					},
					{
						HeroRole.Defender,
						new List<string>(defenders)
					},
					{
						HeroRole.Neutral,
						new List<string>(neutrals)
					},
					{
						HeroRole.Dead,
						new List<string>(deads)
					}
				};

			return allHeroes;
		}

		/// <summary>
		/// Assigns each hero name to the first role, in enum declaration order, whose name appears
		/// in it ignoring case. For example, "Defender2" goes to Defender. Names containing no role
		/// are dropped, and roles with no heroes get no key.
		/// </summary>
		private Dictionary<HeroRole, List<string>> getAllHeroes(BattleCutscene cutscene)
		{
			Dictionary<HeroRole, List<string>> allHeroes = new Dictionary<HeroRole, List<string>>();

			string[] heroesRole = Enum.GetNames(typeof(HeroRole));
			string[] cutsceneHeroes = cutscene.getHeroesList();
			for(int i = 0; i < cutsceneHeroes.Length; i++)
			{
				for(int j = 0; j < heroesRole.Length; j++)
				{
					HeroRole role = (HeroRole) Enum.Parse(typeof(HeroRole), heroesRole[j]);
					if(cutsceneHeroes[i].ToLower().Contains(heroesRole[j].ToLower()))
					{
						//если для этой роли уже есть ключ - добавляем в него героя
						if(allHeroes.ContainsKey(role))
						{
							allHeroes[role].Add(cutsceneHeroes[i]);
						}
						else
						{
							allHeroes.Add(role, new List<string> {cutsceneHeroes[i]});
						}

						break;
					}
				}
			}

			return allHeroes;
		}

		private void loadAllSounds()
		{
			if(soundsToLoad == null || soundsToLoad.Length == 0)
			{
				return;
			}

			for(int i = 0; i < soundsToLoad.Length; i++)
			{
				AudioHelper.loadAudioGroup(soundsToLoad[i], string.Empty);
			}
		}

		private void unloadAllSounds()
		{
			if(soundsToLoad == null || soundsToLoad.Length == 0)
			{
				return;
			}

			for(int i = 0; i < soundsToLoad.Length; i++)
			{
				AudioHelper.unloadAudioGroup(soundsToLoad[i]);
			}
		}


		/// <summary>
		/// Returns prefab file names without extension from every subfolder. For example,
		/// ".../Heroes/a/a.prefab" gives "a". Any path containing ".meta" is skipped.
		/// </summary>
		public List<string> GetAllHeroesName(string path)
		{
			List<string> result = new List<string>();

			foreach(string fullPath in Directory.GetFiles(
				FileUtility.appendToPath(Application.dataPath, FileUtility.appendToPath("BundleResources", path)), "*.prefab",
				SearchOption.AllDirectories))
			{
				if(!fullPath.Contains(".meta"))
				{
					result.Add(FileUtility.withoutExtension(FileUtility.onlyFileName(fullPath)));
				}
			}

			return result;
		}

		class LoadedShotDuration
		{
			public string shotPath;
			public float duration;
		}

		/// <summary>
		/// Задает список загруженных шотов из sequenceLoader
		/// используется для подсчета статы просмотра секвенции
		/// </summary>
		private List<LoadedShotDuration> getLoadedShotsWithDuration()
		{
			List<LoadedShotDuration> result = new List<LoadedShotDuration>();
			Dictionary<string, SequenceLoader.LoadedShotInfo> loadedShotsInfo =
				sequenceLoader.getLoadedShotsInfo();
			foreach(KeyValuePair<string, SequenceLoader.LoadedShotInfo> loadedShotInfo in loadedShotsInfo)
			{
				result.Add(new LoadedShotDuration
					{
						shotPath = loadedShotInfo.Key,
						duration = loadedShotInfo.Value.cutscene.Duration
					});
			}

			return result;
		}

		private void showQTEError(string reasone)
		{
			string heroesRoles = string.Empty;
			CutsceneSequence currentSequence = sequenceController.getCurrentSequence();
			// Each hero becomes "(type, role); " in the logged list.
			for(int i = 0; i < currentSequence.heroes.Count; i++)
			{
				heroesRoles += string.Format("({0}, {1}); ",
					currentSequence.heroes[i].heroType,
					currentSequence.heroes[i].heroRole);
			}

			log.instance.LogErrorFormat(GetType().ToString(),
				"Sequence QTE error ({0}): name - {1}, type - {2}, category - {3}, heroes - {4}",
				reasone,
				currentSequence.name,
				currentSequence.sequenceType,
				currentSequence.category,
				heroesRoles);
		}

		/// <summary>
		/// Keeps sequenceToPlay order, skips unknown names, and queues a name once per time it is
		/// listed.
		/// </summary>
		private void findSequencesToPlay()
		{
			_sequencesQueue = new List<CutsceneSequence>();
			for(int i = 0; i < sequenceToPlay.Length; i++)
			{
				string sequenceName = sequenceToPlay[i];
				CutsceneSequence foundSequence = _sequences.Find(
					sequence => sequence.name == sequenceName);
				if(foundSequence != null)
				{
					_sequencesQueue.Add(foundSequence);
				}
			}
		}

		/// <summary>
		/// Editor menu action that queues every FreeAttack and Hit sequence and plays them from the
		/// start.
		/// </summary>
		[ContextMenu("Check attack sequences")]
		private void checkAttackSequences()
		{
			_sequencesQueue = new List<CutsceneSequence>();
			for(int i = 0; i < _sequences.Count; i++)
			{
				if(_sequences[i].sequenceType == SequenceType.FreeAttack ||
				   _sequences[i].sequenceType == SequenceType.Hit)
				{
					_sequencesQueue.Add(_sequences[i]);
				}
			}

			_currentSequenceId = 0;
			playNextSequence();
		}

		/// <summary>
		/// Reports how much of the sequence was watched. Without a skip this is 100. With a skip,
		/// loaded shots are summed in order up to the current cutscene, which adds only its last
		/// running time. Example: durations 4 and 6, skipped 3 s into the second, give (4 + 3) /
		/// 10, which is 70 percent; the int cast truncates. Any exception is swallowed so stats
		/// never interrupt playback.
		/// </summary>
		private void sendStat(bool isSkipped)
		{
			try
			{
				if(_currentSequence == null ||
				   _loadedShotsWithDuration == null ||
				   _loadedShotsWithDuration.Count == 0)
				{
					return;
				}

				float totalDuration = 0;
				for(int i = 0; i < _loadedShotsWithDuration.Count; i++)
				{
					totalDuration += _loadedShotsWithDuration[i].duration;
				}

				// A zero total would divide by zero in the percentage.
				if(totalDuration == 0)
				{
					return;
				}

				float totalSessionDuration = 0;
				if(isSkipped && _currentSequence != null && _currentSequence.shots.Count > 0)
				{
					for(int i = 0; i < _loadedShotsWithDuration.Count; i++)
					{
						if(_loadedShotsWithDuration[i].shotPath != _sequenceController.getCurrentCutscenePath())
						{
							totalSessionDuration += _loadedShotsWithDuration[i].duration;
						}
						else
						{
							totalSessionDuration += _lastRunningTime;
							break;
						}
					}
				}

				float playDuration = isSkipped
					? (int) (totalSessionDuration / totalDuration * 100)
					: 100;

				StatEvent statEvent = new StatEvent(StatEventType.cutscenes, new List<EventField>());
				statEvent.customFields.Add(new EventField("id", EventFieldType.pd, _currentSequence.name));
				statEvent.customFields.Add(new EventField("reason", EventFieldType.pd, "sequence"));
				statEvent.customFields.Add(new EventField("play_percent", EventFieldType.ui8, (int) playDuration));
				statEvent.customFields.Add(new EventField("is_skipped", EventFieldType.ui8, isSkipped ? 1 : 0));
				TheGame.ioc.getClass<IStat>(false).sendEvent(statEvent, StatFieldsName.FieldGroups.cutscenes);
			}
			catch
			{
			}
		}
	}
}
