/*
 * Shows timed taunt messages above a component for one message source. append attaches the
 * messenger, or reuses an existing one. Tournament sources are registered with a shared group that
 * triggers their updates; other messengers pull a new message whenever the model reports updates
 * for their type. Nothing shows until canShow is set to true. update asks the model for the next
 * message and a delay, then schedules or shows it; the hide timer later hides it and asks for the
 * next one, forming a loop. Each shown message sends a stat event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects;
using Facebook.Unity;
using Game;
using Game.Stat;
using Platform;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityObject = UnityEngine.Object;

namespace GameGUI.TauntMessage
{
	public class TauntMessenger : MonoBehaviour
	{
		const string LogTag = "TauntMessenger";

		/// <summary>
		/// Null until first set; update treats null the same as false.
		/// </summary>
		Boolean? _canShow;
		bool _shuffle;
		Transform _messageParent;
		TauntMessage _message;
		ISchedulerTask _hidingTask, _showTask;

		readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
		readonly LazyInjection<ITauntMessageModel> _model = new LazyInjection<ITauntMessageModel>();
		readonly LazyInjection<ITauntMessagerGroup> _shuffler = new LazyInjection<ITauntMessagerGroup>();

		public MessageSource type { get; private set; }
		public string sourceId { get; private set; }

		public bool showing
		{
			// A scheduled but not yet shown message also counts as showing.
			get { return _showTask != null || (_message != null && _message.shown); }
		}

		/// <summary>
		/// Cached once and shared by all messengers: the model's showTime times 1000, e.g. 5
		/// becomes 5000, the same scaling applied to show delays.
		/// </summary>
		static Int32 _showTime = -1;
		static Int32 showTime
		{
			get
			{
				if (_showTime < 0)
				{
					_showTime = TheGame.ioc.getClass<ITauntMessageModel>().showTime * 1000;
				}
				return _showTime;
			}
		}

		public Boolean? canShow
		{
			get { return _canShow; }
			set
			{
				if (_canShow == value)
				{
					return;
				}

				// value.Value throws if null is assigned while a value is held.
				_canShow = value.Value;
				if (_shuffle)
				{
					_shuffler.instance.update(type);
				}
				if (_canShow.Value && !_shuffle)
				{
					update();
				}
				// Turning display off hides the current message at once.
				if (!_canShow.Value && _message != null)
				{
					_message.shown = false;
				}
			}
		}

		private void Start()
		{
			// Shuffled messengers do not subscribe, because the group drives their updates.
			if (!_shuffle)
			{
				_model.instance.onMessagesUpdated += onMessagesUpdated;
				onMessagesUpdated(type);
			}
		}

		private void OnDestroy()
		{
			if (_shuffle)
			{
				_shuffler.instance.remove(this);
			}
			else
			{
				_model.instance.onMessagesUpdated -= onMessagesUpdated;
			}

			// Both pending tasks are removed so their callbacks do not run after the object is
			// gone.
			_scheduler.instance.remove(_hidingTask);
			_scheduler.instance.remove(_showTask);
		}

		public static TauntMessenger append(Component target, MessageSource type, string sourceId)
		{
			var msger = target.gameObject.getOrAddComponent<TauntMessenger>();
			msger._messageParent = target.transform;
			msger.type = type;
			msger.sourceId = sourceId;
			if (type == MessageSource.Tournament)
			{
				msger._shuffle = true;
				msger._shuffler.instance.add(msger);
			}
			return msger;
		}

		public void changeSourceId(string sourceId)
		{
			this.sourceId = sourceId;
		}

		public void onMessagesUpdated(MessageSource type)
		{
			if (this.type == type)
			{
				update();
			}
		}

		void update()
		{
			// Returns while a message is visible; hideMessage calls back in once the message is
			// hidden.
			if (!_canShow.HasValue || !_canShow.Value || (_message != null && _message.shown))
			{
				return;
			}

			int showDelay;
			var message = _model.instance.nextMessage(type, sourceId, out showDelay);
			if (message == null)
			{
				return;
			}
			showMessage(message, showDelay);
		}

		void showMessage(TauntMessageData message, Int32 showDelay)
		{
			if (showDelay > 0)
			{
				_scheduler.instance.remove(_showTask);
				// The delay is scaled by 1000, e.g. 3 becomes 3000; any earlier pending show is
				// replaced.
				_showTask = _scheduler.instance.schedule(showDelay * 1000, showMessage, message);

				_log.instance.LogFormat(LogLevels.Debug, LogTag, "message of '{2}' from '{0}' scheduled in '{1}", message.sourceId, showDelay, type);
			}
			else
			{
				showMessage(message);
			}
		}

		void showMessage(object messageObj)
		{
			var message = (TauntMessageData)messageObj;
			// The widget is loaded once under _messageParent and reused for later messages.
			_message = _message ?? TheGame.ioc.getClass<IGUILoader>().loadWidget<TauntMessage>(_messageParent);
			_message.localeId = message.localeId;

			_scheduler.instance.remove(_hidingTask);
			// Replacing the earlier hide task restarts the timer for each new message.
			_hidingTask = _scheduler.instance.schedule(showTime, hideMessage, null);

			_message.shown = true;
			message.shownTime = DateTime.UtcNow;
			// Clearing _showTask ends the pending state that showing reports.
			_showTask = null;
			sendStat(message);

			_log.instance.LogFormat(LogLevels.Debug, LogTag, "message of '{2}' from '{0}' id '{1}' shown", message.sourceId, message.messageId, type);
		}

		void hideMessage(object dummy)
		{
			if (_message != null)
			{
				_message.shown = false;
				_log.instance.LogFormat(LogLevels.Debug, LogTag, "message of '{1}' from '{0}' hidden", sourceId, type);
			}

			if (_shuffle)
			{
				_shuffler.instance.update(type);
			}
			else
			{
				update();
			}
		}

		void sendStat(TauntMessageData message)
		{
			var statEvent = new StatEvent(StatEventType.player_message, new List<EventField>());
			statEvent.customFields.Add(new EventField("message_id", EventFieldType.s, message.messageId));
			statEvent.customFields.Add(new EventField("reason", EventFieldType.td16, "show_message"));
			statEvent.customFields.Add(new EventField("message_source", EventFieldType.td16, type.ToString()));

			// Null if additionalData is not a string array. PvPShip and Tournament read two
			// entries: an owner id, then a type.
			var additionalData = message.additionalData as string[];
			switch (type)
			{
				case MessageSource.Building:
				PvPBuildingState buildingState = null;
				TheGame.ioc.getClass<IPlayerState>().state.pvp_buildings.by_id.TryGetValue(message.sourceId, out buildingState);
				// The source id is used as the building type. owner_id is added only when the
				// player state has that building.
				statEvent.customFields.Add(new EventField("building_type", EventFieldType.pd16, message.sourceId));
				if (buildingState != null)
				{
					statEvent.customFields.Add(new EventField("owner_id", EventFieldType.s, buildingState.building_data.owner.id.ToString()));
				}
				break;

				case MessageSource.PvPShip:
				statEvent.customFields.Add(new EventField("owner_id", EventFieldType.s, additionalData[0]));
				statEvent.customFields.Add(new EventField("pvp_ship_type", EventFieldType.td16, additionalData[1]));
				break;

				case MessageSource.Tournament:
				statEvent.customFields.Add(new EventField("owner_id", EventFieldType.s, additionalData[0]));
				statEvent.customFields.Add(new EventField("tournament_type", EventFieldType.td16, additionalData[1]));
				break;
			}

			TheGame.ioc.getClass<IStat>().sendEvent(statEvent, StatFieldsName.FieldGroups.Player);
		}
	}
}
