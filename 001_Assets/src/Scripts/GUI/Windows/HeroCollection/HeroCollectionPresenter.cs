/*
 * Sorts the player's heroes into three list models (available, unavailable and hired mercs) and
 * keeps them in step with the hero collection window. The constructor loads the window, gives it
 * the three lists, fills them, subscribes to model and gear events and only then shows it. Hero
 * updates from the model, and inventory or gear changes that touch unlocked heroes, all go through
 * onHeroUpdated, which moves or swaps list entries and refreshes the collection weight and tabs.
 * While the window is hidden, gear-driven refreshes are skipped and the lists are re-synced on the
 * next show. Closing drops the subscriptions and marks new-hero notifications as seen.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using GameGUI;
using GameGUI.ListView;

using Core;

using Data.GameObjects;
using Game;
using Game.HeroCollection;
using GameGUI.Notification;
using GameGUI.Windows.Gear;


namespace GameGUI.Windows.HeroCollection
{
	public class HeroCollectionPresenter
	{
		private readonly IIoC _ioc;
		private readonly IGearModel _gearModel;
		private readonly IPlayerState _playerState;
		private readonly IHeroesLibrary _heroesLibrary;
		private readonly IGUINotificationAggregator _notificationAggregator;

		private readonly IHeroCollectionModel _model;

		private readonly ItemsListViewEventModel<PlayerHero> _availableHeroesModel = new ItemsListViewEventModel<PlayerHero>();
		private readonly ItemsListViewEventModel<PlayerHero> _unavailableHeroesModel = new ItemsListViewEventModel<PlayerHero>();
		private readonly ItemsListViewEventModel<PlayerHero> _mercsHeroesModel = new ItemsListViewEventModel<PlayerHero>();

		private readonly HeroCollectionWindow _view;
		private bool _gearStatusSynced;
		/// <summary>
		/// Set by the hide handler and cleared by the show handler; while true, gear events return
		/// early, but model hero updates still reach onHeroUpdated.
		/// </summary>
		private bool _silenceMode;

		public HeroCollectionPresenter(IIoC ioc, IGearModel gearModel, IPlayerState playerState, IHeroesLibrary heroesLibrary, IHeroCollectionModel heroCollectionModel, IGUINotificationAggregator notificationAggregator, IGUIManager guiManager)
		{
			_ioc = ioc;
			_gearModel = gearModel;
			_playerState = playerState;
			_heroesLibrary = heroesLibrary;
			_notificationAggregator = notificationAggregator;
			
			_model = heroCollectionModel;
			
			_view = guiManager.loadWindow<HeroCollectionWindow>();
			_view.init(_availableHeroesModel, _unavailableHeroesModel, _mercsHeroesModel);
			
			initLists();
			subscribe();
			
			_view.updateCollectionWeight(_model.collectionWeight);
			_view.tabsPanel.refresh();
			updateInventoryButtonEnabled();
			_view.show();
			
			if(playerState.state.getGlobalFlag(Game.Quest.GlobalFlags.shop_lock))
				_view.getHeroActive = false;
			
			// Subscribed after the first show() call, so it handles later re-shows.
			_view.onShow += (x) =>
			{
				// After a hide _silenceMode is still true, so this call returns at once and the
				// loops below do the catch-up.
				validateAvailableHeroStatus();
				if (_silenceMode)
				{
					_silenceMode = false;
					var allHeroes = _model.allHeroes;
					for (int i = 0; i < _availableHeroesModel.count; i++)
					{
						// Pairs the listed entry (before) with the model's hero that has the same
						// id (after), so replace swaps in the current object.
						onHeroUpdated(_availableHeroesModel.current[i], allHeroes.Find((hero) => { return hero.id == _availableHeroesModel.current[i].id; }));
					}
					_availableHeroesModel.refresh();
					
					for (int i = 0; i < _unavailableHeroesModel.count; i++)
					{
						onHeroUpdated(_unavailableHeroesModel.current[i], allHeroes.Find((hero) => { return hero.id == _unavailableHeroesModel.current[i].id; }));
					}
					_unavailableHeroesModel.refresh();
					
					_view.updateCollectionWeight(_model.collectionWeight);
				}
			};
			_view.onHide += (x) =>
			{
				_silenceMode = true;
			};
		}

		private void subscribe()
		{
			_view.onClosed += shutdown;
			_model.onHeroUpdated += onHeroUpdated;

			_gearModel.onGearInventoryChanged += validateAvailableHeroStatus;
			_gearModel.onGearInventoryChanged += updateInventoryButtonEnabled;

			_gearModel.onGearChanged += changeHeroByGearWrapper;
		}

		private void initLists()
		{
			List<PlayerHero> mercs = new List<PlayerHero>();
			List<PlayerHero> available = new List<PlayerHero>();
			List<PlayerHero> unavailable = new List<PlayerHero>();
			// Available heroes order by rarity, faction and name; unavailable ones use the same
			// order behind locked, upgradable heroes.
			_availableHeroesModel.sort(compareRarityFactionIdent);
			_unavailableHeroesModel.sort(compareActivatableRarityFactionIdent);
			
			//Разделение героев на мерсов, доступных и недоступных
			foreach (PlayerHero hero in _model.allHeroes)
			{
				// Locked heroes go to unavailable whether hired or not; a hired hero that is not
				// effective lands in no list.
				if (hero.isLocked())
				{
					unavailable.Add(hero);
				}
				else if (hero.isHire() && hero.isEffective())
				{
					mercs.Add(hero);
				}
				else if (!hero.isHire())
				{
					available.Add(hero);
				}
			}

			_availableHeroesModel.replace(available);
			_availableHeroesModel.refresh();

			_unavailableHeroesModel.replace(unavailable);
			_unavailableHeroesModel.refresh();

			_mercsHeroesModel.replace(mercs);
			_mercsHeroesModel.refresh();
		}

		private void shutdown(IGUIView a)
		{
			_model.onHeroUpdated -= onHeroUpdated;

			_gearModel.onGearInventoryChanged -= validateAvailableHeroStatus;
			_gearModel.onGearInventoryChanged -= updateInventoryButtonEnabled;

			_gearModel.onGearChanged -= changeHeroByGearWrapper;

			// The aggregator's HeroNew notifications are marked seen on every close.
			_notificationAggregator.seenNotifications(NotificationType.HeroNew);
		}

		private void validateAvailableHeroStatus()
		{
			_gearStatusSynced = false;
			if (_silenceMode)
			{
				return;
			}

			// Each unlocked hero is passed as both before and after, so its row is replaced in
			// place and weight and tabs refresh; locked heroes are skipped.
			foreach (var hero in _model.allHeroes)
			{
				if (!hero.isLocked())
				{
					onHeroUpdated(hero, hero);
				}
			}

			_gearStatusSynced = true;
		}

		private void updateInventoryButtonEnabled()
		{
			// Each button is enabled only when its inventory holds at least one item.
			_view.updateInventoryButtonEnabled(_gearModel.inventory(GOInventoryType.gear_item).Count > 0);
			_view.updateGemButtonEnabled(_gearModel.inventory(GOInventoryType.gem_inventory).Count > 0);
		}

		private void changeHeroByGearWrapper(GearWrapper gearWrapper)
		{
			if (_silenceMode)
			{
				return;
			}

			var heroes = _gearModel.suitableHeroes(gearWrapper);
			foreach (var hero in _model.allHeroes)
			{
				// Matches by reference against hero.goHero, so only the exact game objects
				// returned as suitable count.
				if (!hero.isLocked() && heroes.Any(x => ReferenceEquals(x, hero.goHero)))
				{
					onHeroUpdated(hero, hero);
				}
			}
		}

		private void onHeroUpdated(PlayerHero before, PlayerHero after)
		{
			// An unlock moves the hero from the unavailable list to the available one; any other
			// update replaces it in whichever list holds it, defaulting to the available list.
			if (before.isLocked() && !after.isLocked())
			{
				_unavailableHeroesModel.remove(before);
				_availableHeroesModel.add(after);
			}
			else
			{
				if (_unavailableHeroesModel.has(item => item == before))
				{
					_unavailableHeroesModel.replace(before, after);
				}
				else
				{
					_availableHeroesModel.replace(before, after);
				}
			}
			
			// A status of none on either side, or a null after, drops the hero from the mercs
			// list.
			if (after == null ||  after.status == GOHeroStatus.none || before.status == GOHeroStatus.none) 
			{
				_mercsHeroesModel.remove(before);
			}

			_view.updateCollectionWeight(_model.collectionWeight);
			_view.tabsPanel.refresh();
		}

		private int compareActivatableRarityFactionIdent(PlayerHero first, PlayerHero second)
		{
			var firstIsUpgradable = first.isLocked() && first.isUpgradable(_heroesLibrary);
			var secondIsUpgradable = second.isLocked() && second.isUpgradable(_heroesLibrary);
			// Comparing second to first puts true first: if only first is upgradable,
			// false.CompareTo(true) gives -1 and first sorts ahead.
			int compareResult = secondIsUpgradable.CompareTo(firstIsUpgradable);

			if(compareResult == 0)
				compareResult = compareRarityFactionIdent(first, second);

			return compareResult;
		}

		private int compareRarityFactionIdent(PlayerHero first, PlayerHero second)
		{
			return GOUtils.compareRarityFactionIdent(first.goHero.Rarity, second.goHero.Rarity, first.goHero.Faction, second.goHero.Faction, first.goHero.HeroName, second.goHero.HeroName);
		}
	}
}
