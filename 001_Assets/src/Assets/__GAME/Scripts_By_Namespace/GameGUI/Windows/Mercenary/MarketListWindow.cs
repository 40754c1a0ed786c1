/*
 * Shows a list of market cards and an optional countdown. initMarkets destroys the previous cards
 * and instantiates one card per data entry, wiring each card's click to this window's event.
 * setTimer starts the label's timer or removes it.
 */
using Data;
using Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using Data.GameObjects;

namespace GameGUI.Windows.Mercenary
{
	public class MarketListWindow : MercenaryWindow, IMarketListView
	{
		[SerializeField] private TMPro.TextMeshProUGUI _timer;

		[SerializeField] private RectTransform _marketContainer;
		[SerializeField] private MarketItem _marketPrefub;

		public event Action<MarketType, string, MarketStatus> onMarketClick;

		private List<MarketItem> _markets = new List<MarketItem>();

        private LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

        public void setTimer(double secondsToStop)
		{
			// A positive duration starts a timer with fractional seconds dropped, e.g. 90.7
			// becomes 90. Zero or less removes the timer and hides the label.
			if(secondsToStop > 0d)
			{
				_timer.gameObject.SetActive(true);
				_guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_timer, (long)secondsToStop).apply(TimeFormatter.formatTimeShortTimer));
			}
			else
			{
				_guiTimer.instance.tryRemoveTimer(_timer);
				_timer.gameObject.SetActive(false);
			}
		}

		public void initMarkets(List<MarketItemGO> markets)
		{
			clearMatkets();

			for (int i = 0; i < markets.Count; i++)
			{
				MarketItem mi = Instantiate(_marketPrefub, _marketContainer);
				mi.transform.localScale = Vector3.one;
				mi.transform.localPosition = Vector3.zero;

				// Copies only the handlers subscribed at this moment, so listeners must attach to
				// onMarketClick before initMarkets runs.
				mi.onActionClick += onMarketClick;
				mi.init(markets[i]);
				mi.gameObject.SetActive(true);

				_markets.Add(mi);
			}
		}

		private void clearMatkets()
		{
			foreach (var item in _markets)
			{
				// Skips cards already destroyed elsewhere.
				if (item != null)
					GameObject.Destroy(item.gameObject);
			}

			_markets.Clear();
		}
	}
}
