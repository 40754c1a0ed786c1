/*
 * Declares the editor data for the client-side "shot_played" quest entry: a single shot name, set
 * through the field labelled "Shot Name:".
 */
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
    [ActionData("shot_played", "Battle/Shot Played")]
    public class ShotPlayedTriggerData : BaseActionData
    {
        [ActionField("Shot Name:")]
        public string shotName;

        public override QuestActionType actionType => QuestActionType.client;
    }
}
