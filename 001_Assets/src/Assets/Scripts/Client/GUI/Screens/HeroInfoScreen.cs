/*
 * Screen showing one hero at a time from a list, with a 3D model on a stand point, a portrait card
 * on a world-space canvas and a HeroInfoWindow. Callers enter through onHeroInfo or a show
 * overload; the first show calls init, which loads the window, wires its events, creates the
 * portrait and subscribes to model and dispatcher events. Swipes pick a neighbouring index, and
 * showCasted routes the entry to the PlayerHero, GOHero or GOHeroTemplate overload. OnDestroy
 * removes the subscriptions and sends the swipe count as a statistic.
 */
using Data.GameObjects;
using Game;
using Game.HeroCollection;
using GameGUI.ListView;
using GameGUI.Other;
using GameGUI.ScreenManagement;
using GameGUI.Widgets;
using GameGUI.Windows;
using GameGUI.Windows.Gear;
using GameGUI.Windows.HeroInfo;
using Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Stat;

namespace GameGUI
{
	public class HeroInfoScreen : GUIScreen
	{
		private const string LogTag = "HeroInfoScreen";
		[SerializeField] private Transform _heroStandPointContainer;
		[SerializeField] private GUICharacterStandPoint _heroStandPoint;
		[SerializeField] private Swipe _swipe;
		[SerializeField] private Canvas _worldCanvas;
		[SerializeField] private Transform _arenaPoints;
		[SerializeField] private Transform _cameraPitching;
		[SerializeField] private Transform _particlesObject;
		[SerializeField] private string _highLightParticleName;
		[SerializeField] private string _heroUpgradeParticleName;
		[SerializeField] private string _heroEnhancedParticleName;
		[SerializeField] private AdditionalSceneScounds _addSceneSounds;
		[SerializeField] private GameObject _heroPortraitPref;

		/// <summary>
		/// Baseline canvas height captured in init; PlayerHero entries use it, GOHero entries sit
		/// 0.22 lower.
		/// </summary>
		private float _worldCanvasHighPositionY;
		private IList _heroes;
		private int _currentHeroIndex;
		/// <summary>
		/// Non-null only while changeHeroIndex runs, so model and portrait changes animate only
		/// when a swipe caused them.
		/// </summary>
		private Swipe.SwipeDirection? _swipedDirection;
		private HeroController _heroController;
		private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private HeroInfoWindow _infoWindow;
		private readonly LazyInjection<IGearModel> _gearModel = new LazyInjection<IGearModel>();
		private readonly LazyInjection<IPlatformStuff> _platform = new LazyInjection<IPlatformStuff>();
		private readonly LazyInjection<IHeroesLibrary> _heroesLibrary = new LazyInjection<IHeroesLibrary>();
		private readonly LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
		private readonly LazyInjection<IScreenManager> _screenManager = new LazyInjection<IScreenManager>();
		private readonly LazyInjection<IParticlePlayer> _particlePlayer = new LazyInjection<IParticlePlayer>();
		private readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();
		private readonly LazyInjection<IHeroCollectionModel> _heroCollectionModel = new LazyInjection<IHeroCollectionModel>();
		private readonly LazyInjection<IResourcesObjectFactory> _resourceFactory = new LazyInjection<IResourcesObjectFactory>();
		private HeroPortrait _portrait;
		/// <summary>
		/// Hero IDs shown since the last asset unload; see showHeroModel for when it is cleared.
		/// </summary>
		private List<string> _heroModelsCached = new List<string>();
		/// <summary>
		/// Set by the one_element_interactive_lock event; while true, swipes are ignored.
		/// </summary>
		private bool _isOnlyElementInteractive = false;
		/// <summary>
		/// Counts every swipe, including ones that do not change the hero; reported once from
		/// OnDestroy.
		/// </summary>
		private int _swipeCount;

		#region GUIScreen

		public override UIMode uiMode
		{
			get
			{
				return UIMode.None;
			}
		}

		#endregion

