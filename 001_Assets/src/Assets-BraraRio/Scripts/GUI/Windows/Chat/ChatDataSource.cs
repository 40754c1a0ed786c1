/*
 * Keeps chat messages for a list view in two lists, every message and only request messages, and
 * serves whichever list the current ChatType selects. Append adds incoming batches to both lists
 * and RemoveRequests drops matches from both. Update re-sorts each list by dateTime and then
 * raises OnUpdate so the view can redraw; setType switches lists and runs that same Update.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects.Chat;
using UnityEngine;
using Controls;

namespace GameGUI.Windows.Chat
{
	public class ChatDataSource : IListViewDataSource<Message>
	{
		public enum ChatType
		{
			General,
			Request
		}
		
		List<Message> items;
		List<Message> requestItems;
		ChatType _currentType;

		public event Action OnUpdate;
		public event Action OnDataUpdate;
		public event Action<int,ExtraType> OnShowExtraSpace;

		public ChatDataSource()
		{
			items = new List<Message>();
			requestItems = new List<Message>();
		}

		/// <summary>
		/// Count, GetItem and FindItem all read the list chosen by _currentType, which starts as
		/// General because that is the enum's first member.
		/// </summary>
		public int Count { get { return _currentType == ChatType.General ? items.Count : requestItems.Count; } }

		public Message GetItem(int index)
		{
			return _currentType == ChatType.General ? items[index] : requestItems[index];
		}

		public Message FindItem(Predicate<Message> predicate)
		{
			return _currentType == ChatType.General ? items.Find(predicate) : requestItems.Find(predicate);
		}

		public void Append(List<Message> items, int appendPosition)
		{
			if (appendPosition == -1) //-1 = prepend
			{
				var p = new List<Message>(items);
				p.AddRange(this.items);
				this.items = p;
			}
			else
			{
				this.items.AddRange(items);
			}
			// Filters the incoming batch (the parameter, not the field), so only the new request
			// messages are added to requestItems.
			var requests = items.FindAll(request => request.messageType == MessageType.request);
			if (appendPosition == -1)
			{
				var p = new List<Message>(requestItems);
				p.AddRange(requests);
				requestItems = p;
			}
			else
			{
				requestItems.AddRange(requests);
			}
		}

		public void RemoveRequests(Predicate<Message> predicate)
		{
			items.RemoveAll(predicate);
			requestItems.RemoveAll(predicate);
		}

		public void Update()
		{
			// Sorting is ascending by dateTime; List.Sort is unstable, so messages with equal
			// times may swap places.
			items.Sort((x, y) => x.dateTime.CompareTo(y.dateTime));
			requestItems.Sort((x, y) => x.dateTime.CompareTo(y.dateTime));
			if (OnUpdate != null)
				OnUpdate();
		}

		public void setType(ChatType chatType)
		{
			if (_currentType != chatType)
			{
				_currentType = chatType;
				Update();
			}
		}
	}
}
