/*
 * Builds the selector step of a battle and reacts to the player's choice. The first hero in the
 * turn order is the attacker and enemy-side heroes are the defenders. A Selector cutscene is
 * requested for the attacker's hero type in the current arena, and gesture data is passed through
 * unchanged. After the gesture, the chosen enemy is stored as the next target, and the state moves
 * on to Action.
 */
using System.Collections.Generic;
using Data.Battle;
using Data.GameObjects;
using Game.Sequences;

namespace Game.Battle
{
    /// <summary>
    /// Игрок выбирает, кого из врагов атаковать текущим героем.
    /// </summary>
    public class SelectorBattleState : BattleState
    {
        public SelectorBattleState(ILog log, IBattleModel battleModel, IBattleController battleController)
            : base(log, battleModel, battleController)
        {
        }

        public override BattleStep getNextStep()
        {
            // The attacker is the head of the turn order; its side is read from the model's hero
            // record.
            int attackerId = _battleModel.battleGenerator.getTurnOrder()[0].heroId;
            var heroes = new List<BattleStepHero>();
            heroes.Add(new BattleStepHero(_log, attackerId, HeroRole.Attacker, _battleModel.getHero(attackerId).Side));
            // Defenders come after the attacker, so Heroes[0] is the attacker, which
            // getSequenceQuery depends on.
            heroes.AddRange(getStepHeroes(HeroSide.Enemy, HeroRole.Defender, true));
            return new BattleStep { Heroes = heroes.ToArray() };
        }

        public override SequenceQuery getSequenceQuery(BattleStep step)
        {
            // Relies on getNextStep placing the attacker at index 0 of the step's heroes.
            GOHero attacker = _battleModel.getHero(step.Heroes[0].Id);
            return new SequenceQuery
            {
                categories = new List<CutsceneSequenceCategory> { CutsceneSequenceCategory.Selector },
                heroes = new List<HeroQuery>
                {
                    new HeroQuery { heroRole = HeroRole.Attacker, heroType = attacker.heroType }
                },
                arena = _battleController.currentArena
            };
        }

        // параметры жеста выбора: число живых врагов, враги под ненавистью фракции, id врагов, их урон
        public override void setupGesture(ISpecialGesture gesture, object additionalData = null)
        {
            gesture.setParameters(additionalData);
        }

        // выбранный враг (GOHero из автобоя или id героя с портрета) - цель следующей атаки
        public override BattleStateType getNextState()
        {
            // Gesture data is either a GOHero or a boxed int hero id, which is resolved through
            // the model. Any other value leaves the next enemy unchanged, and the state still
            // returns Action.
            object selected = _battleController.getLastGestureData();
            GOHero enemy = selected as GOHero;
            if (enemy == null && selected is int)
                enemy = _battleModel.getHero((int)selected);
            if (enemy != null)
                _battleModel.battleGenerator.setNextEnemy(enemy);

            return BattleStateType.Action;
        }
    }
}
