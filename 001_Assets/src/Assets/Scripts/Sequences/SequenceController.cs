/*
 * Plays a branching chain of cutscene shots. playSequence collects the sequence's top-level shots
 * and calls playNextShot, which picks one and hands it to playShot; the shot is fetched from the
 * sequence loader and given to the CutscenePlayer. When the player raises onCutsceneStop, shotEnd
 * releases the shot and picks a successor from the current shot's links under the socket chosen by
 * onGetNextSocketId. A subscriber to onGetNextShot can force the choice; otherwise shots are
 * sorted by chance and the first QTE or chance-success shot wins. init must run before playback so
 * the stop handler and the pause/resume listeners are wired, and shutdown unhooks them; the paused
 * flag and Time.timeScale are shared by the dispatcher handlers and the public pause and resume
 * methods.
 */
using System;
using System.Collections.Generic;

using Common;
using Facebook.Unity;
using Game.Battle;
using UnityEngine;

namespace Game.Sequences {
	public class SequenceController {

		private const string LogTag = "CutsceneController";
		public const float DefaultBattleTimeScale = 1.1f;

		public event Action<SequenceShotBase> onPrepareShot;
		public event Action<SequenceShotBase> onShotEnd;
		/// <summary>
		/// The returned value is a key into _sockets (0 success, 1 fail, 2 death); a value of 3 or
		/// more yields no candidates, so the sequence ends.
		/// </summary>
		public event Func<SequenceShot, int> onGetNextSocketId;
		/// <summary>
		/// The returned value indexes the candidate list; -1 or lower falls back to the default
		/// chance-based pick.
		/// </summary>
		public event Func<List<SequenceShot>, int> onGetNextShot;
		public event Action onSequenceEnd;
		public event Action onLastShot;

		/// <summary>
		/// Set by playSequence and cleared as soon as playNextShot runs with a previous shot
		/// present.
		/// </summary>
		public bool isFirstShot;

		private readonly string[] successSocketName = new string[] { "success", "finish" };
		private readonly string[] failSocketName = new string[] { "fail" };
		private readonly string[] deathSocketName = new string[] { "death" };

		/// <summary>
		/// Socket 0 gathers both "success" and "finish" links.
		/// </summary>
		private Dictionary<int, string[]> _sockets = new Dictionary<int, string[]> ();

		private ILog _log;
		private ISequenceLoader _sequenceLoader;
		private LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher> ();

		private IScheduler _scheduler;

		private bool _isDebugPlay;

		private CutscenePlayer _cutscenePlayer;
		private CutsceneAllocater _cutsceneAllocater;

		private CutsceneSequence _currentSequence;
		private SequenceShotBase _currentShot;
		private SequenceShotBase _nextShot;

		private BattleCutscene _currentCutscene;
		private string _currentCutscenePath;

		private bool _isSequenceStopped;
		private bool _isCutscenePaused;
		private bool _isLastShot;

		/// <summary>
		/// Applied only to non-skipable sequences; skipable ones always run at scale 1.
		/// </summary>
		private float _battleTimeScale = SequenceController.DefaultBattleTimeScale;


		/// <summary>
		/// The CutscenePlayer is looked up in the scene; init and shutdown tolerate its absence,
		/// but playSequence and playShot dereference it, so one must exist before playing.
		/// </summary>
		public SequenceController (ILog log, ISequenceLoader sequenceLoader, RandomWithChance rnd) {
			_log = log;
			_sequenceLoader = sequenceLoader;

			_cutscenePlayer = Platform.SceneUtils.objectOfType<CutscenePlayer> ();
			_cutsceneAllocater = new CutsceneAllocater ();

			_scheduler = TheGame.ioc.getClass<IScheduler>(false);

			_sockets = new Dictionary<int, string[]> () {
				{0, successSocketName},
				{1, failSocketName},
				{2, deathSocketName}
			};
		}

		public void init (bool isDebugPlay, float? battleTimescale = null) {
			_isDebugPlay = isDebugPlay;

			if (_cutscenePlayer != null) {
				_cutscenePlayer.init (_log);
				// This subscription is what advances the chain: each stopped cutscene leads to
				// shotEnd and the next shot.
				_cutscenePlayer.onCutsceneStop += shotEnd;
			}

			if (battleTimescale != null) {
				_battleTimeScale = (float) battleTimescale;
			}

			_eventDispatcher.instance.addEventListener("shot_paused", pauseShot);
			_eventDispatcher.instance.addEventListener("shot_played", resumeShot);
		}

		public void shutdown () {
			if (_cutscenePlayer != null) {
				_cutscenePlayer.shutdown();
				_cutscenePlayer.onCutsceneStop -= shotEnd;
			}

			_eventDispatcher.instance.removeEventListener("shot_paused", pauseShot);
			_eventDispatcher.instance.removeEventListener("shot_played", resumeShot);
			_eventDispatcher = null;
		}

