/*
 * Quest trigger that ends when the battle reports that the tactics were shown. It attaches
 * actionEnd to BattleController's onTacticsShowed after battleReady and detaches it on shutdown.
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
    [ActionData("tactics_showed", "Battle/Tactics Showed")]
    public class TacticsShowedTriggerData : BaseActionData
    {
        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("tactics_showed")]
    public class TacticsShowedTrigger : BattleAction
    {
        public TacticsShowedTrigger(ILog log) : base(log)
        {

        }

        protected override void battleReady()
        {
            base.battleReady();

            BattleController.instance.onTacticsShowed += actionEnd;
        }

        protected override void shutdownActions(bool isHardShutdown = false)
        {
            base.shutdownActions(isHardShutdown);

            // Guarded because the controller singleton may no longer exist when the action shuts
            // down.
            if (BattleController.instance != null)
            {
                BattleController.instance.onTacticsShowed -= actionEnd;
            }
        }
    }
}
