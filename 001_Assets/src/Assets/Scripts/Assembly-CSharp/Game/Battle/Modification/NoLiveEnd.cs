/*
 * End condition: the battle ends when no hero on the chosen side is alive, and the result is the
 * configured win flag.
 */
using System;
using Game.Battle.Generator;
using Data.GameObjects;
using System.Collections.Generic;
using Data.Battle;

namespace Game.Battle.Modification
{
	public class NoLiveEnd : IBattleEndModification
	{
		protected HeroSide _side;
		protected bool _isWin;

		public NoLiveEnd(HeroSide side, bool isWin = false)
		{
			_side = side;
			_isWin = isWin;
		}

		/// <summary>
		/// Null means the battle continues, because some hero on the side still lives.
		/// </summary>
		public virtual bool? isBattleEndAndWinResult(IBattleModel battleModel)
		{
			var heroes = battleModel.getHeroes(_side);
			for (var i = 0; i < heroes.Length; i++)
			{
				if (heroes[i].IsLive)
					return null;
			}
			return _isWin;
		}

		public virtual bool isBattleWillEnd(List<GOHero> allHeroes, BattleStepHero[] stepHeroes)
		{
			for (var heroId = 0; heroId < allHeroes.Count; heroId++)
			{
				var h = allHeroes[heroId];
				if (h.Side == _side && h.IsLive)
				{
					// The loop index into allHeroes is matched against the step hero's Id. A
					// living hero absent from the step survives.
					var stepHero = Array.Find(stepHeroes, hero => hero.Id == heroId);
					if (stepHero != null)
					{
						// The hero survives unless the step marks it dead and its health minus the
						// damage is at most zero. For example, 30 health minus 30 damage leaves 0.
						if (!stepHero.IsDead || h.CurrentHealth - stepHero.Damage.fullDamage > 0)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}

			return true;
		}
	}
}
