/*
 * Rotates taunt display among several messengers of one source type so that one of them shows at a
 * time. The first messenger added subscribes the group to the model's update event, and removing
 * the last one unsubscribes it. On an update for its type, the group waits until every messenger
 * has its canShow set. It then either retries after the type's remaining timeout or offers the
 * update to messengers not yet shown in this round, starting a new round once all have had a turn.
 */
using System;
using System.Collections.Generic;
using Game;

namespace GameGUI.TauntMessage
{
	public class TauntMessagerGroup : ITauntMessagerGroup
	{
		private static readonly string LogTag = "TauntMessagerGroup";

		private readonly ITauntMessageModel _model;
		private readonly IPlayerState _playerState;
		private readonly IScheduler _scheduler;
		private readonly ILog _log;
		private readonly List<TauntMessenger> _list = new List<TauntMessenger>();
		private readonly List<TauntMessenger> _showed = new List<TauntMessenger>();
		private readonly Random _rnd = new Random();
		
		public TauntMessagerGroup(ILog log, ITauntMessageModel model, IPlayerState playerState, IScheduler scheduler)
		{
			_log = log;
			_model = model;
			_playerState = playerState;
			_scheduler = scheduler;
		}
		
		public void add(TauntMessenger messenger)
		{
			if (_list.Count != 0 && _list[0].type != messenger.type)
			{
				_log.LogError(LogTag, "Different type of messengers. This is not supported!");
				return;
			}
			
			if (_list.Count == 0)
			{
				_model.onMessagesUpdated += update;
			}

			// Inserted at a random place, then sorted so a messenger whose sourceId is the
			// player's own comes first.
			_list.Insert(_rnd.Next(_list.Count + 1), messenger);
			_list.Sort(sortSelfThenRandom);
		}

		public void remove(TauntMessenger messenger)
		{
			_list.Remove(messenger);
			if (_list.Count == 0)
			{
				_model.onMessagesUpdated -= update;
			}
		}

		public void update(MessageSource type)
		{
			var size = _list.Count;
			if (size == 0)
			{
				return;
			}
			
			if (type != _list[0].type)
			{
				return;
			}

			for (int i = 0; i < size; i++)
			{
				var messenger = _list[i];
				// A single messenger without a canShow value stops the whole update.
				if (messenger.canShow == null)
				{
					return;
				}
			}
			
			// ждем
			var timeout = _model.typeTimeout(type);
			if (timeout > 0)
			{
				_scheduler.schedule(timeout * 1000, item => update(type));
			}
			else
			{
				if (!showMessage(type))
				{
					// No messenger left in this round took the message, so a new round starts and
					// is tried once.
					_showed.Clear();
					showMessage(type);
				}
			}
		}

		private bool showMessage(MessageSource type)
		{
			var size = _list.Count;
			for (int i = 0; i < size; i++)
			{
				var messenger = _list[i];
				if (_showed.Contains(messenger))
				{
					continue;
				}
				
				messenger.onMessagesUpdated(type);
				if (messenger.showing)
				{
					_showed.Add(messenger);
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Puts the player's own messenger first: if one is the player and two is not,
		/// false.CompareTo(true) gives -1; all other pairs compare equal.
		/// </summary>
		private int sortSelfThenRandom(TauntMessenger one, TauntMessenger two)
		{
			var comp = (two.sourceId == _playerState.id).CompareTo(one.sourceId == _playerState.id);
			if (comp != 0)
			{
				return comp;
			}

			return 0;
		}
	}
}
