/*
 * Binds a hero to a carousel portrait, marks it when the team list already holds a hero with the
 * same id, and forwards clicks to callbacks supplied by SetEnvironment. SetEnvironment should run
 * before Init, because Init reads the team model for the mark and invokes the upgrade-notification
 * callback immediately. Init can run again when the item is reused for another hero.
 */
using System;
using Data.GameObjects;
using GameGUI.ListView;
using UnityEngine;

namespace GameGUI
{
	// Портрет героя в карусели выбора отряда: отмечен, если герой уже в отряде (teamViewModel);
	// нажатие и двойное нажатие передаются окну
	public class HeroCarouselSelectablePortrait : MonoBehaviour, ICarouselItem<PlayerHero>
	{
		[SerializeField] protected HeroPortrait heroPortrait;
		[SerializeField] private GameObject _selectedMark;
		[SerializeField] protected ItemsListView.ClickType clickableItem = ItemsListView.ClickType.Click | ItemsListView.ClickType.DoubleClick;

		private ItemsListViewModel<PlayerHero> _teamViewModel;
		private Action<object> _onClicked;
		private Action<object> _onItemDoubleClicked;
		private Action<object, GameObject> _addUpgradeNotification;

		public PlayerHero Data { get; set; }

		public RectTransform Rect { get { return transform as RectTransform; } }

		protected ButtonExtended heroPortraitBtn { get { return heroPortrait.GetComponent<ButtonExtended>(); } }

		public void SetEnvironment(ItemsListViewModel<PlayerHero> teamViewModel, Action<object> onClicked,
			Action<object> onItemDoubleClicked, Action<object, GameObject> addUpgradeNotification)
		{
			_teamViewModel = teamViewModel;
			_onClicked = onClicked;
			_onItemDoubleClicked = onItemDoubleClicked;
			_addUpgradeNotification = addUpgradeNotification;
		}

		public virtual void Init(PlayerHero data)
		{
			Data = data;
			heroPortrait.initFromCast(data, HeroPortrait.HeroPortraitSize.Medium);
			setHeroSelected();

			var button = heroPortraitBtn;
			// Removing the handlers first keeps repeated Init calls from subscribing twice and
			// firing one click more than once.
			button.onClickSingle -= click;
			button.onClickDouble -= doubleClick;
			// clickableItem is a flag set; with both flags set (the default), single and double
			// clicks are both wired.
			if (Common.Utils.checkFlag(clickableItem, ItemsListView.ClickType.Click))
			{
				button.onClickSingle += click;
			}
			if (Common.Utils.checkFlag(clickableItem, ItemsListView.ClickType.DoubleClick))
			{
				button.onClickDouble += doubleClick;
			}

			if (_addUpgradeNotification != null)
			{
				_addUpgradeNotification(data, heroPortrait.gameObject);
			}
		}

		// отметка "в отряде"
		public void setHeroSelected()
		{
			// Heroes are matched by id rather than by reference, so a different PlayerHero object
			// for the same hero still counts as selected.
			bool selected = Data != null && _teamViewModel != null && _teamViewModel.has(hero => hero.id == Data.id);
			_selectedMark.SetActive(selected);
		}

		public void Clear()
		{
			// Only the data is dropped; callbacks and button handlers stay until the next Init.
			Data = null;
		}

		public void Dispose()
		{
		}

		private void click()
		{
			if (_onClicked != null)
			{
				_onClicked(Data);
			}
		}

		private void doubleClick()
		{
			if (_onItemDoubleClicked != null)
			{
				_onItemDoubleClicked(Data);
			}
		}
	}
}
