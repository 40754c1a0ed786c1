/*
 * Multi-select gesture that uses enemy portraits from a HeroesHealthPanel on the same object
 * instead of 3D arrows. setParameters rewires each portrait button so that a click records that
 * portrait's heroId, forwards it through onTouch and hides the selection. show then activates
 * every portrait, adding the particle marker for ids in the rage list. Update hides the gesture on
 * timeout unless it is paused. animateHide clears the selectors and listeners, then hands off to
 * the base hide.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using GameGUI;
using UnityEngine.UI;

namespace Game.Battle
{
	public class GestureMultiSelect2D : GestureMultiSelect
	{
		private BattlePortrait _battlePortrait;
		private List<int> _ragedHeroes;

		protected override void Update()
		{
			if (!_isActive) return;

			base.Update();

			// While paused, the timeout does not hide the gesture.
			if (currentTime > _gestureStartTime + _gestureTime && !_gestureIsPaused)
			{
				animateHide();
				_isActive = false;
				return;
			}
		}

		public override void setParameters(object parameters)
		{
			if (parameters != null)
			{
				var _parameters = parameters as object[];
				_ragedHeroes = _parameters[1] as List<int>;
				// Reset so that a selection from a previous round does not carry over.
				_selectedButtonId = -1;
				var heroesPortrait = GetComponent<HeroesHealthPanel>().getBattlePortraits(HeroSide.Enemy);
				for (int i = 0; i < heroesPortrait.Count; i++)
				{
					var heroSelectButton = heroesPortrait[i].GetComponentInChildren<Button>();
					if (heroSelectButton != null)
					{
						// Clearing first stops handlers stacking over repeated calls, but it also
						// removes any other listeners on the button.
						heroSelectButton.onClick.RemoveAllListeners();
						heroSelectButton.onClick.AddListener(
							() =>
							{
								// The loop-scoped button captured here lets each handler resolve
								// its own portrait.
								_battlePortrait = heroSelectButton.GetComponentInParent<BattlePortrait>();
								_selectedButtonId = _battlePortrait.heroId;
								onTouch(_selectedButtonId);
								animateHide();
								_isActive = false;
							}
						);
					}
				}
				show();
			}
		}

		public void show()
		{
			var heroesPortrait = GetComponent<HeroesHealthPanel>().getBattlePortraits(HeroSide.Enemy);
			for (int i = 0; i < heroesPortrait.Count; i++)
			{
				var portrait = heroesPortrait[i].GetComponentInChildren<BattlePortrait>();
				if (portrait != null)
				{
					portrait.toggleActiveSelector(true);
					portrait.isPortraitActive = true;
					portrait.saturate();
					portrait.toggleSelectorParticle(true, _ragedHeroes != null && _ragedHeroes.Contains(portrait.heroId));
				}
			}
			GetComponent<HeroesHealthPanel>().updatePortraitsPositions();
		}

		public override void animateHide()
		{
			var heroesPortrait = GetComponent<HeroesHealthPanel>().getBattlePortraits(HeroSide.Enemy);
			for (int i = 0; i < heroesPortrait.Count; i++)
			{
				var portrait = heroesPortrait[i].GetComponentInChildren<BattlePortrait>();
				if (portrait != null)
				{
					portrait.toggleSelectorParticle(false, false);
					portrait.toggleActiveSelector(false);
					portrait.isPortraitActive = false;
					// _battlePortrait is set only by a click and is not cleared between rounds.
					// That portrait stays active while the others are desaturated.
					if (portrait != _battlePortrait)
					{
						portrait.desaturate();
					}
					else
					{
						portrait.toggleActive(true);
					}

				}

				var heroSelectButton = heroesPortrait[i].GetComponentInChildren<Button>();
				if (heroSelectButton != null)
				{
					heroSelectButton.onClick.RemoveAllListeners();
				}
			}
			GetComponent<HeroesHealthPanel>().updatePortraitsPositions();
			base.animateHide();
		}

		/// <summary>
		/// Empty, so no reset runs; loadGesture also skips resetGesture for MultiSelect.
		/// </summary>
		public override void resetGesture()
		{
		}
	}
}
