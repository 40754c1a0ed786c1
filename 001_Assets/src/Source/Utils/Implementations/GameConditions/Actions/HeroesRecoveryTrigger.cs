/*
 * Trigger that counts the player's heroes in GOHeroStatus.recovery and passes on a
 * "heroes_recovery_changed" event only when that count meets heroesCount; Execute checks once up
 * front and calls base.Execute only if that check fails.
 */
using GameGUI;
using Data.GameObjects;
using System.Linq;

namespace Game.Quest
{
	[ActionAttribute("heroes_recovery_trigger")]
	public class HeroesRecoveryTrigger : BaseTrigger
	{
		private IGameModel _gameModel;

		public HeroesRecoveryTrigger(ILog log, 
		                            Core.IEventDispatcher eventDispatcher,
		                            IGameModel gameModel) : base(log, eventDispatcher)
		{
			_gameModel = gameModel;
		}

		protected override string triggerName {
			get { return "heroes_recovery_changed"; }
		}

		public override void Execute (object actionData)
		{
			_actionData = actionData;
			var data = (_actionData as HeroesRecoveryTriggerData);
			if (checkRecoveriedHeroes(getRecoveriedHeroesCount(), data.heroesCount))
				eventExecuted(getRecoveriedHeroesCount());
			else
				base.Execute (actionData);
		}

		protected override void eventExecuted(object obj)
		{
			var data = (_actionData as HeroesRecoveryTriggerData);
			// The payload must be the recovery count as a boxed int; any other type fails the
			// unboxing cast.
			if (checkRecoveriedHeroes((int)obj, data.heroesCount))
				base.eventExecuted(obj);
		}

		private bool checkRecoveriedHeroes(int currentRecoveriedHeroes, int needHeroesCount)
		{
			// A target of 0 means exactly zero heroes recovering; any other target means at least
			// that many, so target 2 passes with 3 but not with 1.
			if (needHeroesCount == 0)
			{
				if (currentRecoveriedHeroes == 0)
					return true;
			}
			else
			{
				if (currentRecoveriedHeroes >= needHeroesCount)
					return true;
			}
			return false;
		}

		private int getRecoveriedHeroesCount()
		{
			return _gameModel.player.heroes.by_id.Values.ToList().FindAll(hero => hero.status == GOHeroStatus.recovery).Count;
		}
	}
}