		/// <summary>
		/// Called from show only while _infoWindow is null, so the wiring below happens once per
		/// screen.
		/// </summary>
		private void init()
		{
			_worldCanvasHighPositionY = _worldCanvas.transform.localPosition.y;

			_infoWindow = guiManager.instance.loadWindow<HeroInfoWindow>();
			_infoWindow.onCloseButton += guiManager.instance.openPreviousScreen;
			// Enhancement previews are applied straight to the current hero model.
			_infoWindow.onEnhancePreview += (enhanced) =>
			{
				if (_heroController != null)
					_heroController.setEnhance(enhanced);
			};
			_infoWindow.onEnhance += () =>
			{
				if (!string.IsNullOrEmpty(_heroEnhancedParticleName))
					_particlePlayer.instance.playParticle(_heroEnhancedParticleName, _particlesObject);
			};
			_infoWindow.onUpgrade += () =>
			{
				if (!string.IsNullOrEmpty(_heroUpgradeParticleName))
					_particlePlayer.instance.playParticle(_heroUpgradeParticleName, _particlesObject);
			};

			// The portrait lives on the world canvas, so positionCanvas moves it along with the
			// canvas.
			_portrait = Instantiate(_heroPortraitPref, _worldCanvas.transform).GetComponent<HeroPortrait>();

			var portraitButton = _portrait.GetComponent<ButtonExtended>();
			portraitButton.onClick.AddListener(_infoWindow.toggleDescription);
			GUIUtils.dupe(HeroPortraitExperience.prefab()).init(_portrait);
			GUIUtils.dupe(HeroPortraitStamina.prefab()).init(_portrait, false, 4f);

			// The stand point moves to the arena point named after the current environment scene;
			// if none matches, a scene sound group plays instead.
			Transform childPointTransform = _arenaPoints.findChild(getVisualSceneName());

			if (childPointTransform != null)
			{
				_heroStandPointContainer.position = childPointTransform.transform.position;
				_heroStandPointContainer.rotation = childPointTransform.transform.rotation;
			}
			else
			{
				_addSceneSounds.onSoundGroup();
			}

			_heroCollectionModel.instance.onHeroUpdated += refreshPlayerHero;
			_gearModel.instance.onGearInventoryChanged += updateCraftStatus;
			// Opening or closing any dialog re-evaluates whether swiping and the portrait are
			// allowed.
			_eventDispatcher.instance.addEventListener("dialog_ready", toggleSwipe);
			_eventDispatcher.instance.addEventListener("dialog_closed", toggleSwipe);
			_eventDispatcher.instance.addEventListener("one_element_interactive_lock", onlyElementInteractiveEvent);

			_cameraPitching.gameObject.AddComponent<Game.Cameras.CameraPitching>();

			_particlePlayer.instance.playParticle(_highLightParticleName, _particlesObject);

			_swipe.onSwipe += changeHeroIndex;
		}

		protected override void OnDestroy()
		{
			_heroCollectionModel.instance.onHeroUpdated -= refreshPlayerHero;
			_gearModel.instance.onGearInventoryChanged -= updateCraftStatus;
			_eventDispatcher.instance.removeEventListener("dialog_ready", toggleSwipe);
			_eventDispatcher.instance.removeEventListener("dialog_closed", toggleSwipe);
			_eventDispatcher.instance.removeEventListener("one_element_interactive_lock", onlyElementInteractiveEvent);

			// The statistic is sent once, when the screen is destroyed.
			sendStatOnSwipe();

			base.OnDestroy();
		}

		/// <summary>
		/// If currentHero is not in the list, IndexOf gives -1 and heroPageIndexChanged logs an
		/// error and falls back to the first hero.
		/// </summary>
		public static void onHeroInfo(IList heroesList, object currentHero)
		{
			var guiManager = TheGame.ioc.getClass<IGUIManager>();
			guiManager.openScreen<HeroInfoScreen>(string.Empty, screen =>
			{
				screen.show(heroesList, heroesList.IndexOf(currentHero));
			});

			var dispatcher = TheGame.ioc.getClass<Core.IEventDispatcher>();
			dispatcher.executeEvent("hero_portrait_interact", ItemsListView.ClickType.DoubleClick);
		}

		public void show(IItemsListViewModel viewModel, object currentHero)
		{
			// Copying into an array makes a snapshot, so later changes to the view model's list do
			// not affect swiping here.
			var itemsArray = new object[viewModel.currentList.Count];
			viewModel.currentList.CopyTo(itemsArray, 0);
			int indexOfFirstElementInViewModel = viewModel.currentList.IndexOf(currentHero);
			show(itemsArray, indexOfFirstElementInViewModel);
		}

