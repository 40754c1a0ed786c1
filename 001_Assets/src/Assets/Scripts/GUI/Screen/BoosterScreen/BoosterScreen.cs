/*
 * Screen view for opening a booster chest. presentBooster shows the chest and stores a callback
 * that openChest fires once. presentHero, presentAvatar and refreshPlayerHero then fill the hero
 * and avatar panels, and showCards switches to the card booster. The continue button goes to
 * onCardEventContinue while the card booster is visible and to onContinue otherwise, and the close
 * button goes to onAskClose. The transition and upgrade flags are set within the same call that
 * starts them, so a caller polling them sees each step as finished at once. init wires the buttons
 * and resets the panels.
 */
using System;
using System.Collections.Generic;
using Data;
using Data.GameObjects;
using Game.Avatar;
using Platform;
using Server.Auxiliary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Screens
{
	/// <summary>
	/// Экран открытия сундуков: сундук, его открытие, выпавшие герои и аватары, карты события
	/// </summary>
	public class BoosterScreen : GUIScreen, IBoosterScreenView
	{
		/// <summary>
		/// Locale key templates: {0} takes a button state, an avatar image id (with a field name in
		/// {1}) or a hero id.
		/// </summary>
		private const string ButtonLocalePath = "dialog/booster_screen/button/{0}";
		private const string AvatarLocalePath = "avatar/{0}/{1}";
		private const string HeroLocalePath = "hero/{0}/name";

		[SerializeField] private Button _continueButton = null;
		[SerializeField] private TextMeshProUGUI _continueText = null;
		[SerializeField] private Button _closeButton = null;
		[SerializeField] private GameObject _titleCurrency = null;
		[SerializeField] private Image _boosterImage = null;
		[SerializeField] private TextMeshProUGUI _boosterName = null;
		[SerializeField] private Transform _chestRewardPoint = null;
		[SerializeField] private GameObject _heroPanel = null;
		[SerializeField] private TextMeshProUGUI _heroName = null;
		[SerializeField] private TextMeshProUGUI _heroCards = null;
		[SerializeField] private TextMeshProUGUI _heroExp = null;
		[SerializeField] private GameObject _avatarPanel = null;
		[SerializeField] private Image _avatarImage = null;
		[SerializeField] private TextMeshProUGUI _avatarName = null;
		[SerializeField] private TextMeshProUGUI _avatarDescription = null;
		[SerializeField] private ValentineEventCardBooster _cardBooster = null;

		private readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
		private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

		private Action _onChestOpened;
		private bool _closeLocked;

		public Action onAskClose { get; set; }

		public event Action onContinue;
		public event Action onCardEventContinue;

		public int showingIndex { get; private set; }
		public int showingCount { get; private set; }

		public string continueButtonState
		{
			// The button state string becomes part of the locale key: "open" gives
			// dialog/booster_screen/button/open.
			set { _continueText.text = _localization.instance.localizedOrKey(string.Format(ButtonLocalePath, value)); }
		}

		public bool continueButtonVisible
		{
			get { return _continueButton.gameObject.activeSelf; }
			set { _continueButton.gameObject.SetActive(value); }
		}

		public bool closeButton
		{
			// A lock from lockStateClose wins over any request to show the button.
			set { _closeButton.gameObject.SetActive(value && !_closeLocked); }
		}

		public Vector3 chestRewardBlenderPosition
		{
			get { return _chestRewardPoint.position; }
		}

		// без анимаций показ героя заканчивается сразу
		public bool isCurrentTransitionComplete { get; private set; }

		public bool upgradeAnimationsStarted { get; private set; }
		public bool upgradeAnimationsFinished { get; private set; }

		public void init()
		{
			// Each call to init adds another listener to both buttons.
			_continueButton.onClick.AddListener(onContinueClick);
			_closeButton.onClick.AddListener(() =>
			{
				if (onAskClose != null)
				{
					onAskClose();
				}
			});
			clean();
		}

		public void refreshPlayerHero(PlayerHero before, PlayerHero after, bool animateExp)
		{
			// Both flags become true within this call; clean sets them back to false.
			upgradeAnimationsStarted = true;
			_heroName.text = _localization.instance.localizedOrKey(string.Format(HeroLocalePath, after.id));
			_heroExp.text = after.exp.ToString();
			upgradeAnimationsFinished = true;
		}

		public void toggleTitleCurrency(bool show)
		{
			_titleCurrency.SetActive(show);
		}

		public void presentBooster(BoosterParams boosterParams, Action onOpened)
		{
			clean();
			// The index restarts for each booster and grows with each presentHero.
			showingIndex = 0;
			_onChestOpened = onOpened;
			_boosterImage.gameObject.SetActive(true);
			_boosterImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", boosterParams.boosterId);
			// A non-empty name in the parameters wins over the shop locale key.
			_boosterName.text = string.IsNullOrEmpty(boosterParams.boosterName)
				? _localization.instance.localizedOrKey(string.Format("dialog/shop/item/{0}/name", boosterParams.boosterId))
				: boosterParams.boosterName;
			continueButtonVisible = true;
		}

		public void presentHero(BoosterHero item)
		{
			isCurrentTransitionComplete = false;
			// Counts the heroes shown since the last presentBooster or showCards.
			showingIndex++;
			_heroPanel.SetActive(true);
			_heroName.text = _localization.instance.localizedOrKey(string.Format(HeroLocalePath, item.id));
			_heroCards.text = string.Format("{0}+{1}", item.previousCount, item.added);
			isCurrentTransitionComplete = true;
		}

		public void presentAvatar(AvatarTemplate avatarTemplate, RecompenseHandle recompense)
		{
			// The avatar panel does not change showingIndex.
			_avatarPanel.SetActive(true);
			_avatarImage.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Avatars", avatarTemplate.image_id);
			_avatarName.text = _localization.instance.localizedOrKey(string.Format(AvatarLocalePath, avatarTemplate.image_id, "name"));
			_avatarDescription.text = _localization.instance.localizedOrKey(string.Format(AvatarLocalePath, avatarTemplate.image_id, "description"));
		}

		public void lockStateClose(bool isLock)
		{
			_closeLocked = isLock;
			// Unlocking does not show the button again; that needs a later closeButton = true.
			if (isLock)
			{
				_closeButton.gameObject.SetActive(false);
			}
		}

		public void openChest()
		{
			_boosterImage.gameObject.SetActive(false);
			if (_onChestOpened != null)
			{
				// Cleared before the call, so the callback runs at most once per presentBooster
				// and can install a new one by presenting again.
				var opened = _onChestOpened;
				_onChestOpened = null;
				opened();
			}
		}

		public void showCards(List<string> heroCards, int countRes)
		{
			showingIndex = 0;
			// showingIndex restarts at 0, and showingCount becomes the number of cards.
			showingCount = heroCards.Count;
			_cardBooster.gameObject.SetActive(true);
			_cardBooster.init(heroCards, countRes);
			continueButtonVisible = true;
		}

		public void startCardsAnimation()
		{
			_cardBooster.playAnimation();
		}

		public void clean()
		{
			// Leaves the booster image and the continue button as they are; only the panels and
			// flags are reset.
			_heroPanel.SetActive(false);
			_avatarPanel.SetActive(false);
			_cardBooster.gameObject.SetActive(false);
			isCurrentTransitionComplete = true;
			upgradeAnimationsStarted = false;
			upgradeAnimationsFinished = false;
		}

		private void onContinueClick()
		{
			// If the card booster is shown but has no card subscriber, the click falls through to
			// onContinue.
			if (_cardBooster.gameObject.activeSelf && onCardEventContinue != null)
			{
				onCardEventContinue();
				return;
			}
			if (onContinue != null)
			{
				onContinue();
			}
		}
	}
}
