/*
 * Window showing the saved defenders team as portraits, its total weight and battle and victory
 * counts for tournament, ship PvP and clan wars. Its close and prepare buttons only invoke the
 * onCloseButton and onPrepare delegates, which the owner must assign. updateContent fills the
 * texts and, when the team changed, updates the portraits and animates the weight. A message
 * button swaps itself for a taunt sub-window.
 */
using Common;
using Data.GameObjects;
using Data.Settings;
using Game;
using Game.Auxiliary;
using Game.Quest;
using static Game.SceneObjects;
using GameGUI.Animations;
using GameGUI.ListView;
using GameGUI.TauntMessage;
using GameGUI.Widgets;
using StringInject;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI.Screens
{
	public class DefendersWindow : GUIDialog
	{
		[SerializeField] ItemsListView _troopsList; 
		[SerializeField] Text          _teamWeightText; 
		[SerializeField] Text          _tournamentRateText; 
		[SerializeField] Text          _pvpShipRateText; 
		[SerializeField] Text          _clanWarsRateText; 
		[SerializeField] Button        _prepareDefendersButton;
        HeroPortraitInfoMenu _heroInfoMenu;
        [SerializeField] Button        _messageSubWindowButton;
		TauntMessageSubWindow          _messageSubWindow;

		public Action onCloseButton;
		public Action onPrepare;

		readonly LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();


		public override UIMode uiMode
		{
			get { return UIMode.Top_Currency; }
		}


		/// <summary>
		/// Existing listeners are cleared first so a click runs only the assigned delegate.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			_closeButton.onClick.RemoveAllListeners();
			_closeButton.onClick.AddListener(() => { onCloseButton(); });

			_prepareDefendersButton.onClick.RemoveAllListeners();
			_prepareDefendersButton.onClick.AddListener(() => { onPrepare(); });

			// The tutorial flag is read once here: until the tutorial is finished portraits stay
			// non-interactable; afterwards one info menu, loaded on first use, is shared by every
			// portrait.
			bool tutorialFinished = TheGame.ioc.getClass<IPlayerState>().state.getGlobalFlag(GlobalFlags.tutorial_finished);
			_troopsList.viewModel = new ItemsListViewEventModel<PlayerHero>();
			_troopsList.onSetData += delegate(object data, GameObject go)
			{
				HeroPortrait portrait = go.GetComponent<HeroPortrait>();
				portrait.initFromCast(data, HeroPortrait.HeroPortraitSize.Medium);
				bool showHeroInfoMenu = tutorialFinished;
                if (showHeroInfoMenu)
                {
                    _heroInfoMenu = _heroInfoMenu ?? HeroPortraitInfoMenu.load(portrait, null);
                    HeroPortraitInfoMenu.append(portrait, _heroInfoMenu);
				}
				else
				{
					portrait.interactable = false;
				}
			};
			// Fires when an item is replaced in place, so the portrait animates from the old hero
			// to the new one.
			_troopsList.onResetData += delegate(object was, object now, GameObject go)
			{
				PlayerHero wasHero = (PlayerHero) was;
				PlayerHero nowHero = (PlayerHero) now;
				HeroPortrait portrait = go.GetComponent<HeroPortrait>();
				portrait.animateReplaced(wasHero, nowHero);
			};

			// The sub-window is loaded once and reused; its hide event routes back through
			// toggleSubWindow.
			_messageSubWindowButton.onClick.AddListener(() =>
			{
				if (_messageSubWindow == null)
				{
					_messageSubWindow = guiLoader.instance.loadPanel<TauntMessageSubWindow>(transform);
					_messageSubWindow.initDefenders();
					_messageSubWindow.onHide += delegate { toggleSubWindow(_messageSubWindow.gameObject, false); };
				}
				toggleSubWindow(_messageSubWindow.gameObject, true);
			});
		}


		/// <summary>
		/// While the sub-window is shown, its button and the currency panel are hidden; hiding it
		/// brings both back.
		/// </summary>
		void toggleSubWindow(GameObject subWindow, bool show)
		{
			subWindow.SetActive(show);
			_messageSubWindowButton.gameObject.SetActive(!show);
			global::Game.SceneObjects.StatsPanel.instance.currencyVisible = !show;
			TryReady();
		}


		/// <summary>
		/// A null or empty team hides the list and returns before any weight animation; teamUpdated
		/// false leaves the list and weight text as they were.
		/// </summary>
		public void updateContent(Defenders defenders, bool teamUpdated)
		{
			List<PlayerHero> heroes = defenders.team;

			// Tournament
			localization.translate(_tournamentRateText).format(defenders.stats.tour.battles, defenders.stats.tour.victory);

			// PVP Ship
			localization.translate(_pvpShipRateText).format(defenders.stats.pvp_ships.battles, defenders.stats.pvp_ships.victory);

			// Clan Wars
			localization.translate(_clanWarsRateText).format(defenders.stats.clan_wars.battles, defenders.stats.clan_wars.victory);

			if (heroes == null || heroes.Count == 0)
			{
				_troopsList.gameObject.SetActive(false);
				return;
			}
			if (teamUpdated)
			{
				ItemsListViewEventModel<PlayerHero> viewModel = _troopsList.viewModel as ItemsListViewEventModel<PlayerHero>;
				List<PlayerHero> wasTroops = viewModel.current;

				_troopsList.gameObject.SetActive(true);
				GetComponent<AnimatorController>().removeGroup("HeroPortraitGroup");
				// A size change replaces the whole list; with the same size heroes are replaced by
				// position so each portrait plays its replace animation.
				if (wasTroops.Count != heroes.Count)
				{
					viewModel.replace(heroes);
					viewModel.refresh(false);
				}
				else
				{
					for (int i = 0; i < wasTroops.Count; i++)
					{
						viewModel.replace(wasTroops[i], heroes[i]);
					}
				}

				// для отображения или скрытия ВСЕЙ пати, а не каждого портрета героя
				bool active = gameObject.activeSelf;
				// Counts the weight text up from 0 to the party weight, e.g. weights 10, 20 and 30
				// end at 60; the active flag saved above is restored after the call.
				_guiAnimation.instance.changeNumber(new NumberAdditionSettings()
				{
					target = gameObject,
					from = 0, to = Utils.roundDoubleToFloat(partyWeight(heroes)),
					onChange = delegate(float value) { localization.translate(_teamWeightText).format(Utils.roundFloat(value).formatNumber()); }
				});
				gameObject.SetActive(active);
			}
		}


		/// <summary>
		/// Sums goHero.Weight over the list; null gives 0.
		/// </summary>
		double partyWeight(List<PlayerHero> current)
		{
			double res = 0;
			if (current == null)
				return res;
			current.ForEach(e =>
			{
				res += e.goHero.Weight;
			});
			return res;
		}
	}
}
