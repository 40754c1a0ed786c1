/*
 * Builds and shows a clan-war scoreboard. ClanWarStatPresenter.init records the foe clan id, loads
 * the window and fills _clanWarMembers from the war model's per-player data. It then passes the
 * timer, both clans, the member list and the counts to ClanWarStatWindow, which forwards them to
 * its battle panel and member list view. Each member row knows whether the player is in the local
 * player's clan or the foe clan, along with their rank, points and battle state.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan.War;

namespace GameGUI.Windows
{
	public class ClanWarMemberInfo
	{
		public bool isOurClan;
		public bool isFoeClan;
		public string playerId;
		public GOUserInfoWrapper user;
		public int position;
		public int points;
		/// <summary>
		/// Enum order matters: the scoreboard sorts by it ascending, so in_battle ranks before
		/// alive, which ranks before destroyed.
		/// </summary>
		public MemberState state;

		public enum MemberState
		{
			in_battle,
			alive,
			destroyed
		}
	}

	public class ClanWarStatPresenter
	{
		private readonly Core.IEventDispatcher _eventDispatcher;
		private readonly Data.ILocalization _localization;
		private readonly IGUIManager _guiManager;
		private readonly Clan.IClanModel _clanModel;
		private readonly Game.Clan.ClanWar.IClanWarModel _clanWarModel;
		private readonly Game.IPlayerState _playerState;
		private readonly IUsersLibrary _usersLibrary;
		private readonly List<ClanWarMemberInfo> _clanWarMembers = new List<ClanWarMemberInfo>();

		private ClanWarStatWindow _view;
		/// <summary>
		/// Set in init before update runs, because update compares each player's clan id against
		/// it.
		/// </summary>
		private string _foeClanId;

		public ClanWarStatPresenter(IGUIManager guiManager, Game.Clan.ClanWar.IClanWarModel clanWarModel, Game.IPlayerState playerState, IUsersLibrary usersLibrary)
		{
			_guiManager = guiManager;
			_clanWarModel = clanWarModel;
			_playerState = playerState;
			_usersLibrary = usersLibrary;
		}

		public void init(bool isPlayerAttacker, GOClanInfo friendClan, GOClanInfo foeClan, int timeLeft, int friendCount, int foeCount)
		{
			_foeClanId = foeClan.id;
			_view = _guiManager.loadWindow<ClanWarStatWindow>();
			_view.onClosed += onClosing;
			// Runs before setMembersModel, so the list handed to the view is already filled and
			// ranked.
			update();
			_view.setData(isPlayerAttacker, friendClan, foeClan, timeLeft);
			_view.setMembersModel(_clanWarMembers);
			_view.setCounts(friendCount, foeCount);
			_view.show();
		}

		private void onClosing(IGUIView closed)
		{
		}

		private void update()
        {
            // Entries are keyed by user id, and each key is looked up in the users library for
            // clan and name data.
            var users = _clanWarModel.getPlayersData();
            var sortedUsersData = new List<ClanWarMemberInfo>();
            foreach (var item in users)
            {
                sortedUsersData.Add(new ClanWarMemberInfo
                {
                    isOurClan = _usersLibrary.users.users_info[item.Key].clan.id == _playerState.state.clan.id,
                    isFoeClan = _usersLibrary.users.users_info[item.Key].clan.id == _foeClanId,
                    playerId = _playerState.id,
                    user = new GOUserInfoWrapper
                    {
                        id = item.Key,
                        data = _usersLibrary.users.users_info[item.Key]
                    },
                    points = item.Value.victory,
                    state = item.Value.live == 0 ? ClanWarMemberInfo.MemberState.destroyed : item.Value.on_battle == 1 ? ClanWarMemberInfo.MemberState.in_battle : ClanWarMemberInfo.MemberState.alive
                });
            }

            // Ranking is highest points first, then by state, then by name. For example, two
            // players on 5 points, one in battle and one alive, get positions 1 and 2 in that
            // order.
            sortedUsersData = sortedUsersData
			.OrderByDescending(user => user.points)
			.ThenBy(user => user.state)
			.ThenBy(user => user.user.data.name)
			.ToList();
			
			for (var i = 0; i < sortedUsersData.Count; i++)
			{
				var memberInfo = sortedUsersData[i];
				// Positions are 1-based and follow the sorted order.
				memberInfo.position = i + 1;
                _clanWarMembers.Add(memberInfo);
            }
        }
	}

	public class ClanWarStatWindow : GUIDialog
	{
		[UnityEngine.SerializeField] private ShipBattlePanel _battlePanel;
		[UnityEngine.SerializeField] private ClanWarView _members;

		public void setData(bool isPlayerAttacker, GOClanInfo friendClan, GOClanInfo foeClan, int timeLeft)
		{
			_battlePanel.updateTimer(timeLeft);
			_battlePanel.updateData(isPlayerAttacker, friendClan, foeClan);
		}

		public void setCounts(int friendCount, int foeCount)
		{
			_battlePanel.updatePlayersCount(friendCount, foeCount);
		}

		public void setMembersModel(List<ClanWarMemberInfo> clanWarMembers)
		{
			_members.setDataSource(clanWarMembers);
		}
	}
}
