/*
 * Quest action that broadcasts a "shot_played" event with no payload through the event dispatcher
 * and ends in the same call.
 */
using System;
using Core;
using UnityEngine;
using GameGUI.Windows;
using Game.Battle;
using Data;
using GameGUI;
using Game.Mission;
using Facebook.Unity;
using Data.GameObjects;
using Firebase.Analytics;

namespace Game.Quest
{
    [Action("resume_battle")]
    public class ResumeBattleAction : BaseAction
    {
        private IEventDispatcher _eventDispatcher;

        public ResumeBattleAction(ILog log, IEventDispatcher eventDispatcher) : base(log)
        {
            _eventDispatcher = eventDispatcher;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            // The event name matches the key under which ShotPlayedTriggerData is registered.
            _eventDispatcher.executeEvent("shot_played", null);

            actionEnd();
        }
    }
}
