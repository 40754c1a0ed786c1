/*
 * Fills one row of the clan log with one entry, using one of three layouts: rating, stash or
 * member event. The layout is chosen from the entry's logFilter, which the log window sets on each
 * entry before it hands the list over. The rating and stash layouts show an up or down arrow label
 * for the change and a caption from formatName. The member layout shows the user and a coloured
 * action label. Finally, the logo that matches the entry type is switched on.
 */
using Data.GameObjects.Clan;
using Game.Auxiliary;
using GameGUI.Windows.Clan.Ladder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class ClanLogElement : ClanPersonElement<GOClanLog>
	{
	    [SerializeField] private GameObject userInfo;
        [SerializeField]private GameObject eventInfo;
        [SerializeField] private TextMeshProUGUI info;
        [SerializeField] private GameObject eventLogo;
        [SerializeField] private GameObject bossLogo;
        [SerializeField] private GameObject seasonLogo;
        [SerializeField] private ClanIconItem clanLogo;
	    [SerializeField] private GameObject stashLogo;
		[SerializeField] private Text eventName;
		[SerializeField] private TextMeshProUGUI additional_description;
		[SerializeField] private TextMeshProUGUI up;
		[SerializeField] private TextMeshProUGUI down;
		[SerializeField] private TextMeshProUGUI clanRating;
		[SerializeField] private RewardPanel stashData;

        /// <summary>
        /// The base class is called first. The branch on logFilter then picks the layout, and the
        /// logo is set from the entry type afterwards. The logo does not depend on the filter, so
        /// an event entry shows the same logo in both the rating and stash lists.
        /// </summary>
        public override void SetData(GOClanLog data)
        {
			base.SetData(data);
			if (data.logFilter == ClanLogFilter.clan_event_log)
			{
                clanRatingInfo(data);
			}
			else if (data.logFilter == ClanLogFilter.clan_stash_log)
			{
                clanStashInfo(data);
			}
			else
			{
                membersDataInfo(data);
			}
            changeLogoVisible(data.type);
        }

        /// <summary>
        /// The sign of rating_change decides which arrow label is shown. For example, -15 turns on
        /// the down label, and it shows the value made positive (15) through formatNumber.
        /// </summary>
        private void clanRatingInfo(GOClanLog data)
        {
            clanRating.text = GUIUtils.formatNumber(data.clanRating);
            clanRating.gameObject.SetActive(true);
            eventInfo.SetActive(true);
            if (data.rating_change > 0)
            {
                up.gameObject.SetActive(true);
                down.gameObject.SetActive(false);
                up.text = GUIUtils.formatNumber(data.rating_change);
            }
            else if (data.rating_change < 0)
            {
                down.gameObject.SetActive(true);
                up.gameObject.SetActive(false);
                down.text = GUIUtils.formatNumber(-1 * data.rating_change);
            }
            // A season-end entry shows no rating figure or arrows, even if it carries a change, so
            // these are hidden after the sign check has run.
            if (data.type == ClanLogType.season_finish)
            {
                down.gameObject.SetActive(false);
                up.gameObject.SetActive(false);
                clanRating.gameObject.SetActive(false);
            }
            // formatName uses eventName as scratch space for the translated template, so its
            // result is written back to the same label here.
            eventName.text = formatName(data);
        }

        /// <summary>
        /// Same arrow logic as the rating layout, but driven by stash_change. The current stash
        /// total is shown through the reward panel as clan points rather than as plain text.
        /// </summary>
        private void clanStashInfo(GOClanLog data)
        {
            clanRating.gameObject.SetActive(false);
            stashData.gameObject.SetActive(true);
            // The callback recolours the panel's extra text on each reward item it builds, so
            // stash amounts use the action colour.
            stashData.setRewards(new RecompenseHelper() { clan_points = data.stash },item => { 
                item.additionalTextColor = GUIConstant.ColorAction;
            });
            eventInfo.SetActive(true);
            if (data.stash_change > 0)
            {
                up.gameObject.SetActive(true);
                down.gameObject.SetActive(false);
                up.text = GUIUtils.formatNumber(data.stash_change);
            }
            else if (data.stash_change < 0)
            {
                down.gameObject.SetActive(true);
                up.gameObject.SetActive(false);
                down.text = GUIUtils.formatNumber(-1 * data.stash_change);
            }
            eventName.text = formatName(data);
        }

        /// <summary>
        /// Member entries hide the rating figure and the event caption and show the user row
        /// instead. The text label is a localisation key chosen from the entry type.
        /// </summary>
        private void membersDataInfo(GOClanLog data)
        {
            clanRating.gameObject.SetActive(false);
            userInfo.SetActive(true);
            setUserInfo(data.memberInfo.user);
            eventName.gameObject.SetActive(false);
            var labelLocalized = string.Empty;
            switch (data.type)
            {
                case ClanLogType.kick:
                    labelLocalized = "kick";
                    break;
                case ClanLogType.leave:
                    labelLocalized = "leave";
                    break;
                case ClanLogType.join:
                    labelLocalized = "join";
                    break;
                // For promote and reduce, the key comes from the member's rank as stored in the
                // entry. A promotion to clan_leader gives "promote_to_leader", and any rank other
                // than leader or first assistant falls through to "promote_to_officer".
                case ClanLogType.promote:
                    labelLocalized = data.memberInfo.memberInfo.rank == ClanMemberRank.clan_leader ? "promote_to_leader" :
                        data.memberInfo.memberInfo.rank == ClanMemberRank.clan_first_assistant ? "promote_to_assistant" : "promote_to_officer";
                    break;
                case ClanLogType.reduce:
                    labelLocalized = data.memberInfo.memberInfo.rank == ClanMemberRank.clan_first_assistant ? "demote_to_assistant" :
                        data.memberInfo.memberInfo.rank == ClanMemberRank.clan_officer ? "demote_to_officer" : "demote_to_member";
                    break;
            }
            // Types not handled by the switch leave the key as an empty string.
            guiLocalized.translate(labelLocalized, info);
            // Join and promote are coloured as positive actions. Every other member type, such as
            // kick, leave or reduce, uses the warning colour.
            if (data.type == ClanLogType.promote || data.type == ClanLogType.join)
            {
                info.color = GUIConstant.ColorAction;
            }
            else
            {
                info.color = GUIConstant.ColorWarningAdditional;
            }
        }

        /// <summary>
        /// Builds the caption for rating and stash rows. For most types it translates a template
        /// into eventName and then uses that label's text as the format string. For example, an
        /// event with range 3 translates "event_victory" and formats it with the event name and 3.
        /// Types without a case return an empty string. The extra description is hidden at the
        /// start and shown only for war_finish and season_finish.
        /// </summary>
        private string formatName(GOClanLog data)
        {
			var name = string.Empty;
            additional_description.gameObject.SetActive(false);
            switch (data.type)
            {
                case ClanLogType.@event:
                    // A positive range counts as a victory, and only the victory template receives
                    // the range as a second argument.
                    if (data.range > 0)
                    {
                        guiLocalized.translate("event_victory", eventName);
                        name = string.Format(eventName.text, data.eventName, data.range);
                    }
                    else
                    {
                        guiLocalized.translate("event_defeat", eventName);
                        name = string.Format(eventName.text, data.eventName);
                    }
                    break;

                case ClanLogType.boss:
                    guiLocalized.translate(data.range > 0 ? "boss_victory" : "boss_defeat", eventName);
                    name = string.Format(eventName.text, data.eventName);
                    break;
                case ClanLogType.salary:
                    guiLocalized.translate("salary_up", eventName);
                    name = string.Format(eventName.text, data.eventName);
                    break;
                // A finished war shows the enemy clan's avatar and uses its raw name as the
                // caption, with no template. The win or loss text goes into the extra description
                // instead.
                case ClanLogType.war_finish:
					clanLogo.updateAvatar(data.enemyClan.avatar);
					name = data.enemyClan.name;
                    additional_description.gameObject.SetActive(true);
                    if (!data.isVictory)
					    guiLocalized.translate("win", additional_description);
                    else
					    guiLocalized.translate("looser", additional_description);
					break;
                case ClanLogType.war_start:
					guiLocalized.translate("war_start", eventName);
					name = string.Format(eventName.text, data.eventName);
					break;
                // A season end uses a different template per filter. Only the stash version is
                // formatted, with the clan's place. In both versions the extra description is
                // shown but cleared to empty.
                case ClanLogType.season_finish:
                    additional_description.gameObject.SetActive(true);
                    if (data.logFilter == ClanLogFilter.clan_event_log)
                    {
                        guiLocalized.translate("log_rating_season_end", eventName);
                        name = eventName.text;
                        additional_description.text = string.Empty;
                    }
                    if (data.logFilter == ClanLogFilter.clan_stash_log)
                    {
                        guiLocalized.translate("log_stash_season_end", eventName);
                        name = string.Format(eventName.text, data.place);
                        additional_description.text = string.Empty;
                    }
                    break;
                default:
                    break;
            }
            return name;
        }

        /// <summary>
        /// Each logo is set from a comparison, so at most one is active. Salary and war_start share
        /// the stash logo, and member event types leave every logo off.
        /// </summary>
        private void changeLogoVisible(ClanLogType type)
        {
            stashLogo.SetActive(type == ClanLogType.salary || type == ClanLogType.war_start);
            clanLogo.gameObject.SetActive(type == ClanLogType.war_finish);
            bossLogo.SetActive(type == ClanLogType.boss);
            eventLogo.SetActive(type == ClanLogType.@event);
            seasonLogo.SetActive(type == ClanLogType.season_finish);
        }
	}
}
