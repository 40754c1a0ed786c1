/*
 * Supplies game profile data from the server to the GUI and is registered in the IoC container as
 * IProfileModel. Requests go through the UserInfoLoader base: sendId asks the server for a batch
 * of ids, and the get_game_profile handler merges the reply into the GOProfiles cache. That
 * handler then completes pending requests whose ids are loaded, and getInfoData hands back the
 * cached entry. Nickname, avatar and profile settings changes are sent as server messages and
 * reload the player's own user data when answered. Push settings changes are only sent. The model
 * also groups the avatar library into wardrobe groups with availability taken from player state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data;
using Data.GameObjects;
using Data.Server;
using Data.Server.Game;
using Game;
using Game.Avatar;
using GameGUI.Windows;
using Server;
using Server.Auxiliary;

namespace GameGUI.Windows.Profile
{
	public class ProfileModelReg : Core.IServiceInitializer
	{
		public void registerServices(Core.IIoC ioc)
		{
			ioc.register<IProfileModel, ProfileModel>();
		}
	}

	public class GOProfiles
	{
		/// <summary>
		/// Cache keyed by user id; updateUserStatus removes and refills the entries for the players
		/// in each reply.
		/// </summary>
		public Dictionary<string, ProfileDetailed> user_game_profile = new Dictionary<string, ProfileDetailed>();
	}

	public class ProfileModel : UserInfoLoader<ProfileDetailed>, IProfileModel
	{
		public const string ChatUnavalibleBlockedReason = "in_your_blacklist";
		public const string ChatUnavalibleYouBlockedReason = "you_on_blacklist";

		public const string ChatLimitYourBlockedReason = "your_limit_private_room";
		public const string ChatLimitPlayerBlockedReason = "limit_private_room";

		public const string ChatLimitYourLevelReason = "your_level";
		public const string ChatLimitPlayerLevelReason = "level";

		public const string ChatServerInActiveReason = "chat_unavailable";

		private const string LogTag = "ProfileModel";

		private readonly IPlayerState _playerState;
		private readonly IClientWithUI _clientWithUI;
		private readonly ISimpleLibrary<AvatarTemplate> _avatarLibrary;

		private GOProfiles _profiles = new GOProfiles();

		public event Action onProfileUpdated;

		public Dictionary<string, List<AvatarWrapper>> avatars { get { return getAvatars(); } }

		public ProfileModel(ILog log, IServer server, IClientWithUI clientWithUI, IPlayerState playerState, 
				ISimpleLibrary<AvatarTemplate> avatarLibrary, IScheduler scheduler) : base(log, server, scheduler)
		{
			_playerState = playerState;
			_clientWithUI = clientWithUI;
			_avatarLibrary = avatarLibrary;

			stateChangeTrack("game_profile", onProfileStateChanged); // the player's id is known only after sign-in
		}

		/// <summary>
		/// True for the private room limit on either side.
		/// </summary>
		public static bool isChatBlockReasonRoomCountLimit(string reason)
		{
			return reason == ChatLimitYourBlockedReason || reason == ChatLimitPlayerBlockedReason;
		}

		/// <summary>
		/// Counts the server's chat-unavailable reason together with both level reasons.
		/// </summary>
		public static bool isChatBlockReasonLevelReason(string reason)
		{
			return reason == ChatLimitYourLevelReason || reason == ChatLimitPlayerLevelReason || reason == ChatServerInActiveReason;
		}

		public override void Dispose()
		{
			// Drops the state subscription made in the constructor before the base is disposed.
			stateChangeTrackCancel("game_profile", onProfileStateChanged);

			base.Dispose();
		}

		public void get(string userId, Action<ProfileDetailed> onReady)
		{
			_log.LogFormat(LogTag, "asking profile info for '{0}'", userId);
			getData(onReady, RequestingInfoData.RequestingInfoTypes.UserProfile, true, userId);
		}

		public void removeProfileRequest(string userId, Action<ProfileDetailed> onReady)
		{
			// Takes the same callback passed to get, so that request can be cancelled.
			removeRequest(onReady, userId);
		}

		public void setNickname(string name, Action onDone, Action<string> onError)
		{
			// On an answer the caller is notified first, then the player's own user data is
			// reloaded; onError is handed to the client as it is.
			_clientWithUI.sendWithUIBlock(new SMChangeName(name), (id, answer) =>
			{
				onDone();
				updateUserInfo();
			}, onError, false);
		}

		public void setAvatar(string avatarImage, Action onDone, Action<string> onError)
		{
			// The server takes an avatar key rather than an image id. When no library entry has
			// this image, nothing is sent and neither onDone nor onError is called.
			string key = imageIdToAvatarId(avatarImage); 

			if (String.IsNullOrEmpty(key))
				return;

			_clientWithUI.sendWithUIBlock(new SMChangeAvatar(key), (id, answer) =>
			{
				onDone();
				updateUserInfo();
			}, onError, false);
		}

		public void setProfileSettings(bool profileVisible, bool searchLocked, bool showClanTag, bool showVIP, string locale)
		{
			_server.sendMessage(new SMChangeProfileSettings(profileVisible, searchLocked, showClanTag, showVIP, locale), (answer) => updateUserInfo());
		}

		public void setPushSettings(bool nightBlock, bool disable)
		{
			// The answer is ignored and no reload follows.
			_server.sendMessage(new SMPushNotificationEditSettings(nightBlock, disable), (answer) => {});
		}

		public string avatarIdToImageId(string avatarId)
		{
			// Returns null for an unknown avatar id.
			var value = _avatarLibrary.itemById(avatarId);
			return value == null ? null : value.image_id;
		}

		public string imageIdToAvatarId(string imageId)
		{
			string key;
			_avatarLibrary.find(pair => pair.image_id == imageId, out key);
			return key;
		}

		/// <summary>
		/// Groups every library entry by its group field in library key order and marks it
		/// available when the player state lists its key; the dictionary is rebuilt on each read of
		/// avatars.
		/// </summary>
		private Dictionary<string, List<AvatarWrapper>> getAvatars()
		{
			var groups = new Dictionary<string, List<AvatarWrapper>>();

			var library = _avatarLibrary.keys;
			var available = _playerState.state.avatar.available.Keys.ToList();

			_log.LogFormat(LogTag, "available avatars: {0}", available.enumerableToString());

			for (int i = 0; i < library.Count; i++)
			{
				var key = library[i];
				var value = _avatarLibrary.itemById(key);

				List<AvatarWrapper> wardrobeGroup;
				if (!groups.TryGetValue(value.group, out wardrobeGroup))
				{
					wardrobeGroup = new List<AvatarWrapper>();
					groups.Add(value.group, wardrobeGroup);
				}

				wardrobeGroup.Add(new AvatarWrapper(key, available.Contains(key), value));
			}

			return groups;
		}

		private void onProfileStateChanged(string command, Dictionary<string, object> message)
		{
			// player may be updated
			if (message.Keys.Any(key => key.getFieldName() == _playerState.id) && onProfileUpdated != null) onProfileUpdated();
		}

		private void updateUserInfo()
		{
			TheGame.ioc.getClass<IUsersLibrary>().getUsers(false, true, _playerState.id);
		}

		#region InfoDataHolder

		protected override void sendId(RequestingInfoData requestedInfoData, List<string> infoIds)
		{
			// All requested ids go out in one message; requestedInfoData is not used here.
			_server.sendMessage(new SMGetGameProfile(infoIds));
		}

		[ServerMessageHandler("get_game_profile")]
		public void updateUserStatus(Dictionary<string, object> serverEvent)
		{
			// Every player present in the reply loses its cached entry before mergeData fills the
			// cache from the reply.
			var players = serverEvent.firstByPath("user_game_profile", true) as Dictionary<string, object>;
			foreach (var player in players)
				_profiles.user_game_profile.Remove(player.Key);

			List<string> ids;
			mergeData(_profiles, serverEvent, out ids);

			// Walks backwards so RemoveAt cannot shift requests not yet checked; each request that
			// checkInfoIsLoaded reports as loaded is completed and dropped.
			for (int i = _infoRequests.Count - 1; i >= 0; i--)
			{
				var loaded = checkInfoIsLoaded(_infoRequests[i], ids);
				if (!loaded)
					continue;

				executeOnComplete(_infoRequests[i]);
				_infoRequests.RemoveAt(i);
			}
		}

		protected override ProfileDetailed getInfoData(params string[] ids)
		{
			// Looks up only the first id, which must be cached because the dictionary indexer
			// throws otherwise.
			return _profiles.user_game_profile[ids[0]];
		}

		#endregion
	}
}
