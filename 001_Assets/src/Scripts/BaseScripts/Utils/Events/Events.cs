/*
 * Declares the game's top-level contracts in the Game namespace: controller, mode watcher, game
 * model, hero factory and library, player state, particle player, reboot hint, resource factory,
 * scene objects, keyed libraries and user identification. Only signatures, default argument values
 * and generic constraints are fixed here. The types link up: IGameModel exposes its PvP ship
 * library as ISimpleLibrary<T> and its inventory events as Common.DisposableEvent. IGameModel and
 * IRebootHintModel both extend IServerModel and IDisposable, so implementers must also supply
 * disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game.Cameras;
using UnityEngine;

namespace Game
{
	#region User

	public interface ICooldownsUpdateModel
	{
		void restart();
	}
	#endregion

	#region Controller

	public interface IGameController
	{
		string serverConfigurationName { get; }

		/// <summary>
		/// Возможность пуш уведомлений
		/// </summary>
		bool? pushNotificationAvailability { get; set; }

        string userId { get; }

		string version { get; }
		int sessionNumber { get; }
		long regDate { get; }

		long nowDate { get; }

        string currentBundlesPart { get; }

		string userCountry { get; }

		int paidType { get; }

		bool subscriptionAvailable { get; }

        bool usePandaHelp { get; }

        void startRegion(string regionMissionId);

        /// <summary>
        /// Success and failure arrive through separate callbacks; showFader defaults to true and
        /// removeSplashScreenAfterDownload to false.
        /// </summary>
        void downloadBundles(string bundlesPart, System.Action onDone, System.Action onError, bool showFader = true, bool removeSplashScreenAfterDownload = false);

        void showSplashScreenWithError();

		void connect();
		void reset();

        /// <summary>
        /// suspendTime defaults to 0 when omitted.
        /// </summary>
        void restartTheGame(bool isHardReconnect, string reasone, int suspendTime = 0);
        void restoreConnectionAfterResume();

		/// <summary>
		/// Завершает работу игры
		/// </summary>
		void shutdown();

		bool isProdServer();

		bool isDevServer();

		bool isAutoServer();

		bool isGameOnPause();

		void quit();
	}
	#endregion
	#region GameMode


	public interface IGameModeWatcher
	{
		/// <summary>
		/// register and add take the same subscriber type, and remove takes that type back.
		/// </summary>
		void register(GameModeWatcherInstance subscriber);

		void add(GameModeWatcherInstance subscriber);

		void remove(GameModeWatcherInstance subscriber);

		string environmentRegion { get; }

		void updateWatchers();

		void reset();

		bool idleMoment();

		bool noInteraction();

		bool cameraAnimated();

		bool regionScreenReady();
	}

	#endregion
	#region GameModel

	public interface IGameModel : Game.IServerModel, IDisposable
	{
		/// <summary>
		/// Both events carry a Dictionary&lt;string, object&gt; payload as their only argument.
		/// </summary>
		event Action<Dictionary<string, object>> onBeforeStateChanged;
		event Action<Dictionary<string, object>> onAfterStateChanged;

		GOPlayer player { get; }
		Dictionary<string, object> playerRaw { get; }

		LevelsSettings levelsSettings { get; }

		Core.IEventDispatcher onDataChanged { get; }

		Data.Settings.GameSettingsServer gameSettings { get; }

		void startTheGame(string stateName = null);

        void setBundlePart(string bundlePart, Action onDone, Action<string> onError);

		void restart();

		void loadGameData();

		void localSave(object toSave, string filePath);

		/// <summary>
		/// The class, new() constraint limits T to reference types with a public parameterless
		/// constructor.
		/// </summary>
		T localLoad<T>(string filePath)
			where T : class, new();

		void remoteSave(string key, object data);
		/// <summary>
		/// A string argument binds to this overload rather than the object one, because string is
		/// the more specific parameter type.
		/// </summary>
		void remoteSave(string key, string data);

		string remoteLoad(string key);

		/// <summary>
		/// Same constraint as localLoad: T must be a reference type with a public parameterless
		/// constructor.
		/// </summary>
		T remoteLoad<T>(string key)
			where T : class, new();

		/// <summary>
		/// Returns a callback that takes a ServerAnswer; it is built from a target receiving a
		/// string and a dictionary, plus a separate error callback.
		/// </summary>
		Action<Server.ServerAnswer> preprocessUserAnswer(Action<string, Dictionary<string, object>> target, Action<string> onServerError);

		#region Mission
		event Action<GOMission> onMissionStarted;
		event Action<GOMission> onMissionEnded;

		event Action<Auxiliary.RecompenseHelper> onMissionActionRecompense;
		event Action<Auxiliary.RecompenseHelper> onEncounterCompleted;

		Dictionary<string, GOMission> activeMissions { get; }

		/// <summary>
		/// onDone and onError default to null, so both callbacks are optional.
		/// </summary>
		void startMission(string missionId, string episodeId, Action onDone = null, Action<string> onError = null);

		Mission.IMissionModel getMissionModel(string missionId);
		List<Mission.IMissionModel> getSubmissionModels(string missionId);
		#endregion

		#region Team

		event Action onTeamUpdate;

		void updatePlayerTeam(List<string> team);


		void heroesMerge(string receiver, List<string> heroes);

		void heroConsume(string receiver, string itemName, int itemNumber);
		#endregion

		#region Quests
		event Action<string, string, string> onExecuteQuest;

		void questNodeComplete(string questId, string nodeId, bool blockInput);

		#endregion

		#region global flags

		bool getGlobalFlag(Quest.GlobalFlags flag);
		#endregion


		#region PvP

		event Action<string> onPvPShipRemove;

		ISimpleLibrary<Ship.PvPShipsTemplate> pvpShipsLibrary { get; }

		#endregion

		Common.DisposableEvent<string, int> onInventoryChanged { get; }
		Common.DisposableEvent<string, int> onInventoryAdded { get; }
    }
	#endregion


	#region HeroesLibrary

	public interface IHero
	{
		int level { get; }
		int enhanceLevel { get; }
		int gearLevel { get; }
	}


	public interface IGOHeroFactory
	{
		GOHero getHero(string heroName, IHero hero);
		/// <summary>
		/// Explicit counterpart of the IHero overload; gearlLevel defaults to 0, and the gear, gem
		/// and skillbook lists default to null.
		/// </summary>
		GOHero getHero(string heroName, int level, int enhanceLevel, int gearlLevel = 0, List<GearData> gear = null, List<GearData> gems = null, List<GearData> skillbooks = null);

		/// <summary>
		/// The hero is passed by ref, so an implementation may replace the caller's reference.
		/// </summary>
		void removeExtraAbility(ref GOHero hero);
	}


	public interface IHeroesLibrary
	{
		int maximumHeroLevel { get; }
		Data.GameObjects.GOHeroTemplateParams maximumParams { get; }

		int staminaPartRestoreTime { get; }
		int staminaFreeRestoreTime { get; }

		int minRestorePrice { get; }
		int maxRestorePrice { get; }

		int battleStaminaCost { get; }
		
		float hero_min_weight { get; }
		float hero_w_shrink_coef { get; }
		float hero_w_increases_coef { get; }

		Data.GameObjects.GOHeroTemplateParams defaultParams { get; }
		Dictionary<string, GOHeroTemplate> factionsParams { get; }
		Dictionary<string, int> maxStamina { get; }
		Dictionary<int, Dictionary<string, float>> enhanceBonuses { get; }
		Dictionary<int, int> enhanceLevelRequirement { get; }

		int maxEnhanceLevel { get; }
		int maxGearLevel { get; }

		IList<string> heroKeys { get; }
		int heroesCount { get; }

		float clientMinCoef { get; }
		float clientMaxCoef { get; }

		GOHeroTemplate heroById(string id);
		GOHeroTemplate factionById(string id);


		Auxiliary.RecompenseHelper getFusePrice(int gearLevel, GOHeroRarity rarity);

		/// <summary>
		/// Returns two prices through out parameters instead of a return value.
		/// </summary>
		void getEnhancePrice(int enhanceLevel, GOHeroRarity rarity, out Auxiliary.RecompenseHelper premium, out Auxiliary.RecompenseHelper battlePoints);

        /// <summary>
        /// level and exp are ref, so the method reads both and may overwrite both; maximumLevel
        /// defaults to 0.
        /// </summary>
        void calculateLevel(string heroName, ref int level, ref int exp, int maximumLevel = 0);

		void update();
	}
	#endregion
	#region PlayerState

	public interface IPlayerState
	{
		event Action<bool> onInit;

		bool inited { get; }
		
		long playerId { get; }
		string id { get; }

		GOPlayer state { get; }
		Dictionary<string, object> stateRaw { get; }

		ProfileBase profile { get; }

		List<string> playerTeam { get; }

		void setInit(bool value);
	}
	#endregion


	#region GameWorld - Particles

	public interface IParticlePlayer
	{
		/// <summary>
		/// Nullable offsets let callers omit either vector; isRotate defaults to false.
		/// </summary>
		ParticleSystem playParticle(string particlePath, Transform parent, Vector3? offsetPosition = null, Vector3? offsetRotation = null, bool isRotate = false);
		ParticleSystem playParticle(ParticleSystem particle, Transform parent, Vector3? offsetPosition = null, Vector3? offsetRotation = null, bool isRotate = false);
		
		/// <summary>
		/// oneScale defaults to false here, but the GameObject overload below requires it.
		/// </summary>
		ParticleSystem playUIParticle(string resoursesPath, RectTransform parent, bool oneScale = false);
		ParticleSystem playUIParticle(GameObject particle, RectTransform parent, bool oneScale);

		void stopParticle(ParticleSystem particle);

		void stopAllParticles(Transform parent);
		void stopAllParticles();

		void destroyParticle(ParticleSystem particle);

		void destroyAllParticles();
	}
	#endregion


	/// <summary>
	/// Besides the IServerModel and IDisposable members, exposes a countdown as a long number of
	/// seconds and a settable counter.
	/// </summary>
	public interface IRebootHintModel : IServerModel, IDisposable
	{
		event Action onRebootTimeUpdated;

		long secondsTillReboot { get; }

		int timesShown { get; set; }
	}


	public interface IResourcesObjectFactory
	{
		GameObject loadObject(ResourceType resourceType, string name);

		/// <summary>
		/// Async counterpart of loadObject that returns an ICoroutineResult instead of the object.
		/// </summary>
		ICoroutineResult<GameObject> loadObjectAsync(ResourceType resourceType, string name);
	}


	public interface ISceneObjects
	{
		IPlayerCamera playerCamera { get; }
	}
	#region SimpleLibrary

	public interface ISimpleLibrary
	{
		List<string> keys { get; }
		
		void update();
	}


	/// <summary>
	/// Adds typed lookup on top of the base keys and update; T : class makes null a valid item
	/// result.
	/// </summary>
	public interface ISimpleLibrary<T> : ISimpleLibrary
		where T : class
	{
		T itemById(string id);

		/// <summary>
		/// Returns the matching item and writes its key to the out parameter.
		/// </summary>
		T find(Predicate<T> predicate, out string key);
	}
	#endregion
	#region User

	public interface IUserIdentification
	{
		string getUserId();

		void saveUserId(string id);
	}
	#endregion
}