		/// <summary>
		/// Needs a current sequence, since _currentSequence is dereferenced; with the default 1.1,
		/// a non-skipable sequence runs at 1.1 times normal speed.
		/// </summary>
		public void setSpeed(float battleTimescale) {
			_battleTimeScale = battleTimescale;

			CutscenePlayer.timeScaleMod = _currentSequence.isSkipable ? 1f : _battleTimeScale;
			Time.timeScale = _currentSequence.isSkipable ? 1f : _battleTimeScale;
		}

		public void playSequence (CutsceneSequence sequence) {
			this._currentSequence = sequence;
			this._isSequenceStopped = false;
			isFirstShot = true;

			// Only timeScaleMod is set here; resumeShot and stopShotwithDelay copy it into
			// Time.timeScale.
			CutscenePlayer.timeScaleMod = sequence.isSkipable ? 1f : _battleTimeScale;

			_cutscenePlayer.transform.localPosition = sequence.position.toVector();
			List<SequenceShot> shots = new List<SequenceShot> ();
			// The `as` cast yields null for entries that are not SequenceShot.
			for (int i = 0; i < this._currentSequence.shots.Count; i++) {
				shots.Add (_currentSequence.shots[i] as SequenceShot);
			}

			playNextShot (shots);
		}

		/// <summary>
		/// Places the player at the sequence origin plus the shot offset, and reverse turns it 180
		/// degrees around Y; data that is not a SequenceShot ends at once through shotEnd, moving
		/// the chain on.
		/// </summary>
		public void playShot (SequenceShotBase shotData) {
			SequenceShot shot = shotData as SequenceShot;

			_cutscenePlayer.transform.localPosition = _currentSequence.position.toVector () + shotData.position.toVector ();
			_cutscenePlayer.transform.localEulerAngles = new Vector3 (0, shotData.reverse ? 180 : 0);

			if (shot != null) {
				playShot (shotData.shotPath);
			} else {
				shotEnd ();
			}
		}

		/// <summary>
		/// If the loader has no cutscene for the path yet, the method waits for onLoadComplete;
		/// sequenceLoaded then replays _currentShot rather than this path.
		/// </summary>
		public void playShot (string shotPath) { 
			_currentCutscene = _sequenceLoader.getShot(shotPath) as BattleCutscene;
			_currentCutscenePath = shotPath;
			if (_currentCutscene != null) {
				_currentCutscene.gameObject.SetActive(true);

				prepareShot ();
				_cutscenePlayer.playCutscene (_currentCutscene as BattleCutscene);
				// Pause persists across shots: a shot started while paused is paused immediately.
				if (_isCutscenePaused) {
					pauseShot();
				}
				_eventDispatcher.instance.executeEvent("new_shot_played", _currentCutscene.name);
				_currentCutscene.onCheckLast += checkLast;
			} else {
				_sequenceLoader.onLoadComplete += sequenceLoaded;
			}
		}

		/// <summary>
		/// Recomputes the successors of the current shot with the same socket logic but without
		/// onGetNextShot, and raises onLastShot when none would be chosen.
		/// </summary>
		private void checkLast() {
			List<SequenceShot> shots = getShotsList(_currentShot);
			if (getNextShot(shots) == null &&  onLastShot != null) {
				onLastShot();
			}

		}

		/// <summary>
		/// The flag makes the next playNextShot run with an empty candidate list, so the chain ends
		/// instead of advancing.
		/// </summary>
		public void stopSequence () {
			_isSequenceStopped = true;
			_cutscenePlayer.stopShot ();
		}

		/// <summary>
		/// Reports the pause state from before this pause through "prev_shot_paused".
		/// </summary>
		private void pauseShot(object data) {
			_eventDispatcher.instance.executeEvent("prev_shot_paused", _isCutscenePaused);
			pauseShot();
		}

		/// <summary>
		/// Does nothing without a current cutscene; setting Time.timeScale to 0 freezes the whole
		/// game, not just the cutscene.
		/// </summary>
		public void pauseShot () {
			if (_currentCutscene != null) {
				_isCutscenePaused = true;
				_currentCutscene.Pause();
				Time.timeScale = 0;
			}
		}


		private void resumeShot(object data) {
			resumeShot();
		}

		/// <summary>
		/// Only acts when paused, and restores the time scale stored in timeScaleMod.
		/// </summary>
		public void resumeShot () {
			if (_currentCutscene != null && _isCutscenePaused) {
				_isCutscenePaused = false;
				_currentCutscene.Play();
				Time.timeScale = CutscenePlayer.timeScaleMod;
			}
		}

