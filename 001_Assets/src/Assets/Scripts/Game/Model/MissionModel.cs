/*
 * Keeps one server mission's episode state in sync for the client and adds helpers that work out
 * episode state and levels from a mission template. MissionModel must get initModel before
 * anything else, because every data path and message is keyed by the mission id. initModel
 * subscribes to game-model data changes under that path, and shutdown removes those subscriptions.
 * Data changes are turned into episode events by diffing against a snapshot of the active
 * episodes. Player actions go out as server messages, and state updates come back through the
 * message router. The extension methods resolve episodes against the template and search the
 * episode graph for the next encounter.
 */
using System;
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects;
using Data.Server;
using Data.Server.Mission;
using Game.Auxiliary;
using Server;
using UnityEngine;

namespace Game.Mission
{
	public class MissionModel:IMissionModel
	{
		/// <summary>
		/// Filled with the mission id by loadMissionData, so mission "m1" is read from
		/// "mission/m1.json".
		/// </summary>
		const string missionFileTemplate = "mission/{0}.json";
		const string LogTag = "MissionModel";
        public const string MissionFinished = "MissionModel.MissionFinished";

        readonly ILog _log;
		readonly IServer _server;
		readonly IGameModel _gameModel;
		readonly IJsonToDictionary _jsonToDictionary;
		readonly IWritableStorage _storage;
	    private readonly IEventDispatcher _eventDispatcher;
		ServerMessageRouter<ServerMessageHandler> _messageRouter;
		/// <summary>
		/// Snapshot of the active episodes from the last update, used by updateNewEpisodes to find
		/// newly added ids.
		/// </summary>
		List<string> _activeEpisodes;

		public MissionModel (ILog log, IServer server, IGameModel gameModel, IJsonToDictionary jsonToDictionary, IWritableStorage writableStorage, IEventDispatcher eventDispatcher)
		{
			_log = log;
		    _server = server;
		    _gameModel = gameModel;
		    _jsonToDictionary = jsonToDictionary;
		    _storage = writableStorage;
	        _eventDispatcher = eventDispatcher;
			// The model passes itself as the handler, so state updates forwarded from
			// onAfterStateChangedHandler are dispatched to this object.
			_messageRouter = new ServerMessageRouter<ServerMessageHandler> (log, this, LogTag, false);
		}

		public GOMission mission { get; private set; }

		public string currentMissionEventPath {
			get {
				// Throws if read before initModel has set mission. For id "m1" this gives
				// "user.missions.active.m1".
				return String.Format ("user.missions.active.{0}", mission.id);
			}
		}

		public event Action<IMissionModel, List<string>> onEpisodesChanged;
		public event Action<IMissionModel, List<string>> onNewActiveEpisodes;
		public event Action<IMissionModel, List<string>> onFinishedEpisodesChanged;
		public event Action onShutdown;

		public void initModel (GOMission mission)
		{
			_log.LogFormat (LogLevels.Debug, MissionModel.LogTag, "Mission model with id '{0}' has been created", mission.id);

			this.mission = mission;

			// Copied so that later in-place changes to mission.active_episodes do not alter the
			// baseline for diffing.
			_activeEpisodes = new List<string> (mission.active_episodes);

			var path = currentMissionEventPath;

			_gameModel.onDataChanged.addEventListener (path + ".encounter", onEncounterChanged);

			_gameModel.onDataChanged.addEventListener (path + ".active_episodes", onEpisodesChangedHandler);
			_gameModel.onDataChanged.addEventListener (path + ".finished_episodes", onFinishedEpisodesChangedHandler);
			_gameModel.onEncounterCompleted += encounterComplete;
			_gameModel.onAfterStateChanged += onAfterStateChangedHandler;
		}

		/// <summary>
		/// Rebuilds the same paths from mission.id, so mission must still be the object passed to
		/// initModel for the removals to match.
		/// </summary>
		public void shutdown ()
		{
			_log.LogFormat (LogLevels.Debug, MissionModel.LogTag, "Mission model with id '{0}' has been shutdown", mission.id);

			var path = currentMissionEventPath;

			_log.Log (LogLevels.Debug, LogTag, "Shutdown.");

			_gameModel.onDataChanged.removeEventListener (path + ".encounter", onEncounterChanged);
			_gameModel.onDataChanged.removeEventListener (path + ".active_episodes", onEpisodesChangedHandler);
			_gameModel.onDataChanged.removeEventListener (path + ".finished_episodes", onFinishedEpisodesChangedHandler);
			_gameModel.onEncounterCompleted -= encounterComplete;

			// Subscribers are notified after the data listeners are removed, but while state
			// messages are still routed.
			if (onShutdown != null) {
				onShutdown ();
			}

			_gameModel.onAfterStateChanged -= onAfterStateChangedHandler;
			_messageRouter.shutdown ();
		}

