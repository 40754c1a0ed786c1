/*
 * Lists clan candidates and keeps every pooled element in candidates, so a click on one element
 * can clear the selection on all the others. Clicking an element opens extra space at its row in
 * the data source. Inviting raises onInviteUser and then unFocus, which clears all selections and
 * refreshes the data source, as scrolling also does.
 */
using System;
using System.Collections.Generic;
using Controls;
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan;
using UnityEngine;

public class CandidatesView: UserView<CandidateElement, GOClanCandidates>
{
	public List<CandidateElement> candidates = new List<CandidateElement>();

	public event Action<string> onInviteUser; 

	/// <summary>
	/// The as cast yields null when DataSource is not an ExtraDataSource of candidates, hence the
	/// null checks.
	/// </summary>
	ExtraDataSource<GOClanCandidates> _candidatesData 		{get { return DataSource as ExtraDataSource<GOClanCandidates>; } }

	public CandidatesView()
	{
	}

	public void unFocus()
	{
		foreach (var member in candidates)
		{
			member.unselectContext(string.Empty);
		}
		if (_candidatesData != null) _candidatesData.Update();
	}

	protected override void SetupPoolItem(CandidateElement item)
	{
		base.SetupPoolItem(item);
		candidates.Add(item);
		gameObject.SetActive(true);

		item.onItemClick += id =>
		{
			if (_candidatesData != null)
			{
				_candidatesData.ShowExtraSpace(_candidatesData.getIndexByUserCandidateId(id));
			}

			foreach (var chelement in candidates)
			{
				chelement.unselectContext(id);
			}
		};

		item.onInviteClick += id =>
		{
			if (onInviteUser != null)
			{
				onInviteUser(id);
			}

			unFocus();
		};

		item.onItemsUnfocus += unFocus;
	}

	protected override void setUpdateUsers(string userId, GOUserInfo userInfo)
	{
		var member =	candidates.Find(x => x.user_id == userId);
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
