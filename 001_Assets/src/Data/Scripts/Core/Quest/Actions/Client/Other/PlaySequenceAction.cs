/*
 * Plays a single named sequence on the scene's SequencePlayer and ends the action straight away,
 * without waiting for the sequence.
 */
using Core;
using System;
using UnityEngine;
using Data;
using Data.GameObjects;
using Game;
using Game.Sequences;
using Platform;

namespace Game.Quest
{
    [ActionData("play_sequence", "Other/PlaySequence")]
    public class PlaySequenceActionData : BaseActionData
    {
        [ActionField("Sequence Name:")]
        public string sequenceName;

        public override QuestActionType actionType => QuestActionType.client;
    }

    [Action("play_sequence")]
    public class PlaySequenceAction : BaseAction<PlaySequenceActionData>
    {
        public PlaySequenceAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            SequencePlayer player = SceneUtils.objectOfType<SequencePlayer>();
            // sequenceToPlay is replaced by a one-element array, so any sequences set earlier are
            // dropped before playNewSequence runs.
            player.sequenceToPlay = new[] {data.sequenceName};
            player.playNewSequence();

            actionEnd();
        }
    }
}
