/*
 * Sends clan stash requests to the server and works out each rank's share of the stash from player
 * state. The "clan.stash" state handler only re-raises onClanStashUpdate, so listeners read the
 * new values through the getters. getClanStashSettings starts from the default limit for each rank
 * and then applies any saved salary settings. getMyStashReward multiplies the player's rank
 * fraction by the stash value and splits the result among members of that rank, unless a pending
 * salary record replaces it.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects.Clan;
using Data.Server;
using Data.Server.Clan;
using Game;
using Game.Auxiliary;
using Server;

namespace GameGUI.Windows.Clan
{
    public class ClanStashModel : ServerModel, IClanStashModel
    {
        private IPlayerState _playerState;
        
        public event Action onClanStashUpdate;
        public ClanStashModel(ILog log, IServer server, IPlayerState playerState) : base(log, server, false)
        {
            _playerState = playerState;
        }
        
        /// <summary>
        /// The server payload is ignored, and the event carries no data.
        /// </summary>
        [UserStateHandler("clan.stash")]
        public void clanStashUpdate(Dictionary<string, object> serverEvent)
        {
            onClanStashUpdate?.Invoke();
        }
        
        public void claimStash(Action onDone = null)
        {
            // The error callback does nothing, so onDone runs only on a successful reply.
            _server.sendMessage(new SMClaimStash(),
                (string command, Dictionary<string, object> message) =>
                {
                    onDone?.Invoke();
                },
                (string error) =>
                {
                },
                true);
        }
        
        public void editStash(float leader, float first_assistant, float officier, float member)
        {
            _server.sendMessage(new SMEditStashSetting(leader, first_assistant, officier, member));
        }
        
        public Dictionary<ClanMemberRank, float> getClanStashSettings()
        {
            // default
            Dictionary<ClanMemberRank, float> dict = new Dictionary<ClanMemberRank, float>();
            foreach (var item in ClanGOHelper.playerClanData.stash.limits)
            {
                // Enum.Parse throws ArgumentException for any key that does not match a
                // ClanMemberRank name.
                ClanMemberRank rank = (ClanMemberRank) Enum.Parse(typeof(ClanMemberRank), item.Key);
                dict.Add(rank, item.Value.@default);
            }

            // override
            var stash = _playerState.state.clan.stash;
            if (stash != null && stash.settings != null && stash.settings.salary != null)
            {
                foreach (var item in stash.settings.salary)
                {
                    ClanMemberRank rank = (ClanMemberRank) Enum.Parse(typeof(ClanMemberRank), item.Key);
                    // The indexer replaces the default, or adds a rank that has no entry in
                    // limits.
                    dict[rank] = item.Value;
                }
            }

            return dict;
        }

        public int getClanStashValue()
        {
            var stash = _playerState.state.clan.stash;
            return stash != null ? stash.value : 0;
        }

        public int getMyStashReward()
        {
            ClanMemberRank role = ClanGOHelper.getUserClanRole(_playerState.state.clan.id);
            int totalCount = ClanGOHelper.playerClanCount[role];
            var settings = getClanStashSettings();
            int value = getClanStashValue();
            // The float product is truncated to int before the integer division. For example, 0.25
            // × 999 = 249.75 becomes 249, and 249 / 2 officers gives 124.
            int reward = (int)(settings[role] * value) / totalCount;
            
            // check rewards
            RecompenseHelper recompense = isRewardAvalible();
            if (recompense != null)
            {
                // When a salary record exists, its clan_points replaces the computed share
                // entirely.
                reward = recompense.clan_points;
            }
            
            return reward;
        }
        
        /// <summary>
        /// Previews the player's share with proposed fractions that have not been saved. A rank
        /// outside the four cases keeps roleValue at 0, so the reward is 0.
        /// </summary>
        public int getMyStashReward(float leader, float first_assistant, float officier, float member)
        {
            ClanMemberRank role = ClanGOHelper.getUserClanRole(_playerState.state.clan.id);
            int totalCount = ClanGOHelper.playerClanCount[role];
            int value = getClanStashValue();
            float roleValue = 0f;
            switch (role)
            {
                case ClanMemberRank.clan_leader:
                    roleValue = leader;
                    break;
                case ClanMemberRank.clan_first_assistant:
                    roleValue = first_assistant;
                    break;
                case ClanMemberRank.clan_officer:
                    roleValue = officier;
                    break;
                case ClanMemberRank.clan_member:
                    roleValue = member;
                    break;
            }

            int reward = (int)(roleValue * value) / totalCount;
            return reward;
        }

        public RecompenseHelper isRewardAvalible()
        {
            var stash = _playerState.state.clan.stash;
            if (stash == null)
                return null;

            var salary = stash.salary;
            // A salary whose list is empty is treated as having no reward.
            if (salary == null || _playerState.state.clan.stash.salary.isListEmpty)
                return null;

            return salary;
        }
    }
}
