/*
 * Shop entry for a booster item that can be claimed for free once a given quest is finished.
 * generateItem fills in the name, sprite, description and drop chances, switches between the
 * single-item and "_pack" layouts, and then checks quest state. updateClaimableByQuests runs at
 * the end of generateItem and on every quest-model change. It reads the player's current and
 * cooldown quest maps and passes a claimable flag and a cooldown end time to toggleClaimable.
 * While canCooldown is false, non-claimable updates are stored and wait until a GUI screen opens,
 * which sets the flag back to true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameGUI;
using GameGUI.Widgets;
using Game.Quest;
using Game.Mission;
using Data.GameObjects;
using Platform;

namespace Game.Store
{
	public class ChestShopItem : ShopIItem
	{
		[SerializeField]
		private Image _glowImage;
		[SerializeField]
		private GameObject _chancesContainer;
		[SerializeField]
		private GameObject _descriptionContainer;
		[SerializeField]
		private TextMeshProUGUI _descriptionText;

		/// <summary>
		/// Id of the quest whose finished status makes this item claimable; null or empty skips
		/// every quest check, so the item stays buy-only with the timer hidden.
		/// </summary>
		[NonSerialized]
		public string questForFree;

		/// <summary>
		/// Layout values are captured in Awake so updateLayout can restore them for a single item
		/// after a pack item has changed this same view.
		/// </summary>
		private Vector2 _originImageSize;
		private Vector2 _originImageAnchoredPosition;
		private float _originDescriptionPreferredHeight;
		private Vector2 _originDescriptionOffsetMax;
		private Vector2 _originBackOffsetMax;

		private LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
		private LazyInjection<IQuestsModel> _questModel = new LazyInjection<IQuestsModel>();

		private OfferSplash _freeSplash;
		private bool _canCooldown = true;
		/// <summary>
		/// Setting true runs the stored toggle once and then clears it, so a non-claimable state
		/// that arrived while the item was claimable is applied only when cooldowns are allowed
		/// again.
		/// </summary>
		private bool canCooldown { get { return _canCooldown; } set { _canCooldown = value; if (value && _deferredCooldownState != null) { _deferredCooldownState(); _deferredCooldownState = null; } } }
		private Action _deferredCooldownState;

		private string _timerFormat;

		protected override void Awake()
		{
			base.Awake();

			// The localized text of the timer label is read once here and later passed to
			// setTimerData as its format.
			_timerFormat = localization.translate(_timerText).text;

			_originImageSize = _image.rectTransform.sizeDelta;
			_originImageAnchoredPosition = _image.rectTransform.anchoredPosition;
			_originDescriptionPreferredHeight = _descriptionContainer.GetComponent<LayoutElement>().preferredHeight;
			_originDescriptionOffsetMax = _descriptionText.rectTransform.offsetMax;
			// A child named "Back" must exist under the description container, or the offset
			// lookup fails.
			RectTransform backRect = SceneUtils.findChild<RectTransform>(_descriptionContainer, "Back");
			_originBackOffsetMax = backRect.offsetMax;

			_questModel.instance.onQuestsChanged += updateClaimableByQuests;
		}

		protected override void OnDestroy()
		{
			guiManager.instance.onAfterScreenOpened -= setCooldownable;
			_questModel.instance.onQuestsChanged -= updateClaimableByQuests;

			claimButton.onClick.RemoveAllListeners();

			base.OnDestroy();
		}

		public override void generateItem(StoreEntry data)
		{
			// Clearing first matters because generateItem can run more than once on the same item;
			// otherwise one click would call the handler once per call.
			claimButton.onClick.RemoveAllListeners();
			claimButton.onClick.AddListener(() => {
				if (_onClaimButtonClick != null)
				{
					_onClaimButtonClick(this);
				}
			});

			guiManager.instance.onAfterScreenOpened += setCooldownable;

			questForFree = data.wrapper.questForFree;

			// Start in buy mode; updateClaimableByQuests at the end may switch to claim mode.
			buyButton.transform.parent.gameObject.SetActive(true);
			claimButton.gameObject.SetActive(false);

			_nameText.text = _localization.instance.localizedOrKey(global::Data.LocPath.Item.Name(Inventory.ItemType.booster, data.itemId));
			_image.sprite = GameGUI.GUIUtils.getBundledSprite(_resourceManager.instance, "Shop", data.itemId);

			_descriptionText.text = string.Empty;
			// A pack is any id containing "_pack", e.g. "x_pack_3" gets the pack layout and a
			// localized description, while "x" keeps an empty description.
			bool isMultiplePack = data.itemId.Contains("_pack");
			updateLayout(isMultiplePack);
			if (isMultiplePack)
			{
				_descriptionText.text = _localization.instance.localizedOrKey(global::Data.LocPath.Item.Description(Inventory.ItemType.booster, data.itemId));
			}

			updateChances(data.wrapper, false);

			GUIUtils.updateEpicCopy(_nameText);
			GUIUtils.updateEpicCopy(_descriptionText);

			updateClaimableByQuests();
		}

		private void updateLayout(bool isMultiplePack)
		{
			_glowImage.gameObject.SetActive(!isMultiplePack);
			// The pack layout hides the glow, sets the image to 610x715 at y 150, shows a 180-high
			// description and hides the chances title; single items get the saved values back.
			_image.rectTransform.sizeDelta = isMultiplePack ? new Vector2(610.0f, 715.0f) : _originImageSize;
			_descriptionContainer.SetActive(isMultiplePack);
			_chancesContainer.transform.Find("Title").gameObject.SetActive(!isMultiplePack);
			_image.rectTransform.anchoredPosition = isMultiplePack ? new Vector2(_image.rectTransform.anchoredPosition.x, 150.0f) : _originImageAnchoredPosition;
			_descriptionContainer.GetComponent<LayoutElement>().preferredHeight = isMultiplePack ? 180.0f : _originDescriptionPreferredHeight;
			_descriptionText.rectTransform.offsetMax = isMultiplePack ? new Vector2(_descriptionText.rectTransform.offsetMax.x, -20.0f) : _originDescriptionOffsetMax;
			RectTransform backRect = SceneUtils.findChild<RectTransform>(_descriptionContainer, "Back");
			backRect.offsetMax = isMultiplePack ? new Vector2(backRect.offsetMax.x, -8.0f) : _originBackOffsetMax;
		}

		private void updateClaimableByQuests()
		{
			_timerText.gameObject.SetActive(false);

			if (string.IsNullOrEmpty(questForFree))
			{
				return;
			}

			bool isClaimable = false;
			GOPlayerQuest playerQuest;
			if (_playerState.instance.state.quests.current.TryGetValue(questForFree, out playerQuest))
			{
				isClaimable = playerQuest.status == QuestStatus.finished;
			}

			// Stays 0 when the quest is not on cooldown; otherwise it is start plus duration, e.g.
			// 1000 + 3600 = 4600.
			long cooldownStop = 0;
			GOPlayerCooldownQuest playerCooldown;
			if (_playerState.instance.state.quests.on_cooldown.TryGetValue(questForFree, out playerCooldown))
			{
				cooldownStop = playerCooldown.cooldown_at + playerCooldown.cooldown_duration;
			}

			toggleClaimable(isClaimable, cooldownStop);
		}

		private void toggleClaimable(bool claimable, long cooldownStop)
		{
			// Becoming claimable blocks cooldown display, so a later non-claimable result must
			// wait for the next opened screen.
			if (claimable)
			{
				canCooldown = false;
			}

			if (!claimable && !canCooldown)
			{
				// Only the latest deferred state is kept; each new one replaces the previous one.
				_deferredCooldownState = () => { toggleClaimable(claimable, cooldownStop); };
				return;
			}

			// These claim colors are applied in both the claimable and the non-claimable branch.
			_background.color = GUIConstant.settings.miscellaniosColors.windowContentBackClaimColor;
			_backgroundGlow.color = GUIConstant.settings.miscellaniosColors.windowContentGlowClaimColor;
			_headerBack.color = GUIConstant.HeadersColors[2];
			SplashData data = new SplashData { color = SplashColorSet.Warning, anchor = new List<float> { 0, 0 }, image = "discount", scale = 0.8f, text = "<size=65>FREE!</size>" };

			if (claimable)
			{
				// The splash is added only if it is not already listed; a hidden instance is
				// reused, and a new one is loaded when none exists or the current one is active.
				if (_freeSplash == null || !_splashItms.Contains(_freeSplash))
				{
					if (_freeSplash == null || _freeSplash.gameObject.activeSelf)
					{
						_freeSplash = guiLoader.instance.loadWidget<OfferSplash>(_splashesRoot.transform);
					}
					_freeSplash.gameObject.SetActive(true);
					_splashItms.Add(_freeSplash);
					_freeSplash.init(data);
				}
			}
			else
			{
				// The splash instance is kept after hiding so a later claimable state can reuse
				// it.
				if (_freeSplash != null)
				{
					_splashItms.Remove(_freeSplash);
					_freeSplash.gameObject.SetActive(false);
				}
			}

			buyButton.transform.parent.gameObject.SetActive(!claimable);
			claimButton.gameObject.SetActive(claimable);

			// A cooldownStop of 0 is passed through when the quest has no cooldown.
			setTimerData(cooldownStop, _timerFormat, null);
		}

		private void moveGlow(Data.Position2D pos)
		{
			GUIUtils.setAnchoredPosition(_glowImage, pos);
		}

		/// <summary>
		/// Handler for onAfterScreenOpened; it may run a deferred toggle through the canCooldown
		/// setter.
		/// </summary>
		private void setCooldownable()
		{
			canCooldown = true;
		}
    }
}
