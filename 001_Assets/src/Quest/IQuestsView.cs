/*
 * Declares the quests dialog contract. Three events report reset, transport and claim requests
 * outward. Inward, the caller pushes the quest list, per-quest progress as a float, the reset
 * button state and a set-only reset cost.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Quest;
using UnityEngine;

namespace GameGUI.Windows.Quests
{
    public interface IQuestsView : IGUIDialog, IGUIView
    {
        event Action onResetQuests;
        event Action<string> onTransportByQuest;
        /// <summary>
        /// Has the same signature as IAchievementsView.onClaimRewards. The handler receives the
        /// callback to invoke with the resulting RecompenseHelper.
        /// </summary>
        event Action<string, Action<RecompenseHelper>> onClaimRewards;
        bool questsResetButtonVisible { get; set; }
        RecompenseHelper resetQuestsCost { set; }

        void progress(QuestWrapper progressQuest, float progress);

        void replace(List<QuestWrapper> data);
    }
}
