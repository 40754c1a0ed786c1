/*
 * Lets the player choose two heroes from a filtered carousel for a timed event task, previews the
 * reward probabilities for that pair, and raises events so the owner can prepare, send, or
 * send-and-skip the task. setModels binds an inventory model, and each refresh of that model
 * rebuilds the carousel, which calls back into Create because this window is the carousel's card
 * factory. Selecting a card fills the first free of two slots. When this fills the second slot,
 * onPrepare fires and a loading indicator shows until onPairPrepare supplies probabilities,
 * duration and skip cost and unlocks sending. While fewer than two slots are filled, the send
 * button stays locked and shows a count such as "1/2". The countdown started by setTimer also
 * records the time left, which the send button compares against the task duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Game.Auxiliary;
using Game.HeroCollection;
using Game.HeroTaskEvent;
using Game.Quest;
using GameGUI.Carousel;
using GameGUI.ListView;
using GameGUI.Other;
using Platform;
using StringInject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Events
{
	public class EventHeroTaskPrepareWindow : GUIDialog, ICarouselFactory<PlayerHero>
	{
		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
		private readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();

		/// <summary>
		/// Cards made by Create for the carousel; they are destroyed and the list cleared whenever
		/// the content is rebuilt or the window is destroyed.
		/// </summary>
		private List<PrepareCard> _inventoryItems = new List<PrepareCard>();

		[SerializeField]
		private TextMeshProUGUI _timer;

		[SerializeField]
		private CarouselVerticalScroller _scrollRect;

		[SerializeField]
		private PrepareCard _heroPortraitPrefab;

		[SerializeField]
		private HeroPortraitExtension _prepareHero_1;

		[SerializeField]
		private HeroPortraitExtension _prepareHero_2;

		[SerializeField]
		private TextMeshProUGUI _duration;

		[SerializeField]
		private Button _send;

		[SerializeField]
		private GameObject _rewardProbGO;

		[SerializeField]
		private EventCardProbability[] _cardProbability;

		[SerializeField]
		private Image[] _heroPie;

		[SerializeField]
		private HeroRequementEvent[] _cardsBack;

		/// <summary>
		/// Reuses the battle-prepare tab set, but only the Effective and Recovering tabs can be
		/// enabled or change the filter here.
		/// </summary>
		private TabPanel<BattlePrepareWindow.Tabs> _tabPanel;

		[SerializeField]
		private GameObject _message;

		[SerializeField]
		private Button _prepare;

		[SerializeField]
		private PayElement _skipProgressButton;

		[SerializeField]
		private Button _cancel;

		public BattlePrepareWindow.Tabs currentTab
		{
			get
			{
				return _tabPanel.currentTab;
			}
			set
			{
				_tabPanel.currentTab = value;
			}
		}

		public LockableContainer locker { get; private set; }

		private Carousel<PlayerHero> _carousel;
		private ItemsListViewEventModel<PlayerHero> _inventory;
		private List<PlayerHero> _prevInventoryList;

		public event Action<string, string> onSend;

		public event Action<string, string> onSendWithSkip;

		public event Action<string, string> onPrepare;

		protected override void Awake()
		{
			base.Awake();

			// Availability predicate: Active is always disabled, and the other two tabs are
			// enabled only if the inventory holds a matching non-hired hero. It reads _inventory,
			// which setModels assigns before it calls refresh.
			_tabPanel = TabPanel.createAfterDivider(this.gameObject).init(
				(BattlePrepareWindow.Tabs tab) =>
				{
					switch (tab)
					{
						case BattlePrepareWindow.Tabs.Active:
							return false;
						case BattlePrepareWindow.Tabs.Effective:
							return _inventory.has(hero => hero.isEffective() && !hero.isHire());
						case BattlePrepareWindow.Tabs.Recovering:
							return _inventory.has(hero => !hero.isEffective() && !hero.isHire());
					}
					return false;
				});
			// Filtering and refreshing the inventory fires onRefresh, which rebuilds the carousel
			// from the newly filtered list.
			_tabPanel.onSelected += (tab) =>
			{
				switch (tab)
				{
					case BattlePrepareWindow.Tabs.Effective:
						_inventory.filter(hero => hero.isEffective() && !hero.isHire());
						break;
					case BattlePrepareWindow.Tabs.Recovering:
						_inventory.filter(hero => !hero.isEffective() && !hero.isHire());
						break;
				}
				_inventory.refresh();
				TryReady();
			};

			_prepare.onClick.RemoveAllListeners();
			// The prepare button sits inside the confirmation message, so pressing it hides the
			// message and sends anyway.
			_prepare.onClick.AddListener(() =>
			{
				if (onSend != null)
				{
					_message.gameObject.SetActive(false);
					onSend(_prepareHero_1.Data.goHero.HeroName, _prepareHero_2.Data.goHero.HeroName);
				}
			});

			_cancel.onClick.RemoveAllListeners();
			_cancel.onClick.AddListener(() =>
			{
				_message.gameObject.SetActive(false);
			});

			// Runs after a successful paid skip; both the skip and send buttons are disabled so
			// the pair cannot be sent a second time.
			_skipProgressButton.onClickedCheckSuccess += () =>
			{
				if (onSendWithSkip != null)
				{
					onSendWithSkip(_prepareHero_1.Data.goHero.HeroName, _prepareHero_2.Data.goHero.HeroName);
				}
				_skipProgressButton.button.interactable = false;
				_send.interactable = false;
			};

			_send.onClick.RemoveAllListeners();
			_send.onClick.AddListener(() =>
			{
				// If the event time left is not greater than the task duration, a confirmation
				// message is shown instead of sending. For example, 3600 s left against a 5400 s
				// task shows the message.
				if (_taskDuration.TotalSeconds <= _heroDuration)
				{
					_message.gameObject.SetActive(true);
				}
				else
				{
					if (onSend != null)
					{
						onSend(_prepareHero_1.Data.goHero.HeroName, _prepareHero_2.Data.goHero.HeroName);
					}
				}
			});

			_unknowCard = _resourceManager.instance.getResource<Sprite>("Sprites/HeroesPortraits/Unknown");

			foreach (HeroRequementEvent card in _cardsBack)
			{
				card.init();
			}
		}


		protected override void OnDestroy()
		{
			// Each GameObject is checked before Destroy, because a card may already be gone when
			// the window is torn down.
			for (int i = _inventoryItems.Count - 1; i >= 0; i--)
			{
				if (_inventoryItems[i].gameObject != null)
				{
					Destroy(_inventoryItems[i].gameObject);
				}
			}
			_inventoryItems.Clear();

			_carousel.Clear();

			// Unsubscribing stops the model from calling back into a destroyed window.
			if (_inventory != null)
				_inventory.onRefresh -= updateScrollContent;

			base.OnDestroy();
		}

		public ICarouselItem<PlayerHero> Create(RectTransform parent)
		{
			// The prefab is activated so its clones start active. The last callback given to each
			// card is true only on the Effective tab.
			_heroPortraitPrefab.gameObject.SetActive(true);

			var card = _heroPortraitPrefab.gameObject.InstantiateInParent<PrepareCard>(parent, false);
			card.SetEnvironment(selectCard, initCard, doubleClick, () => _tabPanel.currentTab == BattlePrepareWindow.Tabs.Effective);
			_inventoryItems.Add(card);

			return card;
		}

		/// <summary>
		/// locDuration is taken only once from the label's initial text, so it stays the format
		/// template even after later calls write formatted text into the label.
		/// </summary>
		public void setModels(ItemsListViewEventModel<PlayerHero> availableHeroes)
		{
			_inventory = availableHeroes;
			_inventory.onRefresh += updateScrollContent;

			_tabPanel.refresh();
			_tabPanel.currentTab = BattlePrepareWindow.Tabs.Effective;

			if (locDuration == null)
				locDuration = _duration.text;

			setStateUnselected();
			updateScrollContent();
		}

		void updateScrollContent()
		{
			_inventoryItems.ForEach(hero =>
			{
				if (hero.gameObject != null)
				{
					Destroy(hero.gameObject);
				}
			});
			_inventoryItems.Clear();
			// Rows hold 2 cards when _inventory.has reports a non-effective, non-hired hero,
			// otherwise 3.
			var prefabsInRow = _inventory.has(hero => !hero.isEffective() && !hero.isHire()) ? 2 : 3;
			// A new carousel is built on every refresh and is fed the model's current list.
			_carousel = new Carousel<PlayerHero>(_scrollRect, this, null, null, prefabsInRow);
			_carousel.ResetScroller();
			_carousel.Init(_inventory.current, false);
		}

		/// <summary>
		/// The price is the seconds times the per-second cost, rounded up, with a minimum of 1. For
		/// example, 5400 s at 0.01 gives 54, and 30 s at 0.01 gives ceil(0.3) = 1. Nothing is
		/// priced when there is no recompense type or the button is inactive.
		/// </summary>
		private void updateSkipProgressPrice(Recompense skipProgressRecompense, float secondsCost, int secondsToEnd)
		{
			if (skipProgressRecompense == Recompense.none || !_skipProgressButton.gameObject.activeSelf)
			{
				return;
			}

			var localCost = (int)Mathf.Ceil(secondsToEnd * secondsCost);
			localCost = Mathf.Max(localCost, 1);

			if (_skipProgressButton.required == null)
				_skipProgressButton.required = new RecompenseHelper();

			_skipProgressButton.required.byType(skipProgressRecompense, localCost);
		}

		/// <summary>
		/// A positive value starts a label timer whose formatter also stores the remaining time in
		/// _taskDuration. Zero or less removes the timer and closes the window.
		/// </summary>
		public void setTimer(double secondsToStop)
		{
			if (secondsToStop > 0)
			{
				_timer.gameObject.SetActive(true);
				_guiTimer.instance.createUpdateTimer(GUITimerSettings
					.fromDuration(_timer, (long)secondsToStop)
					.apply(time => {
						this._taskDuration = time;
						return Common.TimeFormatter.formatTimeShortTimer(time); }));
			}
			else
			{
				_guiTimer.instance.tryRemoveTimer(_timer);
				_timer.gameObject.SetActive(false);
				close();
			}
		}

		private int _heroDuration;
		private TimeSpan _taskDuration;
		private string locDuration;
		private Sprite _unknowCard;

		/// <summary>
		/// probList is indexed in step with both _cardProbability and _heroPie, so it needs at
		/// least as many entries as the longer of the two. An empty hero name shows the unknown
		/// sprite. The skip is always priced in premium currency over the full duration.
		/// </summary>
		public void onPairPrepare(List<EventCardProbabilityData> probList, int duration, float costSkip)
		{
			_heroDuration = duration;
			_duration.text = string.Format(locDuration, Common.TimeFormatter.formatTimeLong(duration));
			_rewardProbGO.gameObject.SetActive(true);
			_loading.gameObject.SetActive(false);
			unlockMe();

			for (int i = 0; i < _cardProbability.Length; i++)
			{
				_cardProbability[i].init(probList[i]);
			}
			for (int i = 0; i < _heroPie.Length; i++)
			{
				if (string.IsNullOrEmpty(probList[i].heroName))
					_heroPie[i].sprite = _unknowCard;
				else
					_heroPie[i].sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "RarityBack", probList[i].rarity.ToString().ToLower());
			}

			var skipProgressRecompense = Recompense.premium;

			updateSkipProgressPrice(skipProgressRecompense, costSkip, duration);
		}

		public void lockMe(string lockedText, LockReason reason)
		{
			// A single container is kept and re-initialised on every call; only the send button is
			// locked.
			locker = locker ?? new LockableContainer();
			locker.init(null, new GameObject[] { _send.gameObject });
			locker.lockMe(this, _send.transform.parent, lockedText, null, reason);
		}

		/// <summary>
		/// Does nothing on the Recovering tab. Deselecting empties whichever slot holds this card's
		/// data. Selecting fills the first empty or inactive slot; if both are full, the slot row
		/// shakes and initCard restores the card's look so it does not appear selected.
		/// </summary>
		void selectCard(HeroPortraitExtension card, bool isSelected)
		{
			Boolean deployed = false;

			if (_tabPanel.currentTab == BattlePrepareWindow.Tabs.Recovering)
			{
				return;
			}

			if (isSelected == false)
			{
				HeroPortraitExtension heroPortraitPrepare = null;
				if (_prepareHero_1.Data == card.Data)
				{
					heroPortraitPrepare = _prepareHero_1;
				}
				if (_prepareHero_2.Data == card.Data)
				{
					heroPortraitPrepare = _prepareHero_2;
				}
				if (heroPortraitPrepare != null)
				{
					heroPortraitPrepare.gameObject.SetActive(false);
					heroPortraitPrepare.Data = null;
					setStateUnselected();
					_loading.gameObject.SetActive(false);
				}
				setLockState();
				return;
			}

			if (_prepareHero_1.Data == null || _prepareHero_1.gameObject.activeSelf == false)
			{
				_prepareHero_1.gameObject.SetActive(true);
				_prepareHero_1.staminaMargin = 12;
				_prepareHero_1.Init(card.Data);
				_prepareHero_1.SetEnvironment(prepareClick);
				deployed = true;
			}
			else if (_prepareHero_2.Data == null || _prepareHero_2.gameObject.activeSelf == false)
			{
				_prepareHero_2.gameObject.SetActive(true);
				_prepareHero_2.staminaMargin = 12;
				_prepareHero_2.Init(card.Data);
				_prepareHero_2.SetEnvironment(prepareClick);
				deployed = true;
			}
			else
			{
				iTween.ShakePosition(_prepareHero_1.transform.parent.gameObject, iTween.Hash("time", 0.5f, "x", 15.0f, "islocal", true, "ignoretimescale", true));
				initCard(card as PrepareCard);
			}

			setLockState();

			// deployed ensures onPrepare fires only when this call placed the second hero, not
			// when a full pair already existed. The preview is then reset until onPairPrepare
			// arrives.
			if (_prepareHero_1.Data != null && _prepareHero_1.gameObject.activeSelf && _prepareHero_2.Data != null && _prepareHero_2.gameObject.activeSelf && deployed)
			{
				if (onPrepare != null)
				{
					onPrepare(_prepareHero_1.Data.goHero.HeroName, _prepareHero_2.Data.goHero.HeroName);
				}
				_loading.gameObject.SetActive(true);
				setStateUnselected();
			}
		}

		/// <summary>
		/// The card's selected look follows whether its data is the same reference held by either
		/// slot.
		/// </summary>
		void initCard(PrepareCard card)
		{
			if (_prepareHero_1.Data == card.Data)
			{
				card.selectCard();
				return;
			}

			if (_prepareHero_2.Data == card.Data)
			{
				card.selectCard();
				return;
			}

			card.unselectCard();
		}

		/// <summary>
		/// Always relocks. The label shows how many slots are filled, so one filled slot gives
		/// "1/2". Unlocking happens only through onPairPrepare.
		/// </summary>
		void setLockState()
		{
			lockMe("dialog/tasks/button/not_ready", LockReason.Error);
			Text lockButtonText = locker.lockButton.GetComponentInChildren<Text>();
			int heroDuty = 0;
			if (_prepareHero_1.Data != null && _prepareHero_1.gameObject.activeSelf)
			{
				heroDuty += 1;
			}
			if (_prepareHero_2.Data != null && _prepareHero_2.gameObject.activeSelf)
			{
				heroDuty += 1;
			}
			lockButtonText.format(heroDuty + "/" + 2);
		}

		/// <summary>
		/// Puts the duration back to zero time and every probability and pie back to its
		/// placeholder.
		/// </summary>
		void setStateUnselected()
		{
			_duration.text = string.Format(locDuration, "00:00:00");
			setLockState();

			for (int i = 0; i < _cardProbability.Length; i++)
			{
				_cardProbability[i].initDefault();
			}
			for (int i = 0; i < _heroPie.Length; i++)
			{
				_heroPie[i].sprite = _unknowCard;
			}
		}

		/// <summary>
		/// Clicking a filled slot removes that hero: matching carousel cards are unselected and the
		/// slot is emptied and hidden.
		/// </summary>
		void prepareClick(HeroPortraitExtension card)
		{
			foreach (PrepareCard c in _inventoryItems)
			{
				if (c.Data == card.Data)
				{
					c.unselectCard();
				}
			}
			card.Data = null;
			card.gameObject.SetActive(false);
			setStateUnselected();
		}

		public void unlockMe()
		{
			locker.unlockNotNull();
		}

		/// <summary>
		/// Hero info opens only after the tutorial flag is set, and it receives the whole current
		/// list for browsing.
		/// </summary>
		void doubleClick(PrepareCard card)
		{
			var isTutorialFinished = TheGame.ioc.getClass<Game.IPlayerState>().state.getGlobalFlag(GlobalFlags.tutorial_finished);
			if (isTutorialFinished)
				HeroInfoScreen.onHeroInfo( _inventory.currentList, card.Data);
		}
	}
}
