/*
 * Connects one building's model to its view. Each model state change runs updatePreviewPage, which
 * redraws troops, title, owner, progress, rewards, button visibility, name, top list and
 * statistics in a fixed order. Button handlers call model operations, and errors go to
 * PvPBuildingHelper.onError. While the player owns the building and has no reward to claim, a
 * one-second timer recomputes the progress bar from elapsed time. shutdown must run to unsubscribe
 * from the model, dispose it and stop that timer.
 */
using System.Collections.Generic;
using Common;
using Core;
using Data;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.PvP.Building;
using GameGUI.Windows.Sites;
using Platform;

namespace GameGUI.Windows.PVPBuilding
{
	public class PvPBuildingPresenter
	{
		/// <summary>
		/// Last troop list drawn. Null forces the next open-building update to redraw.
		/// </summary>
		private List<GOMissionHero> _previousTroops;
		
		private readonly IPvPBuildingView _view;
		private readonly IPvPBuildingModel _model;
		private readonly ITimer _timerManager;
		private readonly IPlatformTime _platformTime;
		private readonly ILocalization _localization;
		private readonly IEventDispatcher _eventDispatcher;
		private readonly IGUIManager _guiManager;
		private readonly IHomeThreadHelper _homeThreadHelper;

		private ITimerTask _progressTimer;
		/// <summary>
		/// Set by onAttackHandler so the close handlers skip stopping the zoom and reopening the
		/// sites window.
		/// </summary>
		private bool _isAttacking;
		private bool _showSitesWindowOnClose;

		public PvPBuildingPresenter(IEventDispatcher eventDispatcher, IGUIManager guiManager,
			IPvPBuildingView _view, IPvPBuildingModel model, 
			ITimer _timerManager, ILocalization localization, 
			IPlatformStuff _platformTime, IHomeThreadHelper _homeThreadHelper)
		{
			this._view = _view;
			this._timerManager = _timerManager;
			this._platformTime = _platformTime;
			this._homeThreadHelper = _homeThreadHelper;
			_model = model;
			_localization = localization;
			_eventDispatcher = eventDispatcher;
			_guiManager = guiManager;
			_model.onPvpBuildingStateChanged += updatePreviewPage;
			_view.onClosing += _ =>
			{   
				if (!_isAttacking)
				{
					_eventDispatcher.executeEventImmediately("interact_with_zoomed_stop", null);
				}
			};
			_view.onClosed += _ =>
			{
				// The sites window is deferred until the camera animation finishes, and only when
				// no other window is open.
				if (!_isAttacking && _showSitesWindowOnClose && _guiManager.currentWindow == null)
				{
					_eventDispatcher.addEventListener("camera_animation_complete", showSitesWindow);
				}
			};
			_view.onShow += (dialog) => 
			{
				_view.updateCurrencyVisible();
			};
			
		}

		public void shutdown()
		{
			_model.onPvpBuildingStateChanged -= updatePreviewPage;
			_model.Dispose();
			stopProgressTimer();
		}

		public void onAttackHandler()
		{
			// Ignored when the last state is unavailable. Otherwise the window closes, the preview
			// is requested, and the battle starts from its success callback.
			if (!_model.lastState.available)
			{
				return;
			}

			_isAttacking = true;
			_view.close();
			_model.pvpBuildingPreview(() => 
				PvPBuildingHelper.startBattle(_model, null, PvPBuildingHelper.onError), PvPBuildingHelper.onError);
		}

		public void onClaimRewardHandler()
		{
			_model.pvpBuildingClaimRewards(recompense => RewardBlender.load().showUI(_view.claimButtonPosition, recompense),
				PvPBuildingHelper.onError);
		}

		public void onEnhanceHandler()
		{
			_model.pvpBuildingEnhance(() => { }, PvPBuildingHelper.onError);
		}

		public void onRegroupHandler()
		{
			_model.pvpBuildingRegroup(() => { }, PvPBuildingHelper.onError);
		}

		public void setShowSitesWindowOnClose()
		{
			_showSitesWindowOnClose = true;
		}

		/// <summary>
		/// Removes itself first so it runs only once, then checks again on the home thread that no
		/// window has opened in the meantime.
		/// </summary>
		private void showSitesWindow(object a)
		{
			_eventDispatcher.removeEventListener("camera_animation_complete", showSitesWindow);
			_homeThreadHelper.execute(__ =>
			{
				if (_guiManager.currentWindow == null)
				{
					IoCHelper.instantiate<SitesPresenter>();
				}
			});
		}

