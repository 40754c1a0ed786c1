/*
 * Quest trigger that supplies tactic names to the battle. Once the battle is ready, it answers
 * BattleController's onTacticSet request with the configured list and calls actionEnd whenever it
 * answers. Shutdown removes the handler, guarding against a controller that no longer exists.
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
    [ActionData("tactic_setter", "Battle/Tactic Setter Trigger")]
    public class TacticSetterTriggerData : BaseActionData
    {
        [ActionField("Tactics Name:")]
        public System.Collections.Generic.List<string> tacticsName;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("tactic_setter")]
    public class TacticSetterTrigger : BattleAction
    {
        public TacticSetterTrigger(ILog log)
            : base(log)
        {
        }

        protected override void battleReady()
        {
            base.battleReady();

            BattleController.instance.onTacticSet += getTacticsName;
        }

        /// <summary>
        /// Handler for onTacticSet, which expects a string array back. It copies the configured
        /// names, ends the action, and still returns the copy to the controller, so the answer is
        /// delivered even though the action has finished.
        /// </summary>
        private string[] getTacticsName()
        {
            string[] tacticsNames = (_actionData as TacticSetterTriggerData).tacticsName.ToArray();

            actionEnd();

            return tacticsNames;
        }

        protected override void shutdownActions(bool isHardShutdown = false)
        {
            base.shutdownActions(isHardShutdown);

            if (BattleController.instance != null)
            {
                BattleController.instance.onTacticSet -= getTacticsName;
            }
        }
    }
}