		void onAfterStateChangedHandler (Dictionary<string, object> serverEvent)
		{
			_messageRouter.routeMessage (serverEvent);
		}

		void encounterComplete (RecompenseHelper dummy)
		{
			// A completed encounter is handled as an episode change, and null is passed because
			// the handler ignores its argument.
			onEpisodesChangedHandler (null);
		}

		void onEncounterChanged(object parameters)
		{
			var activeEpisodes = mission.active_episodes;
			updateNewEpisodes (activeEpisodes);
			if (onEpisodesChanged != null) {
				onEpisodesChanged (this, activeEpisodes);
			}
            // This differs from onEpisodesChangedHandler only by also dispatching
            // "encounter_changed" with the mission id.
            _eventDispatcher.executeEvent("encounter_changed", mission.id);
		}

		void onEpisodesChangedHandler (object parameters)
		{
			var activeEpisodes = mission.active_episodes;
			updateNewEpisodes (activeEpisodes);
			if (onEpisodesChanged != null) {
				onEpisodesChanged (this, activeEpisodes);
			}
		}

		void updateNewEpisodes (List<string> activeEpisodes)
		{
			// The diff is computed only when someone listens, but the snapshot is replaced every
			// time. With snapshot [a,b] and active [b,c], listeners get [c], and the snapshot
			// becomes [b,c].
			if (onNewActiveEpisodes != null) {
				var newEpisodes = activeEpisodes.FindAll (episodeId => !_activeEpisodes.Contains (episodeId));
				if (newEpisodes.Count > 0) {
					onNewActiveEpisodes (this, newEpisodes);
				}
			}
			_activeEpisodes = new List<string> (activeEpisodes);
		}

		void onFinishedEpisodesChangedHandler (object parameters)
		{
			if (onFinishedEpisodesChanged != null) {
				List<string> finishedEpisodes = mission.finished_episodes;
				onFinishedEpisodesChanged (this, finishedEpisodes);
			}
		}

		public void missionAction (string episode, string action)
		{
			// Nothing changes locally here, and any resulting state change arrives later through
			// onAfterStateChanged.
			_server.sendImportantMessage (new SMMissionAction (mission.id, episode, action));
		}

		public void missionFinish ()
		{
			_server.sendImportantMessage (new SMMissionFinish (mission.id));
		}

		public void missionCancel ()
		{
			_server.sendImportantMessage(new SMMissionCancel (mission.id));
		}

		Dictionary<string, object> loadMissionData (string missionId)
		{
			var fileName = String.Format (missionFileTemplate, missionId);
			var missionJson = _storage.readText (fileName);
			// Both a missing or empty file and a failed parse are logged and give null, so callers
			// must check the result.
			if (String.IsNullOrEmpty (missionJson)) {
				_log.LogErrorFormat (MissionModel.LogTag, "Can't load mission data from file {0}", fileName);
				return null;
			}
			var missionData = _jsonToDictionary.parse (missionJson, false);
			if (missionData == null) {
				_log.LogErrorFormat(MissionModel.LogTag, "Can't parse mission '{0}'!", fileName);
				return null;
			}
			return missionData;
		}

		public bool isSubmission ()
		{
			// Ids containing "@" are treated as submissions.
			return mission.id.Contains ("@");
		}

		public bool isSubmission (string baseMissionName)
		{
			// This is a substring test for "@" followed by the base name. For example, id
			// "x@tutorial" with base "tutorial" is true.
			return mission.id.Contains (String.Format ("{0}{1}", "@", baseMissionName));
		}
	}

	public static class MissionWrapperExtension
	{
		public static LevelObjectWrapper getEpisodeWrapper(this MissionWrapper missionWrapper , string episodeId)
		{
			GOMissionTemplate template= missionWrapper.missionTemplate;
			GOLevelObject episodeLevel;
			GOLevelObjectState levelObject = null;
			var state = LevelObjectWrapper.State.Locked;

			// The template decides whether the episode exists at all. Its id field is then set on
			// the shared template object.
			template.episodes.TryGetValue (episodeId, out episodeLevel);
			if (episodeLevel == null) {
				return null;
			}
			episodeLevel.id = episodeId;
			if (missionWrapper.mission != null) {
				var mission = missionWrapper.mission;
				if (mission.episodes != null) {
				    mission.episodes.TryGetValue(episodeId, out levelObject);
				}
				
				var activeEpisodes = mission.active_episodes;
				var finishedEpisodes = mission.finished_episodes;
				// Active wins over finished. An episode in neither list is Locked.
				var isActive = activeEpisodes != null && activeEpisodes.Contains (episodeId);
				var isFinished = finishedEpisodes != null && finishedEpisodes.Contains (episodeId);
				state = isActive ? LevelObjectWrapper.State.Active : (isFinished ? LevelObjectWrapper.State.Finished : LevelObjectWrapper.State.Locked);
			} else {
				// Without a mission instance, every episode is Finished when the wrapper is marked
				// finished, and Locked otherwise.
				if (missionWrapper != null && missionWrapper.finished)
					state = LevelObjectWrapper.State.Finished;
			
			}
			return new LevelObjectWrapper () { id = episodeId, state = state, levelObjectTemplate = episodeLevel, levelObject = levelObject };
		}

