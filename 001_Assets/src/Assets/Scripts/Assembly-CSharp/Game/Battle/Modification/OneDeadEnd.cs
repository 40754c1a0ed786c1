/*
 * End rule in which the watched side stops the battle with its first dead hero.
 * isBattleEndAndWinResult returns the preset result once any hero of _side is not alive, and null
 * otherwise. isBattleWillEnd predicts the same outcome from a step's damage.
 */
using System;
using Data.Battle;
using Data.GameObjects;
using System.Collections.Generic;

namespace Game.Battle.Modification
{
	/// <summary>
	/// Сложный режим: бой кончается, как только погибает один герой стороны.
	/// </summary>
	public class OneDeadEnd : NoLiveEnd
	{
		public OneDeadEnd(HeroSide side, bool isWin = false) : base(side, isWin)
		{
		}

		public override bool? isBattleEndAndWinResult(IBattleModel battleModel)
		{
			var heroes = battleModel.getHeroes(_side);
			for (var i = 0; i < heroes.Length; i++)
			{
				if (!heroes[i].IsLive)
					return _isWin;
			}
			return null;
		}

		public override bool isBattleWillEnd(List<GOHero> allHeroes, BattleStepHero[] stepHeroes)
		{
			for (var heroId = 0; heroId < allHeroes.Count; heroId++)
			{
				var h = allHeroes[heroId];
				if (h.Side == _side)
				{
					if (!h.IsLive)
						return true;
					// Step heroes are matched by their index in allHeroes, so Id must equal the
					// list position.
					var stepHero = Array.Find(stepHeroes, hero => hero.Id == heroId);
					// The check needs the death flag and enough damage. For example, 30 health and
					// 30 full damage gives 0, which ends the battle.
					if (stepHero != null && stepHero.IsDead && h.CurrentHealth - stepHero.Damage.fullDamage <= 0)
						return true;
				}
			}

			return false;
		}
	}
}
