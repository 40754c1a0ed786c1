/*
 * Starts a battle or an encounter for a mission named in quest data. StartBattleActionData holds
 * the editor settings, and the ActionField numbers give the order of the fields. Execute folds
 * these settings into a BattleFlowParameters object and looks up the mission template. It then
 * hands off to an encounter mediator or a battle mediator, depending on the template type. The
 * action ends in the same call, without waiting for the battle to finish.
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
    [ActionData("start_battle", "Battle/Start Battle")]
    public class StartBattleActionData : BaseActionData
    {
        [ActionField("Mission ID:")]
        public string missionId;

        [ActionField("Battle ID:", 1)]
        public string battleId;

        [ActionField("Battle Arena:", 7)]
        public BattleArena battleArena;

        [ActionField("Show Preview:", 2)]
        public bool showPreview = true;

        [ActionField("Show Player Prepare:", 6)]
        public bool showPlayerPrepare = true;

        [ActionField("Show Present:", 3)]
        public bool showPresentSequence = true;

        [ActionField("Show End:", 4)]
        public bool showEndSequence = true;

        [ActionField("Return On Prev. Screen:", 5)]
        public bool returnOnPrevScreen = true;

        [ActionField("Is Modal Windows:", 8)]
        public bool isModal = true;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("start_battle")]
    public class StartBattleAction : BaseAction
    {
        private readonly IGameModel _gameModel;
        private readonly ISimpleLibrary<Data.GameObjects.GOMissionTemplate> _missionLibrary;

        public StartBattleAction(ILog log, IGameModel gameModel, ISimpleLibrary<Data.GameObjects.GOMissionTemplate> missionLibrary)
            : base(log)
        {
            _gameModel = gameModel;
            _missionLibrary = missionLibrary;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            StartBattleActionData data = actionData as StartBattleActionData;

            // Passive abilities and rage come from global game flags, not from this data. The
            // separate preview window is always off, while showing enemy heroes in the preview
            // follows showPreview. The arena enum is passed by its name.
            BattleFlowParameters flowParameters = new BattleFlowParameters
            {
                isPassiveAbilitiesAvailable = _gameModel.getGlobalFlag(GlobalFlags.passive_abilities),
                isRageEnabled = _gameModel.getGlobalFlag(GlobalFlags.rage),
                isEnemyHeroesInPreviewAvailable = data.showPreview,
                isPreviewWindowAvailable = false,
                isPrepareWindowAvailable = data.showPlayerPrepare,
                isShowStartSequence = data.showPresentSequence,
                isShowEndSequence = data.showEndSequence,
                isReturnOnPreviousScreen = data.returnOnPrevScreen,
                isOpenDialogsModal = data.isModal,
                battleArena = data.battleArena.ToString(),
            };

            GOMissionTemplate property = _missionLibrary.itemById(data.missionId);
            // An unknown mission id launches nothing, but the action still ends below.
            if (property != null)
            {
                // Templates of type "encounter" go to GUIEncounterMediator, created with its
                // dependencies injected. All other templates start through GUIBattleMediator as a
                // Tutorial battle with the given battle id.
                if (property.type == "encounter")
                {
                    IoCUtility.instantiateWithDependencies<GUIEncounterMediator>(TheGame.ioc, data.missionId, flowParameters);
                }
                else
                {
                    GUIBattleMediator guiBattleMediator = IoCHelper.instantiate<GUIBattleMediator>();
                    guiBattleMediator.initBattle(BattleType.Tutorial, data.missionId, data.battleId, flowParameters);
                }
                
            }

            actionEnd();
        }
    }
}
