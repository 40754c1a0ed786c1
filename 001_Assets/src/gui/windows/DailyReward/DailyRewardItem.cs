/*
 * Renders one daily reward card. init fills the static parts once: id, localized texts, glow
 * position, quest rewards and notification badges. update is called on every refresh to set the
 * timer, colours, price and which of the start button, claim button or bottom text is visible.
 * Clicks anywhere on the card are forwarded to the claim button.
 */
using System;
using TMPro;
using Common;
using Data;
using GameGUI.Notification;
using StringInject;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Quest;
using Platform;


namespace GameGUI.Windows.DailyReward
{
	public class DailyRewardItem : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Read once in Start and copied into the start button, so the callback must already be set
		/// when Start runs; later reassignment does not reach the button.
		/// </summary>
		public Action onStartButton;
		/// <summary>
		/// Called through a lambda, so its current value is used at click time.
		/// </summary>
		public Action onClaimButton;

		[SerializeField] private Image _frame;
		[SerializeField] private Image _background;
		[SerializeField] private Image _backgroundGlow;
		[SerializeField] private TextMeshProUGUI _rewardName;
		[SerializeField] private TextMeshProUGUI _durationFull;
		[SerializeField] private Image _glowImage;
		[SerializeField] private Image _shipImage;
		[SerializeField] private RewardPanel _rewards;
		[SerializeField] private PayElement _startButton;
		[SerializeField] private Button _claimButton;
		[SerializeField] private Text _bottomText;

		private string _timerFormat;

		private static readonly Color SelfBackgroundColoring = GUIUtils.hexToColor("0F2513EB");
		private static readonly Color SelfBackgroundGlowColoring = GUIUtils.hexToColor("34E12EFF");

		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

		public string id { get; private set; }

		private void Start()
		{
			_durationFull.color = GUIConstant.ColorAttention;
			_startButton.onClickedCheckSuccess = onStartButton;
			_claimButton.onClick.AddListener(() => { onClaimButton(); });
		}

		public void init(DailyRewardWrapper wrapper)
		{
			// The GameObject's name is also set to the id, so duplicated cards can be told apart
			// in the hierarchy.
			id = name = wrapper.id;
			// The localized bottom text is kept as a format string, and updateTimer fills in the
			// remaining time.
			_timerFormat = GetComponent<GUILocalized>().translate(_bottomText).text;
			GetComponent<GUILocalized>().translate(_durationFull).format(TimeFormatter.formatTimeDays(wrapper.template.duration));
			GetComponent<GUILocalized>().translate(_rewardName, id);

			var quest = wrapper.quest.template;
            GUIUtils.setAnchoredPosition(_glowImage, wrapper.template.glow_pos);
			_rewards.setRewards(quest.rewards);
			// Badges are tied to the reward's quest id, one for claiming and one for buying.
			NotificationUtils.notifyAboutMe(_claimButton.gameObject, quest.id, NotificationType.DailyRewardClaim);
			NotificationUtils.notifyAboutMe(_startButton.gameObject, quest.id, NotificationType.DailyRewardBuy);

			gameObject.SetActive(true);
		}

		public void update(DailyRewardWrapper wrapper)
		{
			var active = wrapper.data.active;
			var hasReward = wrapper.hasReward;

			updateTimer(wrapper);
			// The card is highlighted while the reward is running or has a finished quest waiting
			// to be claimed.
			updateColors(active || hasReward);

			_startButton.required = wrapper.template.price;
			_startButton.gameObject.SetActive(!active);
			_claimButton.gameObject.SetActive(hasReward);
			// Runs after updateTimer switches the bottom text on. The countdown stays visible only
			// when neither button is shown, that is, when the reward is active and nothing is
			// claimable.
			_bottomText.gameObject.SetActive(!_startButton.gameObject.activeSelf && !_claimButton.gameObject.activeSelf);
			_shipImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "VIPStatuses", wrapper.template.picture);
        }

		public void moveGlow(Position2D pos)
		{
            GUIUtils.setAnchoredPosition(_glowImage, pos);
        }

		public void OnPointerClick(PointerEventData eventData)
		{
			// Forwards a click anywhere on the card to the claim button.
			_claimButton.OnPointerClick(eventData);
		}

		private void updateTimer(DailyRewardWrapper wrapper)
		{
			// End time is the start time plus the duration; the timer counts down to that moment.
			var finishedAt = wrapper.data.started_at + wrapper.data.duration;
			_guiTimer.instance.createUpdateTimer(GUITimerSettings.fromStop(_bottomText, finishedAt).apply(span => string.Format(_timerFormat, TimeFormatter.formatTimeVerbose(span)).ToUpper()));
			_bottomText.gameObject.SetActive(true);
		}

		private void updateColors(bool hasRewardOrActive)
		{
			_frame.color = hasRewardOrActive ? GUIConstant.ColorAction : Color.white;
			_background.color = hasRewardOrActive ? SelfBackgroundColoring : GUIConstant.settings.miscellaniosColors.windowContentBackColor;
            _backgroundGlow.color = hasRewardOrActive ? SelfBackgroundGlowColoring : GUIConstant.settings.miscellaniosColors.windowContentGlowColor;
		}
	}
}