		/// <summary>
		/// The delay in seconds becomes milliseconds, e.g. 0.25 gives 250; the cutscene name
		/// captured now is compared when the callback fires, so a shot that has since replaced it
		/// is not stopped.
		/// </summary>
		public void stopShotwithDelay(float delay = 0f) {
			_scheduler.schedule((int) (delay * 1000), (object cutscene) => {
				string cutsceneName = cutscene as string;
				if (_currentCutscene.name == cutsceneName) {
					_currentCutscene.Stop();
					Time.timeScale = CutscenePlayer.timeScaleMod;

				}
				
			}, _currentCutscene.name);
		}

		private void sequenceLoaded () {
			// Unsubscribing first keeps the handler to one run per wait.
			_sequenceLoader.onLoadComplete -= sequenceLoaded;
			playShot (_currentShot);
		}

		/// <summary>
		/// Hero transforms named by the current shot are cleared before onPrepareShot subscribers
		/// place heroes.
		/// </summary>
		private void prepareShot () {
			if (_currentShot != null) {
				for (int i = 0; i < _currentShot.heroes.Count; ++i) {
					_cutsceneAllocater.cleanTransform (_currentCutscene, _currentShot.heroes[i].internalHeroName);
				}
			}

			if (onPrepareShot != null) {
				onPrepareShot(_currentShot);
			}
		}

		/// <summary>
		/// An object stays active if any of its types is None or equals the requested type, or if
		/// None is requested; an object with an empty objectTypes array is always deactivated.
		/// </summary>
		public void prepareShotWithType(CutsceneObjectType cutsceneObjType) {
			_log.LogFormat(LogTag, "Set shot type: {0}", cutsceneObjType.ToString());
			if (_currentCutscene != null) {
				CutsceneObject[] objs = _currentCutscene.transform.GetComponentsInChildren<CutsceneObject>(true);
				for (int i = objs.Length - 1; i >= 0; --i) {
					CutsceneObjectType[] objTypes = objs[i].objectTypes;
					objs[i].gameObject.SetActive(Array.Exists<CutsceneObjectType>(objTypes, delegate(CutsceneObjectType objType) {
						return objType == CutsceneObjectType.None || cutsceneObjType == CutsceneObjectType.None || objType == cutsceneObjType;
					}));
				}
			}
		}

		/// <summary>
		/// Maps a position name to the hero last prepared there; entries are only overwritten, so
		/// they persist across shots and sequences.
		/// </summary>
		Dictionary<string, HeroController> heroPositionCache = new Dictionary<string, HeroController>();
		public bool prepareHero (HeroController hero, string positionName) {
			if (heroPositionCache.ContainsKey(positionName)) {
				heroPositionCache[positionName] = hero;
			} else {
				heroPositionCache.Add(positionName, hero);
			}

			hero.changeWeaponVisible(_currentCutscene.isShowWeapon(positionName));

			return _cutsceneAllocater.allocateHero (_currentCutscene as CinemaDirector.Cutscene, hero, positionName);
		}

		/// <summary>
		/// Returns null when no hero has been prepared for that position.
		/// </summary>
		public HeroController getHeroByPosition(string positionName) {
			HeroController herocontroller = null;
			if (heroPositionCache.ContainsKey(positionName)) {
				herocontroller = heroPositionCache[positionName];
			}
			return herocontroller;
		}

		public void prepareGesture (bool isQTE) {
			Utils.executeForAll<ShowGestureGlobal> (_currentCutscene.GetComponentsInChildren<ShowGestureGlobal> (true), delegate (ShowGestureGlobal gesture) {
				gesture.gameObject.SetActive (isQTE);
			});
		}

		/// <summary>
		/// mandatorySlowmo overrides everything; a free attack disables QTE slowmo. With isSlowmo
		/// true, isFreeAttack true and a QTE slowmo that is not mandatory, the action is
		/// deactivated.
		/// </summary>
		public void prepareSlowmo (bool isSlowmo = true, bool isFreeAttack = false) {
			Utils.executeForAll (_currentCutscene.GetComponentsInChildren<CinemaDirector.TimeScaleCurveAction> (true), delegate(CinemaDirector.TimeScaleCurveAction slowmo) {
				bool isActive = isSlowmo;
				if (isFreeAttack && slowmo.isQTESlowmo) {
					isActive = false;
				}
				if (slowmo.mandatorySlowmo) {
					isActive = true;
				}
				slowmo.gameObject.SetActive (isActive);
				if (isActive) {
					slowmo.turnOnSlowMo ();
				}
			});
		}

		public void turnOffCurrentQTESlowmo () {
			if (_currentCutscene != null) {
				Utils.executeForAll(_currentCutscene.GetComponentsInChildren<CinemaDirector.TimeScaleCurveAction>(true), delegate (CinemaDirector.TimeScaleCurveAction slowmo) { 
					if (slowmo.isQTESlowmo) {
						slowmo.StopAndGoToEnd();
					}
				});
			}
		}

