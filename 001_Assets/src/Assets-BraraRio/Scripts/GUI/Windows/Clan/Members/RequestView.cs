/*
 * Lists clan join requests and keeps every pooled element in requests. Clicking one opens extra
 * space at its row and unselects the rest. Accepting or declining raises onStatusChange with the
 * id and the isAccept flag, then unFocus clears all selections and refreshes the data source.
 */
using System;
using System.Collections.Generic;
using Controls;
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan;
using UnityEngine;

public class RequestView: UserView<RequestElement, GOClanRequest>
{
	public List<RequestElement> requests = new List<RequestElement>();

	public event Action<string, bool> onStatusChange; 

	/// <summary>
	/// Null when DataSource is not an ExtraDataSource of requests, so every use checks it first.
	/// </summary>
	ExtraDataSource<GOClanRequest> _requestData 			{get { return DataSource as ExtraDataSource<GOClanRequest>; } }

	public RequestView()
	{
	}

	public void unFocus()
	{
		foreach (var member in requests)
		{
			member.unselectContext(string.Empty);
		}
		if (_requestData != null) _requestData.Update();
	}

	protected override void SetupPoolItem(RequestElement item)
	{
		base.SetupPoolItem(item);
		requests.Add(item);
		gameObject.SetActive(true);

		item.onItemClick += id =>
		{
			if (_requestData != null)
			{
				_requestData.ShowExtraSpace(_requestData.getIndexByRequestId(id));
			}
			foreach (var chelement in requests)
			{
				chelement.unselectContext(id);
			}
		};

		item.onStatusChangeClick += (id, isAccept) =>
		{
			if (onStatusChange != null)
			{
				onStatusChange(id, isAccept);
			}
			unFocus();
		};

		item.onItemsUnfocus += unFocus;
	}

	protected override void setUpdateUsers(string userId, GOUserInfo userInfo)
	{
		// Only the first element with that user_id is updated; if none matches, nothing happens.
		var member =	requests.Find(x => x.user_id == userId);
		if(member != null)
		{
			member.setUserInfo(userId, userInfo);
		}
	}

	protected override void scrollChange()
	{
		unFocus();
	}
}
