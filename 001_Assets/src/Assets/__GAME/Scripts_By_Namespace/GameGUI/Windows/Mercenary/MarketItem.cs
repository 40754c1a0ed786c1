/*
 * Renders one mercenary market card from a MarketItemGO and turns clicks on its action button into
 * either an event or a tooltip. init stores the data and fills in the title, description,
 * requirement counter, background sprite and button styling according to market type and status.
 * It locks or unlocks the background image through a lazily created LockableContainer. Start wires
 * the button once, and its handler reads the stored data at click time, so init must run before
 * the first click. The background sprite array is loaded from resources once and reused by later
 * init calls.
 */
using Data.GameObjects;
using GameGUI.Other;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Mercenary
{
	public class MarketItem : MonoBehaviour
	{
		private const string BackPath = "GUI/Sprites/markets";

		private const string MarketItemTitleLoc = "dialog/mercenaries/{0}/title";
		private const string DescReqLessLoc = "dialog/mercenaries/market/description/heroes_range_less";
		private const string DescReqLoc = "dialog/mercenaries/market/description/heroes_range";
		private const string ClanReqLoc = "dialog/mercenaries/market_clan/description/requirement";

		[SerializeField] private GUILocalized guiLocalized;

		[SerializeField] private TMPro.TextMeshProUGUI _title;
		[SerializeField] private TMPro.TextMeshProUGUI _description;
		[SerializeField] private TMPro.TextMeshProUGUI _reqText;
		[SerializeField] private TMPro.TextMeshProUGUI _reqNum;

		[SerializeField] private Image _back;
		[SerializeField] private Image _frameImage;

		[SerializeField] private Button _action;
		[SerializeField] private Image _actionImage;
		[SerializeField] private Text _actionText;

		[SerializeField] private RectTransform _titleBackRect;
		[SerializeField] private Image _titleBack;

		/// <summary>
		/// Raised only for the open and show statuses, carrying the stored market's type, id and
		/// status.
		/// </summary>
		public event Action<MarketType, string, MarketStatus> onActionClick;

		/// <summary>
		/// Stays null until lockMe or unlockMe runs, which happens only when init meets a status
		/// handled in its switch.
		/// </summary>
		public LockableContainer locker { get; private set; }

		private Data.GameObjects.MarketItemGO Data;

		private Sprite[] _backSprite;
		/// <summary>
		/// Loads every sprite under BackPath on first read and keeps the array for later name
		/// lookups.
		/// </summary>
		private Sprite[] backSprite
		{
			get
			{
				if (_backSprite == null)
				{
					_backSprite = Resources.LoadAll<Sprite>(BackPath);
				}
				return _backSprite;
			}
		}

		private LazyInjection<global::Data.ILocalization> _localization = new LazyInjection<global::Data.ILocalization>();

		public void Start()
		{
			// Clearing first keeps a repeated Start from stacking handlers on the button.
			_action.onClick.RemoveAllListeners();
			_action.onClick.AddListener(delegate
			{
				if (Data.status == MarketStatus.open || Data.status == MarketStatus.show)
				{
					if (onActionClick != null)
						onActionClick(Data.type, Data.id, Data.status);
				}
				else if (Data.status == MarketStatus.limit_reached)
				{
					Tooltip.Settings settings = new Tooltip.Settings(_action.gameObject, "make_mecenary_limit_reached", null, Data.rentLimit, Data.rentLimit);
					Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(transform);
					tooltip.show(settings);
				}
				else if (Data.status == MarketStatus.no_mercenaries)
				{
					Tooltip.show("no_mercenaries", _action);
				}
                else if (Data.status == MarketStatus.mercenaries_send_nobody)
                {
                    Tooltip.Settings settings = new Tooltip.Settings(_action.gameObject, "mercenaries_send_nobody", null, Data.minMarketWeight);
                    Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(transform);
                    tooltip.show(settings);
                }
                else
				{
					// Reached by locked and by any status not named above.
					Tooltip.show("mercenaries_market_clan_lock", _action);
				}
			});
		}

		public void init(Data.GameObjects.MarketItemGO data)
		{
			Data = data;

			// The counter and its label show only for a nonzero minimum, though later branches may
			// hide the label again.
			_reqNum.gameObject.SetActive(data.minHeroCollection != 0);
			_reqText.gameObject.SetActive(data.minHeroCollection != 0);

			// Joins the current and required collection sizes as mine/min, e.g. 12 and 20 give
			// 12/20 before number formatting.
			_reqNum.text = GUIUtils.formatNumber(data.myHeroCollection) + "/" + GUIUtils.formatNumber(data.minHeroCollection);

			// Serves both as the localization key and as the name used to pick the background
			// sprite.
			string ident = string.Empty;

			if (data.type == MarketType.market)
			{
				ident = data.id;
				_title.text = _localization.instance.localizedOrKey(string.Format(MarketItemTitleLoc, ident));

				// With from 10 and to 50 this gives the range 10 - 50, and from 10 with no upper
				// bound gives 10+. An upper bound of 50 alone uses the less-than text. When
				// neither bound is above zero, the description keeps its previous text.
				if (data.fromHeroCollection > 0 && data.toHeroCollection > 0)
				{
					_description.text = string.Format(_localization.instance.localizedOrKey(DescReqLoc), GUIUtils.formatNumber(data.fromHeroCollection) + " - " + GUIUtils.formatNumber(data.toHeroCollection));
				}
				else if (data.fromHeroCollection > 0 && data.toHeroCollection <= 0)
				{
					_description.text = string.Format(_localization.instance.localizedOrKey(DescReqLoc), GUIUtils.formatNumber(data.fromHeroCollection) + "+");
				}
				else if (data.fromHeroCollection <= 0 && data.toHeroCollection > 0)
				{
					_description.text = string.Format(_localization.instance.localizedOrKey(DescReqLessLoc), GUIUtils.formatNumber(data.toHeroCollection));
				}
			}
			else
			{
				// Other types use the enum name as both the localization key and the sprite name.
				ident = data.type.ToString();
				_reqText.gameObject.SetActive(false);

				guiLocalized.translate(ident, _title);
				guiLocalized.translate(ident, _description);
			}

			if (data.type == MarketType.clan)
			{
				_reqText.gameObject.SetActive(false);
				// Clan cards hide the whole counter group, but the clan template is still stored
				// so the final format step can fill its placeholder.
				_reqNum.transform.parent.gameObject.SetActive(false);

				_reqText.text = string.Format(_localization.instance.localizedOrKey(ClanReqLoc));
			}
			
			if (_titleBackRect != null && _title != null)
			{
				GUIUtils.updateTitleSize(_titleBackRect, _title);
			}
			
			// Array.Find returns null when no sprite name matches, which leaves the image without
			// a sprite.
			_back.sprite = Array.Find(backSprite, sprite => sprite.name == ident);

			guiLocalized.translate(data.status.ToString(), _actionText);

			// Statuses other than open and show share the locked button and black title band. A
			// status missing here leaves the previous styling untouched.
			switch (data.status)
			{
				case MarketStatus.open:
					{
						_actionImage.sprite = GUIConstant.ButtonAction;

						// Market and clan cards keep a white frame with the second header color,
						// while other types take the action color.
						if (data.type == MarketType.market || data.type == MarketType.clan)
						{
							_frameImage.color = Color.white;
							_titleBack.color = GUIConstant.HeadersColors[1];
						}
						else
						{
							_frameImage.color = GUIConstant.ColorAction;
							_titleBack.color = GUIConstant.ColorAction;
						}

						unlockMe();
					}
					break;
				case MarketStatus.show:
					{
						_actionImage.sprite = GUIConstant.ButtonInfo;
						_frameImage.color = GUIConstant.ColorInfo;
						_titleBack.color = GUIConstant.ColorInfo;

						unlockMe();
					}
					break;
				case MarketStatus.locked:
					{
						_actionImage.sprite = GUIConstant.ButtonLocked;
						_frameImage.color = Color.white;
						_titleBack.color = Color.black;

						lockMe();
					}
					break;
				case MarketStatus.limit_reached:
					{
						_actionImage.sprite = GUIConstant.ButtonLocked;
						_frameImage.color = Color.white;
						_titleBack.color = Color.black;

						lockMe();
					}
					break;
                case MarketStatus.mercenaries_send_nobody:
                    {
                        _actionImage.sprite = GUIConstant.ButtonLocked;
                        _frameImage.color = Color.white;
                        _titleBack.color = Color.black;

                        lockMe();
                    }
                    break;
                case MarketStatus.no_mercenaries:
					{
						_actionImage.sprite = GUIConstant.ButtonLocked;
						_frameImage.color = Color.white;
						_titleBack.color = Color.black;

						lockMe();
					}
					break;
			}

			// Fills the first placeholder of whatever the requirement text currently holds with
			// the minimum hero count, such as the clan template set above.
			_reqText.text = string.Format(_reqText.text, data.minHeroCollection);		
		}

		private void lockMe()
		{
			// Creates the container on first use, then locks only the background image.
			locker = locker ?? new LockableContainer();
			locker = locker ?? new LockableContainer();
			locker.imageLock(new Image[] { _back });
		}

		private void unlockMe()
		{
			// Creates the container if needed, so unlocking works even before any lock.
			locker = locker ?? new LockableContainer();
			locker = locker ?? new LockableContainer();
			locker.imageUnlock();
		}
	}
}
