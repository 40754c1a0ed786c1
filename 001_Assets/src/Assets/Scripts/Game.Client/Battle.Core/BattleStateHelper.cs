/*
 * Picks the battle phase from the model: End once the battle is complete, Selector when the player
 * must choose an attack target, and Action otherwise.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game.Battle.Generator;

namespace Game.Battle {
	public static class BattleStateHelper {
		public static BattleStateType getBattleState (IBattleModel battleModel) {
			if (battleModel.isBattleComplete) {
				return BattleStateType.End;
			}

			if (isSelector (battleModel)) {
				return BattleStateType.Selector;
			}

			return BattleStateType.Action;
		}

		/// <summary>
		/// Reads only the first turn entry, so the turn order must be non-empty. Target choice is
		/// offered only to a player hero that attacks and is neither provoked nor stunned. It must
		/// face more than one live attacking enemy, and be either unpoisoned or the hero recorded
		/// as previously poisoned.
		/// </summary>
		static bool isSelector (IBattleModel battleModel) {
			var turnOrder = battleModel.battleGenerator.getTurnOrder ();
			var firstTurn = turnOrder [0];

			var firstHero = battleModel.getHero (firstTurn.heroId);
			var enemies = getEnemies (battleModel);

			return firstHero.Side == HeroSide.Player &&
			       firstTurn.abilityType == AbilityType.Attack &&
			       enemies.Count > 1 &&
			       firstHero.HeroBuffs.Provoker == null &&
			       !firstHero.HeroBuffs.Stun &&
			       (!firstHero.HeroBuffs.Poisoned || (firstHero.HeroBuffs.Poisoned && firstTurn.heroId == battleModel.prevPoisonedHeroId));
		}

		/// <summary>
		/// Collects turn entries rather than distinct heroes, keeping those where a live enemy hero
		/// attacks.
		/// </summary>
		static List<HeroTurnMeta> getEnemies (IBattleModel battleModel) {
			var turnOrder = battleModel.battleGenerator.getTurnOrder ();
			List<HeroTurnMeta> enemies = new List<HeroTurnMeta> ();
			for (int i = 0; i < turnOrder.Length; i++) {
				var turn = turnOrder [i];
				var hero = battleModel.getHero (turn.heroId);
				if (hero.IsLive && hero.Side == HeroSide.Enemy && turnOrder [i].abilityType == AbilityType.Attack) {
					enemies.Add (turnOrder [i]);
				}
			}
			return enemies;
		}
	}
}
