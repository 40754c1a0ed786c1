/*
 * Quest trigger that finishes when the battle reports a tactic selection. Once the battle is
 * ready, it subscribes actionEnd to BattleController's onTacticSelected, and shutdown removes that
 * subscription again.
 */
using GameGUI.ScreenManagement;
using Common;
using GameGUI.Windows;
using UnityEngine;
using Core;
using Data;
using GameGUI;
using Facebook.Unity;
using Data.GameObjects;
using Game;
using Game.Battle;
using Firebase.Analytics;

namespace Game.Quest
{
    [ActionData("tactic_selected", "Battle/Tactic Selected")]
    public class TacticSelectedTriggerData : BaseActionData
    {
        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("tactic_selected")]
    public class TacticSelectedTrigger : BattleAction
    {
        public TacticSelectedTrigger(ILog log)
            : base(log)
        {
        }

        protected override void battleReady()
        {
            base.battleReady();

            BattleController.instance.onTacticSelected += actionEnd;
        }

        protected override void shutdownActions(bool isHardShutdown = false)
        {
            base.shutdownActions(isHardShutdown);

            // The controller singleton may already be gone at shutdown, so the unsubscribe is
            // skipped when it is null.
            if (BattleController.instance != null)
            {
                BattleController.instance.onTacticSelected -= actionEnd;
            }
        }
    }
}
