/*
 * Extension methods that turn a tournament's active user data into UserWrapper rows. Each row
 * carries the user id, whether it is the local player, whether it sits one place above that
 * player, the raw user data, and the reward for its place.
 */
using System.Collections.Generic;

using Data.GameObjects.Tournament;

using Common;

namespace GameGUI.Windows.Tournament
{
	public static class TournamentPlacesExtension
	{
		/// <summary>
		/// Returns null when any level of the data is missing or the id is absent, instead of
		/// throwing.
		/// </summary>
		public static GOTournamentUser userById(this GOTournamentAllData data, string id)
		{
			GOTournamentUser user = null;
			if (data != null && data.active != null && data.active.users != null)
				data.active.users.TryGetValue(id, out user);

			return user;
		}

		public static UserWrapper userWrapped(this GOTournamentAllData data, string selfId, string userId)
		{
			// Unlike usersWrapped, data itself must not be null here, and the wrapper never
			// carries a place change.
			if (data.active == null || data.active.users == null)
				return null;

			var self = data.userById(selfId);
			if (self == null)
				return null;

			var user = data.userById(userId);
			if (user == null)
				return null;

			var userPlace = user.place;
			var isSelf = userId == selfId;
			data.active.rewards.parsed.TryGetValue(userPlace, out var recompense);
			// userPlace == self.place - 1 flags the user directly ahead: with the player at place
			// 5, only the user at place 4 is flagged. recompense stays at its default when rewards
			// has no entry for that place.
			return new UserWrapper(null, userId, isSelf, userPlace == self.place - 1, user, recompense);	
		}

		public static List<UserWrapper> usersWrapped(this GOTournamentAllData data, string selfId, int? selfPlaceChange = null)
		{
			var list = new List<UserWrapper>();
			if (data == null || data.active == null || data.active.users == null)
				return list;

			var self = data.userById(selfId);
			if (self == null)
				return list;

			foreach (var userPair in data.active.users)
			{
				var userId = userPair.Key;
				var userPlace = userPair.Value.place;
				var isSelf = userId == selfId;
				data.active.rewards.parsed.TryGetValue(userPlace, out var recompense);
				// Only the player's own row gets selfPlaceChange; every other row gets null.
				list.Add(new UserWrapper(isSelf ? selfPlaceChange : null, userId, isSelf, userPlace == self.place - 1,  userPair.Value, recompense));
			}

			return list;
		}
	}
}