		public void show(IList heroes, int currentHeroIndex)
		{
			if (_infoWindow == null)
				init();

			_heroes = heroes;
			// Swiping is enabled only when there is more than one hero to move between.
			_swipe.enabled = heroes.Count > 1;

			heroPageIndexChanged(currentHeroIndex);
		}

		private void showCasted(object hero)
		{
			// The && chain stops at the first tryCast that returns true; the error is logged only
			// if all three return false.
			if (!Common.Utils.tryCast<GOHero>(hero, show) &&
				!Common.Utils.tryCast<PlayerHero>(hero, show) &&
				!Common.Utils.tryCast<GOHeroTemplate>(hero, show))
			{
				_log.instance.LogError(LogTag, "unknown hero data type");
			}
		}

		private void show(PlayerHero playerHero)
		{
			positionCanvas(_worldCanvasHighPositionY);

			string heroId = playerHero.id;

			// Prefers the current copy from the hero collection by id and falls back to the passed
			// object when none is found.
			PlayerHero updatedHero = _heroCollectionModel.instance.allHeroes.Find(hero => hero.id == heroId);

			if (updatedHero == null)
				updatedHero = playerHero;

			_infoWindow.show(updatedHero);
			showHeroModel(updatedHero.goHero, updatedHero.enhancement);

			// The first hero shown sets up a large portrait; later ones animate the replacement,
			// sliding left when the swipe was left.
			if (_portrait.hero == null)
			{
				_portrait.curPortraitSize = HeroPortrait.HeroPortraitSize.Large;
				_portrait.resizeCard(HeroPortrait.HeroPortraitSize.Large);
				_portrait.initFrom(updatedHero);
			}
			else
			{
				_portrait.animateReplaced(_portrait.hero, updatedHero, _swipedDirection == Swipe.SwipeDirection.Left);
			}
		}

		private void show(GOHero current)
		{
			// GOHero entries place the canvas 0.22 below the baseline used for PlayerHero.
			positionCanvas(_worldCanvasHighPositionY - 0.22f);

			_infoWindow.show(current);
			showHeroModel(current, current.EnhanceLevel);

			if (_portrait.hero == null)
			{
				_portrait.curPortraitSize = HeroPortrait.HeroPortraitSize.Large;
				_portrait.resizeCard(HeroPortrait.HeroPortraitSize.Large);
				_portrait.initFrom(current);
			}
			else
			{
				_portrait.animateReplaced(_portrait.hero, current, _swipedDirection == Swipe.SwipeDirection.Left);
			}
		}

		private void show(GOHeroTemplate hero)
		{
			// A template is turned into a GOHero by the factory and then shown through the GOHero
			// path.
			show(_goHeroFactory.instance.getHero(hero.ident, 1, 0, 0, null, null, null));
		}

		private void showHeroModel(GOHero hero, int enhanceLevel)   
		{
			string heroId = hero.HeroName;
			GOHeroTemplate template = _heroesLibrary.instance.heroById(heroId);
			GameObject heroGO = _resourceFactory.instance.loadObject(ResourceType.Hero, hero.ModelName);
			// The controller is kept so enhance previews and later refreshes act on this model.
			_heroController = heroGO.GetComponent<HeroController>();
			_heroController.setWeapons(template.weapon_prefab);
			_heroController.setEnhance(enhanceLevel);
			_addSceneSounds.loadHeroIdleGroup(_heroController);

			if (_swipedDirection != null)
			{
				_heroStandPoint.replaceHeroAnimated(_heroController, _swipedDirection == Swipe.SwipeDirection.Left, HeroController.HeroType.Idle);
			}
			else
			{
				_heroStandPoint.replaceHero(_heroController, HeroController.HeroType.Idle, true);
			}

			// The check runs before adding, so after four distinct heroes the fifth one triggers
			// the unload and clear and then becomes the only cached ID.
			if (_heroModelsCached.Count > 3)
			{
				_platform.instance.unloadUnusedAssets();
				_heroModelsCached.Clear();
			}

			if (!_heroModelsCached.Contains(heroId))
				_heroModelsCached.Add(heroId);
		}

