/*
 * Combines static mission templates from a library with the player's saved mission records into
 * MissionWrapper views. getMission does the merging: it finds the template by id, then looks for
 * the player's active record or a finished entry and derives the episode counts and the finished
 * flag. The other lookups either walk all library keys or the player's active missions and call
 * getMission for each id. A child mission is one whose id contains '@' followed by the parent id.
 * The helper only reads the player state and the library and keeps no state of its own.
 */
using Data.GameObjects;
using System;
using System.Collections.Generic;
using Core;
using Common;


namespace Game.Mission
{
	public class MissionWrapper {
		/// <summary>
		/// Player's active record; stays null when the mission is not in the active set.
		/// </summary>
		public GOMission mission;
		public GOMissionTemplate missionTemplate;
		/// <summary>
		/// True when every template episode is finished, or when the mission sits in the player's
		/// finished list.
		/// </summary>
		public bool finished;
		public int activeEpisodesCount;
		public int finishedEpisodesCount;


		/// <summary>
		/// Total episodes in the template; 0 when no template is attached.
		/// </summary>
		public int episodesCount {
			get {
				return missionTemplate == null ? 0 : missionTemplate.episodes.Count;
			}
		}
	}
}

namespace Game.Mission {
	public class MissionHelper : IMissionHelper {

		private readonly IPlayerState _playerState;
		private readonly ISimpleLibrary<GOMissionTemplate> _missionLibrary;


		public MissionHelper (IPlayerState playerState, ISimpleLibrary<GOMissionTemplate> missionLibrary) {

			_playerState = playerState;
			_missionLibrary = missionLibrary;
		}


		/// <summary>
		/// Returns the wrapper only when the player has a non-null active record for this id, so
		/// templates the player never started or already finished give null.
		/// </summary>
		public MissionWrapper getActiveMission (string missionId) {

			MissionWrapper missionWrapper = getMission (missionId);
			if (missionWrapper == null || missionWrapper.mission == null) {
				return null;
			}

			return missionWrapper;
		}

		public List<MissionWrapper> getAllChildMissions (string parentMissionId) {

			// Returns null rather than an empty list for a missing parent id.
			if (string.IsNullOrEmpty (parentMissionId)) {
				return null;
			}

			List<MissionWrapper> missions = new List<MissionWrapper>();
			IEnumerable<string> missionTemplateKeys = _missionLibrary.keys;
			// Scans every library template, so children appear whether or not the player has
			// started them; ids without '@' give a null region and never match.
			foreach (string missionId in missionTemplateKeys) {
				string regionName = regionNameFromMissionName (missionId);
				if (regionName != parentMissionId)
					continue;
				
				missions.Add (getMission (missionId));
			}

			return missions;
		}

		public MissionWrapper getActiveMissionWithEpisode (string episodeName) {

			if (string.IsNullOrEmpty (episodeName)) {
				return null;
			}

			// Only active missions are searched, and the first one in dictionary order whose
			// wrapper resolves the episode name wins.
			Dictionary <string, GOMission> missions = _playerState.state.missions.active;
			foreach (string missionId in missions.Keys) {

				MissionWrapper missionWrapper = getMission (missionId);
				if (missionWrapper != null && missionWrapper.getEpisodeWrapper (episodeName) != null) {
					return missionWrapper;
				}
			}

			return null;
		}

		public List<MissionWrapper> getActiveChildMissions (string parentMissionId) {
			if (string.IsNullOrEmpty (parentMissionId)) {
				return null;
			}

			List <MissionWrapper> missions = new List<MissionWrapper>();

			GOPlayerMissions playerMissions = _playerState.state.missions;
			// Unlike getAllChildMissions, only missions in the player's active set are considered.
			foreach (var entry in playerMissions.active) {

				string missionId = entry.Key;
				string regionName = regionNameFromMissionName (missionId);
				if (regionName != parentMissionId) {
					continue;
				}

				MissionWrapper missionWrapper = getActiveMission (missionId);
				missions.Add (missionWrapper);
			}
			return missions;
		}

		public MissionWrapper getMission (string missionId) {

			if (string.IsNullOrEmpty (missionId)) {
				return null;
			}

			GOMissionTemplate missionTemplate = _missionLibrary.itemById (missionId);
			if (missionTemplate == null) {
				return null;
			}

			// The wrapper always carries the template; player data is layered on below.
			MissionWrapper missionWrapper = new MissionWrapper () { missionTemplate = missionTemplate };
			GOPlayerMissions playerMissions = _playerState.state.missions;
			if (playerMissions != null)
			{
				GOMission mission;
				// An active record takes priority over the finished list.
				if (playerMissions.active != null && playerMissions.active.TryGetValue (missionId, out mission)) {
					missionWrapper.mission = mission;
					if (mission != null) {
						missionWrapper.activeEpisodesCount = mission.active_episodes == null ? 0 : mission.active_episodes.Count;
						missionWrapper.finishedEpisodesCount = mission.finished_episodes == null ? 0 : mission.finished_episodes.Count;
					}
					// Example: template with 3 episodes and 3 finished episodes gives finished =
					// true. A null record leaves both counts at 0, so it counts as finished only
					// for a template with no episodes.
					missionWrapper.finished = missionWrapper.episodesCount == missionWrapper.finishedEpisodesCount;
				} else {
					// Not active: finished comes from the finished list, and a finished mission
					// reports all its episodes as finished, e.g. 4 of 4.
					missionWrapper.finished |= playerMissions.finished.ContainsKey (missionId);
					missionWrapper.finishedEpisodesCount = missionWrapper.finished ? missionWrapper.episodesCount : 0;
				}
			}

			return missionWrapper;
		}

		/// <summary>
		/// Returns the wrapper for the first library key, in the library's key order, that the
		/// predicate accepts, or null if none does.
		/// </summary>
		public MissionWrapper getMission (Predicate<string> predicate) {
			IEnumerable<string> keys = _missionLibrary.keys;
			foreach (string key in keys) {
				if (predicate (key)) {
					return getMission (key);
				}
			}
			return null;
		}
			

		/// <summary>
		/// Takes the text after the first '@', e.g. "forest_1@forest" gives "forest"; null when
		/// there is no '@'.
		/// </summary>
		private static string regionNameFromMissionName (string missionName) {
			int idx = missionName.IndexOf ('@');
			if (idx == -1)
			{
				return null;
			}
			else
			{
				return missionName.Substring (idx + 1);
			}
		}
	}
}