		public static IList<GOLevelObject> getInitialEpisodes (this MissionWrapper missionWrapper)
		{
			var missionTemplate = missionWrapper.missionTemplate;
			if (missionTemplate.initial_episodes == null) {
				return null;
			}
			var initialEpisodes = new List<GOLevelObject> ();
            foreach (var episodeKey in missionTemplate.initial_episodes)
			{
				GOLevelObject episode;
				if (!missionTemplate.episodes.TryGetValue(episodeKey, out episode))
				{
					// If any initial key is missing from the template, the whole result is null
					// and not a partial list.
					return null;
				}
				episode.id = episodeKey;
				initialEpisodes.Add(episode);
			}
			return initialEpisodes;
		}

		public static LevelObjectWrapper getNextEncounterEpisode (this MissionWrapper missionWrapper)
		{
			var initialEpisodes = getInitialEpisodes (missionWrapper);
			if (initialEpisodes == null || initialEpisodes.Count == 0) {
				return null;
			}

			var missionTemplate = missionWrapper.missionTemplate;
			GOLevelObject result = null;
			// The first initial episode is the fallback result only while its level is below the
			// template's max_level. The loop then lowers encounterLvl to the minimum over all
			// initial episodes.
			int encounterLvl = getEpisodeLevel (missionWrapper, initialEpisodes [0]);
			if (encounterLvl < missionTemplate.max_level) {
				result = initialEpisodes [0];
			}
			for (int i = 1; i < initialEpisodes.Count; i++) {
				int lvl = getEpisodeLevel (missionWrapper, initialEpisodes [i]);
				if (encounterLvl > lvl) {
					encounterLvl = lvl;
				}
			}

            // Searches the graph from each initial episode in order for an episode with a level
            // strictly below that minimum. With initial levels 2 and 3 the minimum is 2, so only a
            // follow-up episode at level 0 or 1 can be returned.
            foreach (var episode in initialEpisodes)
			{
				var nextEpisode = episodeWithLevelLessThan(missionWrapper, episode, encounterLvl);
				if (nextEpisode != null)
				{
					return missionWrapper.getEpisodeWrapper(nextEpisode.id);
				}
			}

			return result == null ? null : missionWrapper.getEpisodeWrapper (result.id);
		}

		public static int getEpisodeLevel (this MissionWrapper missionWrapper , string episodeId)
		{
			var mission = missionWrapper.mission;
			var missionTemplate = missionWrapper.missionTemplate;

			// With no mission or no encounter data, every episode is level 0, even one listed as
			// finished.
			var encounterDictionary = mission?.encounter;
			if (encounterDictionary == null) {
				return 0;
			}

			if (mission.finished_episodes != null && mission.finished_episodes.Contains (episodeId)){
				// A finished episode counts as fully levelled, whatever its encounter entry holds.
				return missionTemplate.max_level;
			}

			EncounterExtra encounter;
			if (!encounterDictionary.TryGetValue (episodeId, out encounter)) {
				return 0;
			}
			return encounter.l;
		}

		public static int getEpisodeLevel(this MissionWrapper missionWrapper , GOLevelObject episode)
		{
		    return missionWrapper.getEpisodeLevel(episode.id);
		}

		static GOLevelObject episodeWithLevelLessThan (MissionWrapper missionWrapper, GOLevelObject episode, int level)
		{
			var missionTemplate = missionWrapper.missionTemplate;
			if(missionWrapper.getEpisodeLevel(episode) < level)
			{
				return episode;
			}
			// An episode with no actions has no follow-ups, so the search stops on this branch.
			if (episode.actions == null) {
				return null;
			}

			var nextEpisodeKeys = episode.getNextEpisodeKeys ();
            foreach (var episodeKey in nextEpisodeKeys)
			{
			    // A follow-up key missing from the template ends the whole search from this
			    // episode with null, without trying the remaining keys.
			    if (!missionTemplate.episodes.TryGetValue(episodeKey, out var nextEpisode))
			    {
			        return null;
			    }
                nextEpisode.id = episodeKey;
			    var next = episodeWithLevelLessThan(missionWrapper, nextEpisode, level);
			    if (next != null)
			    {
			        return next;
			    }
			}

			return null;
		}
	}
}
