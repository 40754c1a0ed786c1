/*
 * Declares only the editor data for the ui_elem_enabled step: one target path, a list of target
 * paths and the enabled state to apply, described as a toggle without animation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Quest
{
    [ActionData("ui_elem_enabled", "Other/Toggle GameObject Enable", "turnOn/turnOff element without animation")]
    public class ToggleElementEnabledActionData : BaseActionData
    {
        [ActionField("Target element path:", 0, 75)] public string target;
        [ActionField("To enabled:", 1, 75)] public bool toEnabled;
        [ActionField("Target elements path:", 2, 75)] public List<string> targets = new List<string>();

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }
}
