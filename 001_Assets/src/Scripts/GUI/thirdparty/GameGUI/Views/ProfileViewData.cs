using Data.GameObjects;
using Data.GameObjects.Clan;
using UnityEngine;

namespace GameGUI
{
	/// <summary>
	/// Что показывает ProfileView: игрок, его статус, клан, VIP и сила
	/// </summary>
	public class ProfileViewData
	{
		public long userId;
		public Sprite avatar;
		public string nickName;
		public Color nickNameColor;
		public ProfileStatus status;
		public long last_online;
		public bool locked;
		/// <summary>
		/// clanId and clanName describe the player's clan, and rank is the player's place in that
		/// clan.
		/// </summary>
		public string clanId;
		public string clanName;
		public bool showClan_tag;
		public ClanMemberRank rank;
		/// <summary>Уровни VIP: [коллекция, платежи]</summary>
		public int[] vipStatusLevels;
		public bool showVIP;
		public int power;
	}
}
