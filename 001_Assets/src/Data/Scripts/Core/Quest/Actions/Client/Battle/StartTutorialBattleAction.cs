/*
 * Starts a scripted tutorial battle whose hero lists come straight from quest data rather than
 * from a mission. Unlike start_battle, this action takes the passive-ability and rage switches
 * from its own data. Execute builds the flow parameters, then creates and initialises a
 * GUITutorialBattleMediator. The action ends immediately afterwards.
 */
using UnityEngine;
using Core;
using Data;
using GameGUI.Windows;
using Facebook.Unity;
using Game;
using Data.GameObjects;
using Game.Battle;
using System;
using Game.Mission;
using Firebase.Analytics;

namespace Game.Quest
{
    [ActionData("start_tutorial_battle", "Battle/Start Tutorial Battle")]
    public class StartTutorialBattleActionData : BaseActionData
    {
        /// <summary>
        /// Entries for the player's side, handed to the mediator as a string array.
        /// </summary>
        [ActionField("Player Heroes:")]
        public System.Collections.Generic.List<string> playerHeroes;

        [ActionField("Enemy Heroes:", 1)]
        public System.Collections.Generic.List<string> enemyHeroes;

        [ActionField("Battle Arena:", 2)]
        public BattleArena battleArena;

        [ActionField("Show Preview:", 3)]
        public bool showPreview = true;

        [ActionField("Show Present:", 4)]
        public bool showPresentSequence = true;

        [ActionField("Show End:", 5)]
        public bool showEndSequence = true;

        [ActionField("Return On Prev. Screen:", 6)]
        public bool returnOnPrevScreen = true;

        [ActionField("Show Player Prepare:", 7)]
        public bool showPlayerPrepare = true;

        [ActionField("Is Modal Windows:", 8)]
        public bool isModal = true;

        /// <summary>
        /// Copied into isPassiveAbilitiesAvailable; start_battle takes the same setting from a
        /// global flag instead.
        /// </summary>
        [ActionField("Is Passive Abilities Available:", 9)]
        public bool isPassiveAbilAvailable = true;

        [ActionField("Is Rage Available:", 10)]
        public bool isRage = true;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("start_tutorial_battle")]
    public class StartTutorialBattleAction : BaseAction
    {
        public StartTutorialBattleAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            StartTutorialBattleActionData data = actionData as StartTutorialBattleActionData;

            // The preview window is always disabled, while showing enemy heroes in the preview
            // follows showPreview.
            BattleFlowParameters flowParameters = new BattleFlowParameters
            {
                isPassiveAbilitiesAvailable = data.isPassiveAbilAvailable,
                isRageEnabled = data.isRage,
                isEnemyHeroesInPreviewAvailable = data.showPreview,
                isPreviewWindowAvailable = false,
                isPrepareWindowAvailable = data.showPlayerPrepare,
                isShowStartSequence = data.showPresentSequence,
                isShowEndSequence = data.showEndSequence,
                isReturnOnPreviousScreen = data.returnOnPrevScreen,
                isOpenDialogsModal = data.isModal,
                battleArena = data.battleArena.ToString(),
            };

            GUITutorialBattleMediator guiBattle = IoCHelper.instantiate<GUITutorialBattleMediator>();
            // The arena name goes both into flowParameters and in as a separate argument. The
            // lists are copied to new arrays, so later edits to the data do not reach the
            // mediator.
            guiBattle.init(flowParameters, data.battleArena.ToString(), data.playerHeroes.ToArray(), data.enemyHeroes.ToArray());

            actionEnd();
        }
    }
}