		/// <summary>
		/// Subscribers see the finished shot before it is removed from the loader and before the
		/// next shot replaces _currentShot.
		/// </summary>
		private void shotEnd () {
			if (onShotEnd != null) {
				onShotEnd(_currentShot);
			}

			if (_currentShot != null) {
				_sequenceLoader.removeShot(_currentShot.shotPath);
			}
			playNextShot ();

		}

		private void playNextShot (List<SequenceShot> shots = null) {
			if (shots == null) {
				shots = getShotsList (_currentShot);
			}

			// A stopped sequence gets no candidates, so it reaches sequenceEnd.
			if (_isSequenceStopped) {
				shots = new List<SequenceShot>();
			}

			SequenceShotBase shotData = null;

			int shotId = -1;
			if (onGetNextShot != null) {
				shotId = onGetNextShot (shots);
			}

			if (shotId > -1) {
				shotData = shots [shotId];
			} else {
				// Win shots are dropped from the default path, so only onGetNextShot can select
				// them.
				shots.RemoveAll((SequenceShot currentShot) => {
					return currentShot.isWinShot;
				});
				shotData = getNextShot (shots);
			}

			if (_currentShot != null) {
				isFirstShot = false;
			}

			if (shotData != null) {
				_currentShot = shotData;
				
				playShot (_currentShot);
			} else {
				// Clearing the shot lets the next playSequence start without links from this one.
				_currentShot = null;
				sequenceEnd ();
			}
		}

		private List<SequenceShot> getShotsList (SequenceShotBase shot) {
			List<SequenceShot> shots = new List<SequenceShot> ();

			int socketId = 0;

			if (onGetNextSocketId != null) {
				socketId = onGetNextSocketId(_currentShot as SequenceShot);
			}

			// Debug play gathers candidates from every socket instead of the one chosen by
			// onGetNextSocketId.
			if (_isDebugPlay) { 
				for (int i = 0; i < _sockets.Count; ++i) {
					shots.AddRange(getShotsList(_currentShot, i));
				}
			} else {
				shots.AddRange(getShotsList(_currentShot, socketId));
			}

			return shots;
		}

		/// <summary>
		/// Returns an empty list when there is no shot or the socket id is out of range; otherwise
		/// links are gathered in socket-name order, then list order.
		/// </summary>
		private List<SequenceShot> getShotsList (SequenceShotBase shot, int socketId) {
			List<SequenceShot> socketList = new List<SequenceShot>();
			if (shot == null || socketId >= _sockets.Count) {
				return socketList;
			}

			string[] socketNames = _sockets[socketId];

			for (int i = 0; i < socketNames.Length; ++i) {
				if (shot.links.ContainsKey(socketNames[i])) {
					List<SequenceShotBase> shotsData = shot.links[socketNames[i]];
					for (int j = 0; j < shotsData.Count; ++j) {
						socketList.Add(shotsData[j] as SequenceShot);
					}
				}
			}

			return socketList;
		}

		private SequenceShotBase getNextShot (List<SequenceShot> shots) {
			if (shots == null) {
				return null;
			}

			// Sorts the caller's list in place, ascending by chance, so lower-chance shots are
			// tested first.
			shots.Sort(delegate (SequenceShot shot1, SequenceShot shot2) {
				return shot1.chance.CompareTo(shot2.chance);
			});

			SequenceShotBase shotData = null;
		
			// In debug play a shot flagged playShot takes priority; the chance-based pick is the
			// fallback.
			if (_isDebugPlay) { 
				shotData = findDebugPlayShot(shots);
			}

			if (shotData == null) {
				shotData = findShotByChance(shots);
			}
	


			return shotData;
		}

		private SequenceShotBase findDebugPlayShot(List<SequenceShot> shots) {
			for (int i = 0; i < shots.Count; ++i) {
				if (shots[i].playShot) {
					return shots[i];

				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first QTE or chance-success shot in sorted order; null ends the sequence.
		/// </summary>
		private SequenceShotBase findShotByChance(List<SequenceShot> shots) {
			for (int i = 0; i < shots.Count; ++i) {
				if (shots[i].isQTEScene || shots[i].isChanceSuccess) {
					return shots[i]; 
				}
			}
			return null;
		}

		/// <summary>
		/// The global "sequence_end" event fires before the C# onSequenceEnd event.
		/// </summary>
		private void sequenceEnd () {
			if (_eventDispatcher.instance != null) {
				_eventDispatcher.instance.executeEvent("sequence_end", null);
			}

			if (onSequenceEnd != null) {
				onSequenceEnd();
			}
		}

		public CinemaDirector.Cutscene getCurrentCutscene () {
			return _currentCutscene;
		}

		public CutsceneSequence getCurrentSequence () {
			return _currentSequence;
		}

		public string getCurrentCutscenePath () {
			return _currentCutscenePath;
		}
	}
}
