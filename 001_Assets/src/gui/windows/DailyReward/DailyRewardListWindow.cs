/*
 * Shows the daily reward list. Awake hides the prefab and caches the timer format. update creates
 * one card per reward id on first sight and refreshes every card on each call. The start and claim
 * events carry the card id. A shared countdown can be shown or removed.
 */
using System.Collections.Generic;
using Common;
using UnityEngine.UI;
using UnityEngine;

namespace GameGUI.Windows.DailyReward
{
	public class DailyRewardListWindow : GUIDialog, IDailyRewardListWindow
	{
		[SerializeField] private DailyRewardItem _dailyPrefab;
		[SerializeField] private Text _timer;

		private string _timerFormat;

		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
		private readonly List<DailyRewardItem> _items = new List<DailyRewardItem>();

		public event System.Action<string> onStartDailyReward;
		public event System.Action<string> onClaimDailyReward;

		protected override void Awake()
		{
			base.Awake();

			// The prefab stays hidden as a template; only its duplicates are shown.
			_dailyPrefab.gameObject.SetActive(false);
			_timerFormat = localization.translate(_timer).text;
			_timer.color = GUIConstant.ColorAttention;
		}

		public void update(List<DailyRewardWrapper> currents)
		{
			for (var i = 0; i < currents.Count; i++)
			{
				var wrapper = currents[i];

				// Cards are matched by id, so repeated updates reuse existing cards. A card is
				// never removed, even if its id is missing from a later list.
				var item = _items.Find(created => wrapper.id == created.id);
				if (item == null)
				{
					item = GUIUtils.dupe(_dailyPrefab);
					item.init(wrapper);
					// item is declared inside the loop, so each lambda raises the event with its
					// own card's id.
					item.onStartButton = () => { onStartDailyReward(item.id); };
					item.onClaimButton = () => { onClaimDailyReward(item.id); };
					_items.Add(item);
				}

				item.update(wrapper);
			}
		}

		public void showRemainingTimer(int remaining)
		{
			_timer.gameObject.SetActive(true);
			_guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_timer, remaining).apply(time => string.Format(_timerFormat, TimeFormatter.formatTimeLong(time))));
		}

		public void hideRemainingTimer()
		{
			_timer.gameObject.SetActive(false);
			// Removing the timer stops further updates of the hidden text.
			_guiTimer.instance.tryRemoveTimer(_timer);
		}
	}
}
