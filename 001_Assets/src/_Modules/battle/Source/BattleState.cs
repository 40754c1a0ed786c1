/*
 * Base class for battle states that work on a battle model and controller. Its virtual methods
 * default to doing nothing, returning null or returning the Neutral state, so subclasses override
 * only what they need. Its helpers build sequence queries from a step's heroes and collect step
 * heroes by side, liveness and index.
 */
using Data.Battle;
using Data.GameObjects;
using Game.Battle;
using Game.Sequences;
using System.Collections.Generic;

namespace Game.Battle
{
    public class BattleState : IBattleState
    {
        protected const string LogTag = "BattleState";
        
        protected ILog _log;
        protected IBattleModel _battleModel;
        protected IBattleController _battleController;

        public BattleState (ILog log, IBattleModel battleModel, IBattleController battleController)
        {
            _battleModel = battleModel;
            _battleController = battleController;
            _log = log;
        }

        public virtual BattleStep getNextStep ()
        {
            return null;
        }

        public virtual SequenceQuery getSequenceQuery (BattleStep step)
        {
            return null;
        }

        /// <summary>
        /// Replaces query.heroes; each step hero id must be valid, since getHero returns null
        /// otherwise and the next lines would then dereference it.
        /// </summary>
        protected virtual void FillQueryWithHeroes(BattleStep step, SequenceQuery query)
        {
            query.heroes = new List<HeroQuery>();
            for (int i=0; i<step.Heroes.Length; i++)
            {
              GOHero hero = _battleModel.getHero (step.Heroes[i].Id);
              HeroQuery heroQuery = new HeroQuery();
              heroQuery.heroRole = step.Heroes[i].Role;
              heroQuery.heroType = hero.heroType;
              heroQuery.heroName = hero.HeroName;
              query.heroes.Add(heroQuery);
            }
        }

        public virtual void setupGesture (ISpecialGesture gesture, object additionalData = null)
        {
            
        }

        public virtual BattleStateType getNextState ()
        {
            return BattleStateType.Neutral;
        }

        /// <summary>
        /// Array indices match the hero ids used by getHero, so i is used as the step hero's id.
        /// </summary>
        protected List<BattleStepHero> getStepHeroes(HeroSide side, HeroRole role, bool isLive, List<int> stepHeroes = null)
        {
            List<BattleStepHero> buffer = new List<BattleStepHero>();
            GOHero[] _heroes = _battleModel.getHeroes();
            for (int i=0; i<_heroes.Length; i++)
            {
                if (_heroes[i].IsLive == isLive && _heroes[i].Side == side)
                {
                    // A null stepHeroes accepts every match; otherwise only listed indices pass,
                    // e.g. list [3, 4] with only 4 alive and live heroes requested gives just hero
                    // 4.
                    if (stepHeroes != null && stepHeroes.Contains(i) || stepHeroes == null)
                        buffer.Add(new BattleStepHero(_log, i, role, _heroes[i].Side));
                }
            }
            return buffer;
        }
    }
}
