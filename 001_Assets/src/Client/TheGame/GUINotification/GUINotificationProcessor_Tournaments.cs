/*
 * Compares tournament state before and after each change to the tournaments path to drive badges
 * and popups. The before handler snapshots three things: the available tournament keys, every
 * tournament's status, and the player's place in the active tournament that lists them. The after
 * handler enqueues TournamentFinished for each tournament that has just become Finished. It then
 * sets the finished and new badges, and enqueues TournamentPlaceDown when the player's place
 * number grew. The snapshot fields link the two handlers and are meaningful only if the before
 * handler ran first.
 */
using System.Collections.Generic;
using Common;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Game;
using Server;

namespace GameGUI.Notification
{
	public class GUINotificationProcessor_Tournaments:GUINotificationProcessor
	{
		private const string LogTag = "GUINotificationAggregator";
		private const string TournamentsPath = "tournaments";

		private readonly IPlayerState _playerState;
		/// <summary>
		/// Snapshot fields written by onTournamentsChangedBefore and read by
		/// onTournamentsChangedAfter.
		/// </summary>
		private List<string> prevTournaments = new List<string>();
		private Dictionary<string, TournamentStatus> prevStatuses = new Dictionary<string, TournamentStatus>();
		private int oldPlace = 0;
		private string oldActiveTournament = null;

                public GUINotificationProcessor_Tournaments(
			IGUINotificationAggregator guiNotificationAggregator,
			ILog log,
			IServer server,
			IPlayerState playerState)
			:base(guiNotificationAggregator, log, server)
		{
			_playerState = playerState;

                        stateChangeTrack(TournamentsPath, onTournamentsChangedBefore, onTournamentsChangedAfter);
			// Startup pass with empty snapshots. Any tournament already Finished counts as newly
			// finished, because missing statuses default to Disabled. The null message keeps the
			// new badge off, and the null oldActiveTournament skips the place check.
			onTournamentsChangedAfter(string.Empty, null);
		}

                public override void Dispose ()
                {
                        base.Dispose ();
			stateChangeTrackCancel (TournamentsPath, onTournamentsChangedBefore, onTournamentsChangedAfter);
		}

		private void onTournamentsChangedBefore(string path, Dictionary<string, object> message)
		{
			prevTournaments.Clear();
			prevStatuses.Clear();

			var tounaments = _playerState.state.tournaments;
			if(tounaments == null)
			{
				return;
			}

			if(tounaments.available != null)
			{
				foreach (var t in _playerState.state.tournaments.available)
				{
					prevTournaments.Add(t.Key);
				}
			}

			var tournamentIDs = tounaments.getAllTournamentIDs();
			for(var i = 0; i < tournamentIDs.Count; i++)
			{
				var tournamentID = tournamentIDs[i];
				prevStatuses[tournamentID] = tounaments.statused(tournamentID);
			}

			// -1 and null mean the player is in no active tournament; if several list the player,
			// the last one enumerated wins.
			oldPlace = -1;
			oldActiveTournament = null;
			if(tounaments.active != null)
			{
				foreach (var t in tounaments.active)
				{
					var user = t.Value;
					if (user.users != null && user.users.ContainsKey (_playerState.id)) 
					{
						var info = user.users[_playerState.id];
						if (info != null)
						{
							oldPlace = info.place;
							oldActiveTournament = t.Key;
						}
					}
				}
			}
		}

		private void onTournamentsChangedAfter(string path, Dictionary<string, object> message)
		{
			var hasActive = false;
			var hasFinished = false;

			var tounaments = _playerState.state.tournaments;

			if (tounaments != null) {
				var tournamentIDs = tounaments.getAllTournamentIDs();
				for (var i = 0; i < tournamentIDs.Count; i++) {
					var tournamentID = tournamentIDs[i];
					var status = tounaments.statused(tournamentID);
					hasActive |= status == TournamentStatus.Active;
					hasFinished |= status == TournamentStatus.Finished;

					// A tournament absent from the snapshot is treated as previously Disabled.
					var prevStatus = prevStatuses.ContainsKey(tournamentID) ? prevStatuses[tournamentID] : TournamentStatus.Disabled;
					enqueueFinishedTournament(tournamentID, prevStatus, _playerState.state.tournaments.statused(tournamentID));
				}
			}

			// The badge value is a single marker string, so the badge carries at most one entry.
			_guiNotificationAggregator.notificationsForType (NotificationType.TournamentFinished, hasFinished ? new List<string>{TournamentStatus.Finished.ToString ()} : null);

			var hasNew = false;
			// The new-tournament badge is set only when nothing is active or finished, the change
			// carried a message, and some available key was missing before.
			if (!hasActive && !hasFinished && tounaments != null && message != null && tounaments.available != null)
			{
				foreach (var t in _playerState.state.tournaments.available)
				{
					if(!prevTournaments.Contains(t.Key))
					{
						hasNew = true;
						break;
					}
				}
			}

			_guiNotificationAggregator.notificationsForType (NotificationType.TournamentNew, hasNew ? new List<string>{NotificationType.TournamentNew.ToString ()} : null);

			// The place is checked only for the tournament the player was in before the change,
			// and only if it is still active and still lists them.
			if (!string.IsNullOrEmpty(oldActiveTournament) && tounaments != null && tounaments.active != null && tounaments.active.ContainsKey(oldActiveTournament))
			{
				var tournament = tounaments.active[oldActiveTournament];
				if (tournament != null && tournament.users != null && tournament.users.ContainsKey(_playerState.id))
				{
					enqueuePlaceDownTournament(oldActiveTournament, oldPlace, tournament.users[_playerState.id].place);
				}
			}
		}

		private void enqueueFinishedTournament(string id, TournamentStatus prevStatus, TournamentStatus newStatus)
		{
			if (prevStatus != TournamentStatus.Finished && newStatus == TournamentStatus.Finished) 
			{
				var data = new NotificationQueueItemData ()
				{
					type = NotificationQueueItemData.Type.TournamentFinished,
					id = id
				};

				_guiNotificationAggregator.enqueue (data);
			}
		}

		private void enqueuePlaceDownTournament(string id, int prevPlace, int currentPlace)
		{
			// A larger place number is a worse rank: going from 3 to 5 enqueues, going from 5 to 3
			// does not.
			if (currentPlace > prevPlace)
			{
				var data = new NotificationQueueItemData ()
				{
					type = NotificationQueueItemData.Type.TournamentPlaceDown,
					id = id
				};

				_guiNotificationAggregator.enqueue (data);
			}
		}
	}
}
