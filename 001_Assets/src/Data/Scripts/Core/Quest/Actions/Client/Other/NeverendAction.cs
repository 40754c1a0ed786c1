/*
 * Quest action that never finishes: Execute does nothing, not even calling the base Execute, and
 * nothing here calls actionEnd.
 */
using UnityEngine;
using Core;
using Data;
using GameGUI.Windows;
using Facebook.Unity;
using Game;
using Data.GameObjects;
using Firebase.Analytics;

namespace Game.Quest
{
    [ActionData("neverend", "Never End!")]
    public class NeverendActionData : BaseActionData
    {
        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("neverend")]
    public class NeverendAction : BaseAction
    {
        public NeverendAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            
        }
    }
}