		/// <summary>
		/// The index is stored before validation; an out-of-range value is then replaced by 0.
		/// </summary>
		private void heroPageIndexChanged(int currentHeroIndex)
		{
			_currentHeroIndex = currentHeroIndex;

			if (_heroes == null || _heroes.Count == 0)
			{
				_log.instance.LogError(LogTag, "no heroes to show");
				return;
			}

			if (!Common.Utils.InRange(_currentHeroIndex, 0, _heroes.Count - 1))
			{
				_log.instance.LogError(LogTag, "wrong current hero index; showing first one");
				_currentHeroIndex = 0;
			}

			showCasted(_heroes[_currentHeroIndex]);
		}

		/// <summary>
		/// oldHeroIndex ends up holding the target index: loopedIndex is asked to increment on a
		/// left swipe and decrement on a right swipe.
		/// </summary>
		private void changeHeroIndex(Swipe.SwipeDirection direction)
		{
			if (_isOnlyElementInteractive)
				return;
			
			int oldHeroIndex = _currentHeroIndex;

			_swipedDirection = direction;

			if (direction == Swipe.SwipeDirection.Left)
			{
				oldHeroIndex = Common.Utils.loopedIndex(_currentHeroIndex, _heroes.Count, increment: true);
			}
			else if (direction == Swipe.SwipeDirection.Right)
			{
				oldHeroIndex = Common.Utils.loopedIndex(_currentHeroIndex, _heroes.Count, increment: false);
			}

			// Nothing changes when the index stays the same or the target is a GOHeroUnknownPack;
			// the direction is still reset and the swipe still counted.
			if (oldHeroIndex != _currentHeroIndex && (_heroes[oldHeroIndex] is GOHeroUnknownPack) == false)
			{
				heroPageIndexChanged(oldHeroIndex);
			}

			_swipedDirection = null;

			++_swipeCount;
		}

		/// <summary>
		/// After a gear inventory change, the portrait is refreshed only when it shows a
		/// PlayerHero.
		/// </summary>
		private void updateCraftStatus()
		{
			var heroPortrait = _portrait.hero as PlayerHero;

			if (heroPortrait != null)
			{
				_portrait.initFrom(heroPortrait);
			}
		}

		private void refreshPlayerHero(PlayerHero before, PlayerHero after)
		{
			PlayerHero heroPortraitPlayerHero = _portrait.hero as PlayerHero;

			// Only an update to the hero currently on the portrait redraws the window, model and
			// portrait; the upgrade sound plays only on a level change.
			if (heroPortraitPlayerHero != null && heroPortraitPlayerHero.id == before.id)
			{
				_infoWindow.show(after, before);
				showHeroModel(after.goHero, after.enhancement);

				if (before.level != after.level && before.id == after.id)
				{
					_portrait.playUpgradeSound();
				}

				_portrait.animateUpgraded(before, after);
			}
		}

		private string getVisualSceneName()
		{
			var thisScreenData = _screenManager.instance.currentScreen;
			// Uses the child environment scene if set, otherwise the environment scene, and null
			// when there is no current screen.
			return thisScreenData != null ? (thisScreenData.childEnvironmentScene ?? thisScreenData.environmentScene) : null;
		}

		private void toggleSwipe(object dummy = null)
		{
			IGUIDialog window = guiManager.instance.currentWindow;
			// Swiping and the portrait stay active when no window is open, the window is hidden,
			// or the window on top is the hero info window itself.
			bool isWindowHidden = window == null || window.isShowed == false || window is HeroInfoWindow;

			_swipe.enabled = isWindowHidden;

			_portrait.gameObject.SetActive(isWindowHidden);
		}

		private void positionCanvas(float positionY)
		{
			Vector3 canvasPosition = _worldCanvas.transform.localPosition;
			_worldCanvas.transform.localPosition = new Vector3(canvasPosition.x, positionY, canvasPosition.z);
		}

		private void onlyElementInteractiveEvent(object value)
		{
			// The event payload must be a bool, otherwise this cast throws.
			_isOnlyElementInteractive = (bool)value;
		}

		private void sendStatOnSwipe()
		{
			// Reports the reason "hero_swipe" together with the accumulated swipe count.
			StatEvent eventStat = new StatEvent(StatEventType.client_ui, new List<EventField>());
			eventStat.customFields.Add(new EventField("reason", EventFieldType.td16, "hero_swipe"));
			eventStat.customFields.Add(new EventField("swipe_count", EventFieldType.ui16, _swipeCount));
			TheGame.ioc.getClass<IStat>().sendEvent(eventStat, new StatFieldsName.FieldGroups[1]);
		}
	}
}
