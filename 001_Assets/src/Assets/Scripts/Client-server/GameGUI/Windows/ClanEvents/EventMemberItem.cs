/*
 * Fills one row of a clan event ranking from an EventMemberInfo: the member's identity, formatted
 * position, points with a localized label, and their clan-point reward. The base class receives
 * the data first, and then this class adds the identity and the text fields.
 */
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class EventMemberItem : ClanPersonElement<EventMemberInfo>
    {
        [SerializeField]
        private Text _position;
        [SerializeField]
        private Text _points;

        [SerializeField]
        private RewardPanel _reward;

        public override void SetData(EventMemberInfo data)
        {
            base.SetData(data);
            IPlayerState playerState = TheGame.ioc.getClass<IPlayerState>();
            GOUserInfoWrapper userInfo = data.member.user;

            id = data.userId;
            // The full user record is used only when it exists and belongs to the current player's
            // clan. Otherwise the row is built from the bare user id and the membership flag.
            if(userInfo == null || userInfo.data.clan.id != playerState.state.clan.id)
            {
                setUserInfo(id, isClanMember: data.isClanMember);
            }
            else
            {
                setUserInfo(userInfo);
            }
            setCustomback();

            _position.text = Common.PositionFormatter.FormatPosition(data.position);
            _points.text = string.Format("{0} {1}", GUIUtils.formatNumber(data.points), TheGame.ioc.getClass<Data.ILocalization>().localizedOrKey(data.pointsLoc));
            _reward.setRewards(new Game.Auxiliary.RecompenseHelper() { clan_points = data.reward });
        }
    }
}
