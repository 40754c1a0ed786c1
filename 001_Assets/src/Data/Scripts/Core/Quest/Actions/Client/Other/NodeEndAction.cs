/*
 * Marks a named quest phase complete by passing nodeName to nodeComplete, then ends the action in
 * the same call.
 */
using Core;
using System;
using UnityEngine;
using Data;
using Data.GameObjects;
using Game;

namespace Game.Quest
{
    [ActionData("node_end", "Other/Phase End")]
    public class NodeEndActionData : BaseActionData
    {
        [ActionField("Phase Name:")]
        public string nodeName;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("node_end")]
    public class NodeEndAction : BaseAction<NodeEndActionData>
    {
        public NodeEndAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            // Phase completion is reported before actionEnd.
            nodeComplete(data.nodeName);

            actionEnd();
        }
    }
}
