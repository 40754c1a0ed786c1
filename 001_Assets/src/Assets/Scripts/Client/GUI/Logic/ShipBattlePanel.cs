/*
 * Clan-war battle panel showing the friend and foe halves, clan details, ratings, player counts
 * and a countdown. setDefault styles the two halves and hides the clan logos and ratings until
 * updateData has filled them once; updateData restyles the halves and shows both clans.
 * updateTimer starts a GUI timer whose completion, or a negative time, ends in timerEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using Data.GameObjects.Clan;
using Data;
using Common;

namespace GameGUI
{
	public class ShipBattlePanel : MonoBehaviour
	{
		LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

		public Image leftPart;
		public Image rightPart;
		public Sprite attacker;
		public Sprite defender;
		public Text playersCount;
		public ClanInfoView friendClanInfo;
		public Image friendClanRatingIcon;
		public Text friendClanRating;
		public ClanInfoView foeClanInfo;
		public Image foeClanRatingIcon;
		public Text foeClanRating;
		public Text timer;
		public bool showWaitTimer;
		public bool mainPanel;

		/// <summary>
		/// Becomes true on the first updateData and is never reset, so later setDefault calls
		/// restyle the halves but leave clan details visible.
		/// </summary>
		private bool _isDataSet;

		public void setDefault(bool isPlayerAttacker)
		{
			leftPart.color = GUIConstant.settings.miscellaniosColors.clanWarFriendPanelColor;
			// The player's side is always on the left: when defending, the left half gets the
			// defender sprite and both halves rotate 180 degrees around Z.
			leftPart.sprite = isPlayerAttacker ? attacker : defender;
			leftPart.transform.localEulerAngles = new Vector3(0f, 0f, isPlayerAttacker ? 0 : 180);
			rightPart.color = GUIConstant.settings.miscellaniosColors.clanWarFoePanelColor;
			rightPart.sprite = isPlayerAttacker ? defender : attacker;
			rightPart.transform.localEulerAngles = new Vector3(0f, 0f, isPlayerAttacker ? 0 : 180);

			if (!_isDataSet)
			{
				friendClanInfo.setLogoVisible = false;
				foeClanInfo.setLogoVisible = false;
				foeClanRating.gameObject.SetActive(false);
				foeClanRatingIcon.gameObject.SetActive(false);
				friendClanRating.gameObject.SetActive(false);
				friendClanRatingIcon.gameObject.SetActive(false);
			}
		}

		public void updateData(bool isPlayerAttacker, GOClanInfo friendClan, GOClanInfo foeClan)
		{
			// Repeats the setDefault half styling so updateData works even if setDefault was never
			// called.
			leftPart.color = GUIConstant.settings.miscellaniosColors.clanWarFriendPanelColor;
			leftPart.sprite = isPlayerAttacker ? attacker : defender;
			leftPart.transform.localEulerAngles = new Vector3(0f, 0f, isPlayerAttacker ? 0 : 180);
			rightPart.color = GUIConstant.settings.miscellaniosColors.clanWarFoePanelColor;
			rightPart.sprite = isPlayerAttacker ? defender : attacker;
			rightPart.transform.localEulerAngles = new Vector3(0f, 0f, isPlayerAttacker ? 0 : 180);

			friendClanRating.gameObject.SetActive(true);
			friendClanRatingIcon.gameObject.SetActive(true);
			friendClanInfo.setLogoVisible = true;
			friendClanInfo.update(friendClan.id, friendClan.name, friendClan.avatar, friendClan.size, true);

			// Scores go through GUIUtils.formatNumber before display.
			friendClanRating.text = GUIUtils.formatNumber(friendClan.score);
			foeClanRating.gameObject.SetActive(true);
			foeClanRatingIcon.gameObject.SetActive(true);
			foeClanInfo.setLogoVisible = true;
			foeClanInfo.update(foeClan.id, foeClan.name, foeClan.avatar, foeClan.size, true);
			
            foeClanRating.text = GUIUtils.formatNumber(foeClan.score);

			_isDataSet = true;
		}

		public void updateTimer(int timeLeft)
		{
			// Zero still starts a timer; only negative values skip straight to timerEnd.
			if (timeLeft >= 0)
			{
				// The localized progress pattern has its placeholder filled with the remaining
				// span formatted by TimeFormatter.formatTimeLong.
				var timerSettings = GUITimerSettings.fromDuration(timer, timeLeft).apply(
					  span => string.Format(TheGame.ioc.getClass<ILocalization>().localizedOrKey("dialog/pvp_building/progress"), TimeFormatter.formatTimeLong(span))
					)
				;
				timerSettings.onComplete = timerEnd;
				_guiTimer.instance.createUpdateTimer(timerSettings);
			}
			else
			{
				timerEnd();
			}
		}

		private void timerEnd()
		{
			// Unity's overloaded == treats destroyed objects as null, so a timer finishing after
			// the Text is gone does nothing.
			if (timer == null || timer.gameObject == null)
			{
				return;
			}

			// Wait-timer panels swap to a waiting label; others hide the timer entirely.
			if (showWaitTimer)
			{
				timer.text = TheGame.ioc.getClass<ILocalization>().localizedOrKey("clans/clan_war/timer/waiting");
			}
			else
			{
				timer.gameObject.SetActive(false);
			}
		}

		public void updatePlayersCount(int attackers, int defenders)
		{
			// Attackers go first and defenders second, each wrapped in a rich-text color tag built
			// from a GUI constant; 12 and 9 give "12 / 9" in two colors.
			playersCount.text = string.Format("<color=#{2}>{0}</color> / <color=#{3}>{1}</color>", attackers, defenders, GUIUtils.colorToHex(GUIConstant.ColorInfo), GUIUtils.colorToHex(GUIConstant.ColorWarningAdditional));
		}
	}
}
