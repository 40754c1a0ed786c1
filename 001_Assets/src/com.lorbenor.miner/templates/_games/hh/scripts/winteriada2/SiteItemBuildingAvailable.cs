/*
 * List item for a site backed by a PvPBuildingWrapper. Its buttons pass attack, claim and
 * transport requests up the hierarchy to the nearest ISitesView, and the locked and closed buttons
 * show tooltips. setData fills in text and image, picks a color, sets which buttons are visible
 * from the reward, availability, ownership, closed and locked flags, and drives the progress bar
 * toward the next reward. The timer task and the completed label are tied together through
 * _progressTask and the bar's value and maximum.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Platform;
using Data.GameObjects;
using GameGUI;
using GameGUI.Widgets;
using GameGUI.Notification;
using Game.PvP.Building;

using TMPro;
using Game.Auxiliary;

namespace GameGUI.Windows.Sites
{
	public class SiteItemBuildingAvailable : MonoBehaviour, ISiteView
	{
		[SerializeField]
		private TextMeshProUGUI _siteName;
		[SerializeField]
		private TextMeshProUGUI _siteDescription;
		[SerializeField]
		private Image _background;
		[SerializeField]
		private Image _siteImage;
		[SerializeField]
		private Text _timerText;
		[SerializeField]
		private Slider _progressBar;
		[SerializeField]
		private Image _progressBarFill;
		[SerializeField]
		private Button showButton;
		[SerializeField]
		private Button fightButton;
		[SerializeField]
		private Button claimButton;
		[SerializeField]
		private Button _buttonLocked;
		[SerializeField]
		private Button _buttonClosed;

		[SerializeField]
		private RectTransform headRect;
		[SerializeField]
		private Image headBackImg;

		private readonly LazyInjection<ITimer> _timer = new LazyInjection<ITimer>();
		private readonly LazyInjection<Platform.IPlatformStuff> _platform = new LazyInjection<Platform.IPlatformStuff>();
		private readonly LazyInjection<Data.ILocalization> _localization = new LazyInjection<Data.ILocalization>();
		private readonly LazyInjection<Platform.IResourceManager> _resourceManager = new LazyInjection<Platform.IResourceManager>();

		private string _buildingType;
		private string _inheritedBuildingType;

		/// <summary>
		/// Refreshed every frame so the claim callback, which runs when the claim request finishes,
		/// uses the button's most recent position.
		/// </summary>
		private Vector3 _lastClaimButtonPosition;

		private ITimerTask _progressTask;

		private void Awake()
		{
			fightButton.onClick.AddListener(() => {
				SceneUtils.sendMessageUp<ISitesView>(gameObject, (ISitesView view) => {
					view.onAttackPvPBuilding(_buildingType);
				});
			});

			claimButton.onClick.AddListener(() => {
				SceneUtils.sendMessageUp<ISitesView>(gameObject, (ISitesView view) => {
					// The reward animation starts from the claim button once the view's claim flow
					// delivers the recompense.
					view.onClaimReward(_buildingType, (recompense) => {
						RewardBlender.load().showUI(_lastClaimButtonPosition, recompense);
					});
				});
			});

			showButton.onClick.AddListener(() => {
				SceneUtils.sendMessageUp<ISitesView>(gameObject, (ISitesView view) => {
					// Transport uses the inherited building id when one is set; the sprite lookup
					// in setData uses the same fallback.
					view.onTransportToBuilding(string.IsNullOrEmpty(_inheritedBuildingType) ? _buildingType : _inheritedBuildingType);
				});
			});

			_buttonLocked.onClick.AddListener(() =>
			{
				Tooltip.show("pvp_building_busy", _buttonLocked);
			});
			_buttonClosed.onClick.AddListener(() =>
			{
				Tooltip.show("pvp_building_closed", _buttonClosed);
			});
		}

		private void Update()
		{
			_lastClaimButtonPosition = claimButton.transform.position;
		}

		/// <summary>
		/// Stops a running timer task so it no longer updates this item after it is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			stopProgressTimer();
		}

		public void setData(object wrapperObject)
		{
			var data = wrapperObject as SiteWrapper;
			var pvpBuildingWrapper = data.data as PvPBuildingWrapper;
			// The wrapper must be a SiteWrapper holding a PvPBuildingWrapper; any other type
			// throws here.
			var buildingData = pvpBuildingWrapper.building.building_data;

			_buildingType = data.id;
			_inheritedBuildingType = data.inheritedBuildingId;

			// Notifications are matched by the building id.
			NotificationUtils.notifyAboutMe(gameObject, _buildingType, "NotificationContainer",
				NotificationType.PvPBuildingNew,
				NotificationType.PvPBuildingReward,
				NotificationType.PvPBuildingToCapture);

			_siteName.text = data.title;
			_siteDescription.text = data.description;

			if (headRect != null)
			{
				GUIUtils.updateTitleSize(headRect, _siteName);
			}

			_siteImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Sites", string.IsNullOrEmpty(data.inheritedBuildingId) ? data.id : data.inheritedBuildingId);
			
			title = data.title;
			setUserOwner(data.userIsOwner, pvpBuildingWrapper.hasReward, buildingData.closed);

			bool attackIsAvailable = pvpBuildingWrapper.available;
			// Claim is visible when there is a reward, show when the building is available, and
			// attack only with no reward, availability and no ownership. Closed is visible when
			// the building is closed without a reward, and locked when it is not closed, is locked
			// and has no reward, e.g. a closed building with a reward shows claim and not closed.
			bool isClaimable = claimButtonVisibility = pvpBuildingWrapper.hasReward;
			showButtonVisibility = attackIsAvailable;
			attackButtonVisibility = !claimButtonVisibility && attackIsAvailable && !data.userIsOwner;
			closedButtonVisibility = buildingData.closed && !isClaimable;
			lockedButtonVisibility = !closedButtonVisibility && buildingData.locked && !isClaimable;

			_progressBar.gameObject.SetActive(true);
			_timerText.gameObject.SetActive(true);
			// A closed building hides the bar and timer. A reward fills the bar to 1/1, and
			// stopProgressTimer then shows the completed label. Owners get a live countdown.
			if(buildingData.closed)
			{
				_progressBar.gameObject.SetActive(false);
				_timerText.gameObject.SetActive(false);
			}
			else if (pvpBuildingWrapper.hasReward)
			{
				progressMax = progressValue = 1;
				stopProgressTimer();
			}
			else if (data.userIsOwner)
			{
				startProgressTimer(buildingData.timeTillRewardOwnerActual, pvpBuildingWrapper.template.rewards_duration);
			}
			else
			{
				// For non-owners the timer runs one immediate tick and is then stopped, so the bar
				// shows a fixed snapshot of the time left.
				startProgressTimer(buildingData.time_left_until_reward, pvpBuildingWrapper.template.rewards_duration);
				stopProgressTimer();
			}
		}

		private void setUserOwner(bool isOwner, bool hasReward, bool closed)
		{
			// Color priority is closed, then reward, then owner, then the warning color for anyone
			// else.
			Color targetColor = closed ? GUIConstant.ColorCooldown : hasReward ? GUIConstant.ColorAction : isOwner ? GUIConstant.ColorInfo : GUIConstant.ColorWarning;
			_background.color = targetColor;
			_progressBarFill.color = targetColor;
			GUIUtils.updateTitleColor(headBackImg, targetColor);
		}

		private string title { get { return _siteName.text; } set { _siteName.text = value; } }
		private bool claimButtonVisibility { get { return claimButton.gameObject.activeSelf; } set { claimButton.gameObject.SetActive(value); } }
		private bool attackButtonVisibility { get { return fightButton.gameObject.activeSelf; } set { fightButton.gameObject.SetActive(value); } }
		private bool showButtonVisibility { get { return showButton.gameObject.activeSelf; } set { showButton.gameObject.SetActive(value); } }
		private bool lockedButtonVisibility { get { return _buttonLocked.gameObject.activeSelf; } set { _buttonLocked.gameObject.SetActive(value); } }
		private bool closedButtonVisibility { get { return _buttonClosed.gameObject.activeSelf; } set { _buttonClosed.gameObject.SetActive(value); } }

		/// <summary>
		/// Bar values are read back truncated to int.
		/// </summary>
		private int progressMax { get { return (int)_progressBar.maxValue; } set { _progressBar.maxValue = value; } }
		private int progressValue { get { return (int)_progressBar.value; } set { _progressBar.value = value; } }

		private void startProgressTimer(int timeLeft, int maxTime)
		{
			// Stopping first ensures that only one task updates the bar.
			stopProgressTimer();

			progressMax = maxTime;
			var startTime = _platform.instance.now;
			Action<ITimerTask> progressTimerHandler = (timer) =>
			{
				// Time left is derived from elapsed platform time, not from the tick count, e.g.
				// timeLeft 120 after 30 seconds gives 90, and the bar value is maxTime minus 90.
				int timeSkipped = (int)(_platform.instance.now - startTime).TotalSeconds;
				int localTimeLeft = timeLeft - timeSkipped;

				if (localTimeLeft < 0) localTimeLeft = 0;

				progressValue = maxTime - localTimeLeft;

				if (localTimeLeft == 0)
				{ //while time is positive there is no 0 second
					stopProgressTimer();
				}
				else
				{
					_timerText.text = Common.TimeFormatter.formatTimeLong(localTimeLeft);
				}
			};
			// Repeats every 1000 ms; the direct call fills the bar and text at once instead of
			// after the first tick.
			_progressTask = _timer.instance.create(1000, true, progressTimerHandler);
			progressTimerHandler(_progressTask);
		}

		private void stopProgressTimer()
		{
			if (_progressTask != null)
			{
				_progressTask.stop();
				_progressTask = null;
			}
			// The completed label appears whenever the bar is full, even when no task was running.
			if (progressMax == progressValue)
			{
				_timerText.text = _localization.instance.localizedOrKey("dialog/quests/label/completed");
			}
		}
	}
}
