/*
 * Fills one row of a clan-war member list from a ClanWarMemberInfo. It tints the background and
 * profile border by the member's side and shows their position, ship points and a localized state
 * label. Awake records the background's starting color so that Clear, run when the row is emptied
 * for reuse, can restore it and drop the custom profile color set for foes.
 */
using Data;
using Data.GameObjects.Clan;
using GameGUI.Windows.Clan;
using Common;
using Core;
using Data.GameObjects;
using Data.Settings;
using GameGUI.Carousel;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class ClanWarMemberItem : ClanPersonElement<ClanWarMemberInfo>
    {
        [SerializeField]
        private Text _position;
        [SerializeField]
        private Text _points;
        [SerializeField]
        private Text _state;

        private Color _backImgOrgColor;

        private const string ShipsPointsLoc = "dialog/event/count/ships";

        protected override void Awake()
        {
            base.Awake();
            // Stored once so Clear can undo the enemy background tint that SetData applies.
            _backImgOrgColor = backImg.color;
        }

        public override void SetData(ClanWarMemberInfo data)
        {
            base.SetData(data);
            SetEnvironment(data.playerId);
            id = data.user.id;
            isMyClan = data.isOurClan;

            // Own-clan members and anyone not flagged as foe get the normal background. Only rows
            // with isFoeClan true and isOurClan false get the enemy color and the warning border;
            // for example isOurClan=false with isFoeClan=true gives enemy styling.
            if (isMyClan || !data.isFoeClan)
            {
                setCustomback();
            }
            else
            {
                backImg.color = GUIConstant.settings.listColors.BackListEnemy;
                setCustomProfileBorder(GUIConstant.ColorWarningAdditional);
            }

            setUserInfo(data.user);
            _position.text = PositionFormatter.FormatPosition(data.position);
            _points.text = $"{data.points} {TheGame.ioc.getClass<ILocalization>(false).localizedOrKey(ShipsPointsLoc)}";
            // The key is built from the state enum's name, so each MemberState needs an entry
            // under clans/clan_war/statistics/status.
            _state.text = TheGame.ioc.getClass<ILocalization>(false).localizedOrKey($"clans/clan_war/statistics/status/{data.state}");

            // Both branches set a color because a reused row may still hold the warning color from
            // a destroyed member.
            if (data.state == ClanWarMemberInfo.MemberState.destroyed)
            {
                _state.color = GUIConstant.ColorWarningAdditional;
            }
            else
            {
                _state.color = Color.white;
            }
        }

        public override void Clear()
        {
            base.Clear();
            profileView.resetCustomColor();

            backImg.color = _backImgOrgColor;
        }
    }
}
