/*
 * Shows the clan-war attack dialog, where the player uses a slider to pick a preparation time
 * between the war data's minimum and maximum, and sees the attack cost that time implies. Start
 * wires the slider, cancel and attack buttons. init must then supply the war data, both stashes
 * and both ratings. It fills the reward panels and runs the slider handler once, which sets
 * _currentTime and the cost. When the attack is confirmed, onClanWarStart receives the chosen
 * time, after an extra warning when the protection flag is set.
 */
using Common;
using Game.Clan.ClanWar;
using Helpers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GameGUI.Windows.Clan
{
	public class ClanWarStartWindow : GUIDialog
	{
		[SerializeField] private TextMeshProUGUI startTime;
		[SerializeField] private TextMeshProUGUI subName;
		[SerializeField] private RectTransform headBackRect;
		[SerializeField] private Image backImg;
		[SerializeField] private Slider startSlider;
        [SerializeField] private CurrencyItem startPrice;
        [SerializeField] private RewardPanel stashAmount;
		[SerializeField] private RewardPanel stashFightFor;
		[SerializeField] private RewardPanel myClanStash;
        [SerializeField] private RewardPanel ratingOnWin;
        [SerializeField] private RewardPanel ratingOnLoose;
		[SerializeField] private Button cancelButton;
		[SerializeField] private PayElement attackButton;
		[SerializeField] private GUILocalized guiLocalized;

        /// <summary>
        /// Action called on Click attack button. Action param is preparing time.
        /// </summary>
        public event System.Action<int> onClanWarStart;

		/// <summary>
		/// Cost and rating coefficients; startSliderChange reads the prepared-time range from here,
		/// so init must run before the slider is used.
		/// </summary>
		private ClanSettings.ClanWarData _warData;
		private int _targetClanStash;
		/// <summary>
		/// Preparation time in seconds last chosen on the slider; this is the value passed to
		/// onClanWarStart.
		/// </summary>
		private int _currentTime;
		private bool _isPreventBornCooldown;

		private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();


		protected override void Start()
		{
			base.Start();

            // note: clan attack interface
            backImg.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Stash", "Stash_bkg");
			startSlider.onValueChanged.AddListener(startSliderChange);
			cancelButton.onClick.AddListener(() => { close(); });
			// When the protection flag is set, the event and close wait for the warning box
			// callback, so cancelling the box starts nothing.
			attackButton.onClickedCheckSuccess = () =>
			{
				if (_isPreventBornCooldown)
				{
					MessageBoxWindow.showMessage("dialog/message/description/protection_warning", () =>
					{
						if (onClanWarStart != null)
							onClanWarStart(_currentTime);
						close(true, true);
					}, true);
                }
				else
                {
					if (onClanWarStart != null)
						onClanWarStart(_currentTime);
					close();
				}
			};

            if (guiLocalized != null)
			{
				guiLocalized.translate("enemy", subName);
				if (headBackRect != null)
				{
                    GUIUtils.updateTitleSize(headBackRect, subName);
                }
			}
		}

		public void init(ClanSettings.ClanWarData warData, int clanStash, int targetClanStash, int attackerRating, int targetRating, bool isPreventBornCooldown)
		{
			_warData = warData;
			_targetClanStash = targetClanStash;
			_isPreventBornCooldown = isPreventBornCooldown;
			stashAmount.setRewards(new Game.Auxiliary.RecompenseHelper() { clan_points = targetClanStash }, null);
			stashFightFor.setRewards(new Game.Auxiliary.RecompenseHelper() { clan_points = stashChange() }, null);
			myClanStash.setRewards(new Game.Auxiliary.RecompenseHelper() { clan_points = clanStash }, null);
			var ratingWin = ratingChange(attackerRating, targetRating);
			ratingOnWin.setRewardFormat(ratingWin != 0 ? "+{0}" : "{0}");
			ratingOnWin.setRewards(new Game.Auxiliary.RecompenseHelper() { clan_rating = ratingWin }, null);
			var ratingLoose = ratingChange(targetRating, attackerRating);
			ratingOnLoose.setRewardFormat(ratingLoose != 0 ? "-{0}" : "{0}");
			ratingOnLoose.setRewards(new Game.Auxiliary.RecompenseHelper() { clan_rating = ratingLoose }, null);
			startPrice.show(Currency.Type.clan_points);
			// Assigning the value only fires onValueChanged if it changes and a listener is
			// attached, so the handler is also called directly to fill the time and cost labels.
			startSlider.value = 0.5f;
			startSliderChange(0.5f);
		}

		private void startSliderChange(float newValue)
		{
			// Maps the slider position linearly onto the range, truncated to whole seconds; for
			// example min 600, max 3600 and position 0.5 give 2100.
			_currentTime = (int)Mathf.Lerp(_warData.min_prepared_time, _warData.max_prepared_time, newValue);
			startTime.text = TimeFormatter.formatTimeVerbose(_currentTime - 1, true);
			var cost = getAttackCost(_currentTime);
			startPrice.set(cost);
			// The attack button checks the player's clan stash against this cost before its
			// success callback runs.
			attackButton.requiredClanStash = cost;
		}

		/// <summary>
		/// Evaluate attack cost.
		/// </summary>
		private int getAttackCost(int preparedTime)
		{
			// Minutes are rounded before the power is applied, so times within the same rounded
			// minute cost the same. For example, with stash 1000, coef_1 0.01, coef_2 1, coef_3
			// 0.1 and 600 s, the cost is 1000 × (0.01 × 10 + 0.1) = 200, unless
			// clan_attack_cost_min is larger.
			return Mathf.RoundToInt(Mathf.Max(
				_targetClanStash * (_warData.clan_attack_coef_1 * Mathf.Pow(Mathf.RoundToInt(preparedTime / 60f), _warData.clan_attack_coef_2) + _warData.clan_attack_coef_3),
				_warData.clan_attack_cost_min));
        }

        /// <summary>
        /// Evaluate rating change of the winner.
        /// </summary>
        private int ratingChange(int winnerRating, int looserRating)
		{
			// init calls this with the attacker as winner for the gain shown, then with the roles
			// swapped for the amount the attacker would lose.
			return Mathf.RoundToInt(_warData.rating_steal_coef_1 * Mathf.Atan(_warData.rating_steal_coef_2 * looserRating)
				* Mathf.Pow(_warData.rating_steal_coef_3 * winnerRating + _warData.rating_steal_coef_4, _warData.rating_steal_coef_5));
        }

        /// <summary>
        /// Evaluate stash change. Return change for target clan.
        /// </summary>
        private int stashChange()
		{
			return MathHelper.captureStashValue(_targetClanStash, _warData.stash_steal_coef_1, _warData.stash_steal_coef_2, _warData.stash_steal_coef_3);
		}
	}
}
