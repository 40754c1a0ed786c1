/*
 * Cancels matching missions once some active encounter mission has a positive l value for the
 * configured battle entry. Execute checks this condition and ends at once if it already holds.
 * Otherwise it waits for "encounter_changed" events whose mission name contains the encounter
 * template. The overridden actionEnd re-checks the condition and only then cancels missions,
 * removes the listener and finishes. A call made while no mission matches therefore has no effect.
 */
using Core;
using System;
using UnityEngine;
using Game.Mission;
using System.Linq;
using Firebase.Analytics;
using Data;
using Data.GameObjects;

namespace Game.Quest
{
    [ActionData("cancel_encounters", "Missions/Cancel Encounters")]
    public class CancelEncountersActionData : BaseActionData
    {
        [ActionField("Mission name template:")]
        public string missionNameTemplate;

        [ActionField("Encounter name template:", 1)]
        public string encounterNameTemplate;

        [ActionField("Battle name template:", 2)]
        public string battleNameTemplate;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("cancel_encounters")]
    public class CancelEncountersAction : BaseAction
    {
        private IGameModel _gameModel;
        private IEventDispatcher _eventDispatcher;

        public CancelEncountersAction(ILog log, IGameModel gameModel, IEventDispatcher eventDispatcher)
        : base(log)
        {
            _gameModel = gameModel;
            _eventDispatcher = eventDispatcher;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            CancelEncountersActionData data = _actionData as CancelEncountersActionData;

            string completeMissionWithBattleName = getMissionWithCompleteBattle(data);

            if (string.IsNullOrEmpty(completeMissionWithBattleName))
            {
                _eventDispatcher.addEventListener("encounter_changed", episodesChanged);
            }
            else
            {
                actionEnd();
            }
        }

        private void episodesChanged(object mission)
        {
            CancelEncountersActionData data = _actionData as CancelEncountersActionData;

            string missionName = mission as string;

            // Only the name is checked here; actionEnd re-checks the mission state before
            // finishing.
            if (missionName.Contains(data.encounterNameTemplate))
            {
                actionEnd();
            }
        }

        protected override void actionEnd()
        {
            CancelEncountersActionData actionData = _actionData as CancelEncountersActionData;

            string completeMissionWithBattleName = getMissionWithCompleteBattle(actionData);

            if (!String.IsNullOrEmpty(completeMissionWithBattleName))
            {
                // Every active mission whose key contains missionNameTemplate is cancelled unless
                // its episodes contain the found mission's name. Example: found name "enc_1",
                // template "m_", active missions "m_a" with episode "enc_1" and "m_b" without it:
                // only "m_b" is cancelled.
                foreach (var mission in _gameModel.player.missions.active)
                {
                    if (mission.Key.Contains(actionData.missionNameTemplate)
                        && !mission.Value.episodes.ContainsKey(completeMissionWithBattleName))
                    {
                        IMissionModel model = _gameModel.getMissionModel(mission.Key);
                        model.missionCancel();
                    }
                }

                // The listener is removed only on this path, the one that actually ends the
                // action.
                _eventDispatcher.removeEventListener("encounter_changed", episodesChanged);

                base.actionEnd();
            }
        }

#region Private methods

        /// <summary>
        /// Returns the key of the first active mission, in enumeration order, whose key contains
        /// encounterNameTemplate and whose encounter entry under battleNameTemplate has l greater
        /// than zero. Returns an empty string when no mission qualifies.
        /// </summary>
        private string getMissionWithCompleteBattle(CancelEncountersActionData data)
        {
            string missionName = String.Empty;

            foreach (var mission in _gameModel.player.missions.active)
            {
                if (mission.Key.Contains(data.encounterNameTemplate)
                    && mission.Value.encounter[data.battleNameTemplate].l > 0)
                {
                    missionName = mission.Key;
                    break;
                }
            }

            return missionName;
        }

#endregion Private methods
    }
}