		public void updatePreviewPage(string command = null)
		{
			var buildingWrapper = _model.lastState;
			var userIsOwner = buildingWrapper.userIsOwner;
			var buildingData = buildingWrapper.building.building_data;
			// The title prefers the inherited building id and falls back to the building type.
			var titleBuildingId = string.IsNullOrEmpty(buildingWrapper.inheritedBuildingId)
				? _model.buildingType
				: buildingWrapper.inheritedBuildingId;
			_view.buildingId = _model.buildingType;
			_view.buildingObjectId = titleBuildingId;
			updateTroops(buildingData.closed);
			_view.setTitle(titleBuildingId);
			_view.ownerProfileVisible = !buildingData.closed;
			_view.progressTextVisibility = !buildingData.closed;
			_view.progressVisibility = !buildingData.closed;
			_view.showStatButtonVisibility = !buildingData.closed;
			if (!buildingData.closed)
			{
				_view.setOwnerProfile(userIsOwner, buildingWrapper.hasReward, buildingData.message, buildingData.owner);
				updateProgress(buildingWrapper);
			}
			_view.setRewards(buildingWrapper.template.rewards.addBonuses(false), null);

			// Visibility chain: claim wins, then closed, then locked. Example: a locked building
			// that is not closed and has no reward shows the locked button and hides the progress
			// text. The progress text set above is overwritten here and shown only to an owner
			// without claim or lock.
			var claimVisible = _view.claimButtonVisibility = buildingWrapper.hasReward;
			var available = buildingWrapper.available;
			_view.closedButtonVisibility = buildingData.closed && !claimVisible;
			_view.lockedButtonVisibility = !_view.closedButtonVisibility && buildingData.locked && !claimVisible;
			_view.progressTextVisibility = !_view.lockedButtonVisibility && userIsOwner && !claimVisible;

			// Restarted on every refresh while the owner waits; a reward or loss of ownership
			// stops it below.
			if (userIsOwner && !buildingWrapper.hasReward)
			{
				startProgressTimer(buildingData.timeTillRewardOwnerActual, buildingWrapper.template.rewards_duration);
			}

			_view.attackButtonVisibility = !claimVisible && !userIsOwner && available;

			if (!userIsOwner || buildingWrapper.hasReward)
			{
				stopProgressTimer();
			}

			_view.updateName(userIsOwner, buildingData.locked);
			_view.setTopList(buildingData.stats.top);
			_view.setAttackStatistics(buildingData.stats.captures, buildingData.stats.attacks);
		}

		private void updateTroops(bool isClosed)
		{
			if (isClosed)
			{
				_previousTroops = null;
				_view.setTroopList(GOHeroUnknown.getThree());
			} 
			else
			{
				var pvpBuildingData = _model.lastState.building.building_data;

				// An unchanged troop list skips the redraw and its animations.
				if (_previousTroops.sequenceEqual(pvpBuildingData.troops)) return;

				_previousTroops = pvpBuildingData.troops;
				_view.setTroopList(pvpBuildingData.troops.toGOHeroes());
				// An empty garrison labels the fight button as a FREE capture.
				_view.changeFightButtonTitle(pvpBuildingData.troops.Count == 0
					? BattleTypeCapture.FREE
					: BattleTypeCapture.DEFAULT);
			}
		}

		private void updateProgress(PvPBuildingWrapper pvpBuilding)
		{
			var pvpBuildingData = pvpBuilding.building.building_data;
			var max = pvpBuilding.template.rewards_duration;
			// A reward zeroes the remaining time. Example: rewards_duration 3600 with 600 seconds
			// left puts the slider at 3000.
			var timeLeft = pvpBuilding.hasReward
				? 0
				: pvpBuilding.userIsOwner
					? pvpBuildingData.timeTillRewardOwnerActual
					: pvpBuildingData.time_left_until_reward;
			_view.progressMax = max;
			_view.progressValue = max - timeLeft;
			_view.progressBarText = getProgressText(pvpBuilding.hasReward, timeLeft);
		}

		private void startProgressTimer(int timeLeft, int maxTime)
		{
			stopProgressTimer();
			var startTime = _platformTime.now;
			// Each tick recomputes the remaining time from the wall clock instead of counting
			// down, so late ticks do not drift. Example: 10 seconds left at start and 4 elapsed
			// shows 6. The value is clamped at 0, and the task stops there.
			_progressTimer = _timerManager.create(1000, true, timerTask =>
			{
				var timeUntilReward = timeLeft - (int) (_platformTime.now - startTime).TotalSeconds;
				if (timeUntilReward < 0) timeUntilReward = 0;
				_view.progressValue = maxTime - timeUntilReward;
				_view.progressBarText = getProgressText(false, timeUntilReward);
				if (timeUntilReward == 0) timerTask.stop();
			});
		}

		private void stopProgressTimer()
		{
			if (_progressTimer != null)
			{
				_progressTimer.stop();
				_progressTimer = null;
			}
		}

		private string getProgressText(bool hasReward, int timeUntilReward)
		{
			return hasReward
				? _localization.localizedOrKey("dialog/pvp_building/progress_claim")
				: string.Format(_localization.localizedOrKey("dialog/pvp_building/progress"), TimeFormatter.formatTimeLong(timeUntilReward));
		}
	}
}
