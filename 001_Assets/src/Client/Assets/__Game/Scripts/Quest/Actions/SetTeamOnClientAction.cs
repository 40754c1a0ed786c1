/*
 * Replaces the player's local hero team with the configured list of hero ids and ends at once.
 */
using System.Collections.Generic;

namespace Game.Quest
{
    [ActionData("set_team_on_client", "Other/Set Team On Client")]
    public class SetTeamOnClientActionData : BaseActionData
    {
        [ActionField("Player team:", 0, 75)] public List<string> team = new List<string>();

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("set_team_on_client")]
    public class SetTeamOnClientAction : BaseAction
    {
        IGameModel _gameModel;

        public SetTeamOnClientAction(ILog log, IGameModel gameModel) : base(log)
        {
            _gameModel = gameModel;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            var action = actionData as SetTeamOnClientActionData;
            // The existing list is cleared and refilled in place, keeping the configured order. An
            // empty configured list leaves the team empty, and duplicate ids are copied as they
            // stand.
            _gameModel.player.heroes.team.Clear();

            for (int i = 0; i < action.team.Count; i++ )
            {
                _gameModel.player.heroes.team.Add(action.team[i]);
            }

            actionEnd();
        }
    }
}
