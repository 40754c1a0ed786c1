/*
 * Makes rows by duplicating the template invite row and remembers each copy, so clearInvites can
 * destroy them all before a list is rebuilt; the template itself is not in the list and stays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI.Windows.Clan
{
	// Окно приглашений в кланы: строка-образец ClanInviteElement, копии которой заполняют список
	public class ClanInvitesWindow : GameplayWindow
	{
		[SerializeField] private ClanInviteElement _inviteItem;

		private readonly List<ClanInviteElement> _invites = new List<ClanInviteElement>();

		public ClanInviteElement dupeInviteItem()
		{
			var invite = GUIUtils.dupe(_inviteItem);
			_invites.Add(invite);
			return invite;
		}

		public void clearInvites()
		{
			_invites.ForEach(invite => Destroy(invite.gameObject));
			_invites.Clear();
		}
	}
}
