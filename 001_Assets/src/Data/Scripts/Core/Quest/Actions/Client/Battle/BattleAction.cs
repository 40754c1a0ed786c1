/*
 * Base for quest actions that need a ready battle. Execute calls battleReady at once if the battle
 * controller reports ready; otherwise it subscribes to onBattleReady, whose handler unsubscribes
 * and then calls battleReady. Shutdown also unsubscribes, so a stopped action is not called later.
 */
using Game.Battle;

namespace Game.Quest
{
	/// <summary>
	/// Действие квеста внутри боя: battleReady вызывается, когда бой готов (сразу или по BattleController.onBattleReady)
	/// </summary>
	public abstract class BattleAction : BaseAction
	{
		protected BattleAction(ILog log) : base(log)
		{
		}

		public override void Execute(object actionData)
		{
			base.Execute(actionData);

			if (BattleController.instance != null && BattleController.instance.isBattleReady)
			{
				battleReady();
			}
			else
			{
				BattleController.onBattleReady += onBattleReady;
			}
		}

		protected virtual void battleReady()
		{
		}

		private void onBattleReady()
		{
			BattleController.onBattleReady -= onBattleReady;
			battleReady();
		}

		protected override void shutdownActions(bool isHardShutdown = false)
		{
			BattleController.onBattleReady -= onBattleReady;
			base.shutdownActions(isHardShutdown);
		}
	}
}
