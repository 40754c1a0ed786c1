/*
 * Carousel portrait that colorizes its hero portrait white after base initialisation.
 */
using Data.GameObjects;
using UnityEngine;


namespace GameGUI
{
	public class PrepareDefenderCarouselHeroPortrait : HeroCarouselSelectablePortrait
	{
		public override void Init(PlayerHero data)
		{
			base.Init(data);
			heroPortrait.colorize(Color.white, 1);
		}
	}
}
