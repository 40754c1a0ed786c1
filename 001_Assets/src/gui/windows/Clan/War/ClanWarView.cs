/*
 * Creates scoreboard rows for clan-war members. Each new item is parented under the list, given
 * the context callbacks and the local player's id, and tracked in userElements.
 */
using Common;
using UnityEngine;

namespace GameGUI.Windows.Clan.War
{
	public class ClanWarView : UserView<ClanWarMemberItem, ClanWarMemberInfo>
	{
		private bool _isPlayerAdminRole;

		public override ICarouselItem<ClanWarMemberInfo> Create(RectTransform parent)
		{
			var item = GameObjectExtensions.InstantiateInParent<ClanWarMemberItem>(userPrefab.gameObject, parent, false);
			item.SetEnvironment(activateContext, deactivateLastContext, _playerState.instance.id);
			userElements.Add(item);
			return item;
		}
	}
}
