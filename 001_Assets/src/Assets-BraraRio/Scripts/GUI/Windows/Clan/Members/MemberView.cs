/*
 * Lists clan members and tracks every pooled element in members, so selection can be cleared
 * across all of them. An element click opens extra space at the member's row and unselects the
 * others. Delete and rank-change clicks are forwarded to listeners, and then unFocus clears all
 * selections and refreshes the data source, as scrolling also does.
 */
using System;
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan;
using UnityEngine;

public class MemberView: UserView<MemberElement, GOClanMember>
{
	public List<MemberElement> members = new List<MemberElement>();

	public bool isMyClan;
	bool _isPlayerAdminRole;
	string _playerId;

	readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

	public event Action<string> onDeleteMemberClick;
	public event Action<string, ClanMemberRank, bool> onChangeRankClick;
	/// <summary>
	/// Write-only; the value is copied into each element when that element is set up, so later
	/// changes do not reach elements that already exist.
	/// </summary>
	public string playerId { set{_playerId = value;} }
	ExtraDataSource<GOClanMember> _memberData 			{get { return DataSource as ExtraDataSource<GOClanMember>; } }
	public MemberView()
	{
	}

	public void unFocus()
	{
		foreach (var member in members)
		{
			member.unselectContext(string.Empty);
		}
		if (_memberData != null) _memberData.Update();
	}

	protected override void SetupPoolItem(MemberElement item)
	{
		// Set before base setup so the value is already in place while the base class prepares the
		// element.
		item.isMyClan = isMyClan;
		base.SetupPoolItem(item);
		members.Add(item);
		item.playerId = _playerId;
		gameObject.SetActive(true);

		item.onItemClick += id =>
		{
			if (_memberData != null)
			{
				_memberData.ShowExtraSpace(_memberData.getIndexByUserMemberId(id));
			}

			foreach (var chelement in members)
			{
				chelement.unselectContext(id);
			}
		};

		item.onDeleteMemberClick += id =>
		{
			if (onDeleteMemberClick != null)
			{
				onDeleteMemberClick(id);
			}
			unFocus();
		};

		item.onChangeRankClick += (id, currentRank, isUp) =>
		{
			if (onChangeRankClick != null)
			{
				onChangeRankClick(id, currentRank, isUp);
			}
			unFocus();
		};

		item.onItemsUnfocus += unFocus;
	}

	protected override void scrollChange()
	{
		unFocus();
	}

	protected override void setUpdateUsers(string userId, GOUserInfo userInfo)
	{
		var member =	members.Find(x => x.user_id == userId);
		if(member != null)
		{
			member.setUserInfo(userId, userInfo);
		}
	}
}
