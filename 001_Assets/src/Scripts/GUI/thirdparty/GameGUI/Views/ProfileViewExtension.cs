/*
 * Fills a ProfileView from the users library. update shows a placeholder and requests the user. It
 * also stores the pending callback and id on the view, so that a later call or the view's
 * destruction can cancel the request. updateView turns a received GOUserInfo into ProfileViewData
 * and passes it to view.update.
 */
using System;
using Core;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using GameGUI.Windows.Profile;

namespace GameGUI
{
	public static class ProfileViewExtension
	{
		public static void update(this ProfileView view, string userId, string activityId = null, bool strongUpdate = false)
		{
			IUsersLibrary instance = TheGame.ioc.getClass<IUsersLibrary>();
			// A request still pending from an earlier call is cancelled so its late answer can't
			// overwrite the new user.
			if (view != null && !string.IsNullOrEmpty(view.waitedUserId) && view.waitedAction != null)
			{
				instance.removeRequest(view.waitedAction, view.waitedUserId);
			}
			if (view != null)
			{
				view.setEmpty();
			}
			// On arrival the pending markers are cleared first, which also stops the destroy
			// handler from cancelling an already answered request.
			Action<GOUserInfoWrapper> action = delegate(GOUserInfoWrapper user)
			{
				if (user != null && view != null)
				{
					view.waitedUserId = string.Empty;
					view.waitedAction = null;
					updateView(view, userId, user.data);
				}
			};
			instance.getUsers(action, activityId, false, strongUpdate, userId);
			if (view != null)
			{
				view.waitedAction = action;
				view.waitedUserId = userId;
				// Cancels the request if the view is destroyed while still waiting.
				view.onDestroyed += delegate
				{
					if (view != null && !string.IsNullOrEmpty(view.waitedUserId) && view.waitedAction != null)
					{
						instance.removeRequest(view.waitedAction, userId);
					}
				};
			}
		}

		public static void updateView(this ProfileView view, string userId, GOUserInfo user)
		{
			if (!(view == null))
			{
				IUsersLibrary usersLibrary = TheGame.ioc.getClass<IUsersLibrary>();
				string id = TheGame.ioc.getClass<IPlayerState>().id;
				string avatarId = TheGame.ioc.getClass<IProfileModel>().avatarIdToImageId(user.avatar);
				bool isMyProfile = userId == id;
				string clanId = ((user.clan == null) ? null : user.clan.id);
				string clanName = ((user.clan == null) ? null : user.clan.name);
				GOVIPStatus vip_status = user.vip_status;
				ClanMemberRank rank = ClanMemberRank.none;
				if (user.clan != null && user.clan.members != null && user.clan.members.ContainsKey(userId))
				{
					rank = user.clan.members[userId].rank;
				}
				ProfileViewData data = new ProfileViewData();
				// userId must be a numeric string, since long.Parse throws otherwise.
				data.userId = long.Parse(userId);
				data.avatar = GUIConstant.getAvatar(avatarId);
				data.nickName = user.name;
				data.status = usersLibrary.getUserOnlineStatus(userId);
				data.last_online = user.last_online;
				// The local player's own name gets a separate color.
				data.nickNameColor = ((!isMyProfile) ? GUIConstant.settings.profileColors.profileNameColor : GUIConstant.settings.profileColors.myProfileNameColor);
				data.locked = user.locked;
				data.clanId = clanId;
				data.clanName = clanName;
				data.showClan_tag = user.show_clan_tag;
				// Levels are stored as collection then payments, the index order
				// ProfileViewVIPStatus.update reads them in; a missing VIP status gives null,
				// which shows no ribbons.
				data.vipStatusLevels = ((vip_status == null) ? null : new int[2]
				{
					vip_status.collection,
					vip_status.payments
				});
				data.showVIP = user.show_vip;
				data.rank = rank;
				data.power = user.power;
				view.update(data);
			}
		}
	}
}
