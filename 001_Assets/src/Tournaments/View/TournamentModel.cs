/*
 * Sends tournament requests to the server and keeps the player's last known place in each
 * tournament. The constructor subscribes to changes of the "tournaments" state and relays each one
 * as onTournamentChange; Dispose unsubscribes. Places are read and written in memory through
 * TournamentPlacesSaver. Only save writes them to disk, and it first drops tournaments that are
 * not in the given active list.
 */
using System;
using System.Collections.Generic;

using Core;

using Data;
using Data.GameObjects.Tournament;
using Data.Server.Tournament;

using Game;
using Game.Auxiliary;

using Server;
using Common;

namespace GameGUI.Windows.Tournament
{
	public class TournamentModel : ServerModel, ITournamentModel
	{
		public event Action onTournamentChange;

		private readonly TournamentPlacesSaver _placesSaver;

		public TournamentModel(ILog log, IServer server) : base(log, server, true)
		{
			_placesSaver = new TournamentPlacesSaver(TheGame.ioc.getClass<IGameModel>(false));
			stateChangeTrack("tournaments", onTournamentChanged);
		}

		public override void Dispose()
		{
			stateChangeTrackCancel("tournaments", onTournamentChanged);
			base.Dispose();
		}

		public void enter(string id)
		{
			_server.sendMessage(new SMTournamentEnter(id));
		}

		public void claim(string id, Action<RecompenseHelper> onDone)
		{
			// onDone is called only on success; errors are swallowed, so the caller gets no
			// callback when a claim fails.
			_server.sendMessage(new SMTournamentClaimRewards(id), (command, message) => onDone(message.rewardFromUser()), error => { }, true);
		}

		public int? place(string id)
		{
			int? result = null;
			if (_placesSaver.saved.ContainsKey(id))
				result = _placesSaver.saved[id];
			return result;
		}

		public void place(string id, int place)
		{
			_placesSaver.saved[id] = place;
		}

		public void save(string[] active)
		{
			// Ids are collected first and removed after the loop, because removing entries while
			// enumerating the dictionary would throw.
			var forRemove = new List<string>();
			foreach (var pair in _placesSaver.saved)
			{
				var id = pair.Key;
				if (!Utils.has(active, _ => _ == id))
					forRemove.Add(id);
			}

			foreach (var id in forRemove)
				_placesSaver.saved.Remove(id);

			_placesSaver.save();
		}

		private void onTournamentChanged(string command, Dictionary<string, object> message)
		{
			onTournamentChange?.Invoke();
		}
	}
}
