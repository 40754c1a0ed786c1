using System;
using Data.GameObjects;
using GameGUI.Widgets;

namespace GameGUI.Windows.HeroCollection
{
	// Карточка героя в карусели коллекции: нажатие - окну (контекстное меню), смена данных героя - обновление
	// снаряжения на остальных карточках, конец анимации улучшения - окну, стрелка улучшения - синхронизация
	public class HeroCollectionCarouselHeroPortrait : HeroPortraitExtension
	{
		private Action<HeroPortrait> _onItemClicked;
		private Action<PlayerHero> _refreshOtherItems;
		private Action _onAnimationFinished;
		private Action<HeroPortraitExperience> _syncUpgradeArrow;

		// collected - вкладка собранных героев: карточка показывает возможность улучшить снаряжение
		public void SetEnvironment(bool collected, Action<HeroPortrait> onItemClicked, Action<PlayerHero> refreshOtherItems,
			Action onAnimationFinished, Action<HeroPortraitExperience> syncUpgradeArrow)
		{
			collectionHero = collected;
			showGearUpg = collected;
			_onItemClicked = onItemClicked;
			_refreshOtherItems = refreshOtherItems;
			_onAnimationFinished = onAnimationFinished;
			_syncUpgradeArrow = syncUpgradeArrow;
		}

		public override void Init(PlayerHero hero)
		{
			base.Init(hero);

			heroPortrait.onHeroChanged = () =>
			{
				if (_refreshOtherItems != null)
				{
					_refreshOtherItems(Data);
				}
			};
			heroPortrait.onStarAnimationFinished = () =>
			{
				if (_onAnimationFinished != null)
				{
					_onAnimationFinished();
				}
			};

			if (collectionHero && heroPortrait.experience != null && _syncUpgradeArrow != null)
			{
				_syncUpgradeArrow(heroPortrait.experience);
			}
		}

		protected override void ItemClick()
		{
			if (_onItemClicked != null)
			{
				_onItemClicked(heroPortrait);
			}
			base.ItemClick();
		}
	}
}
