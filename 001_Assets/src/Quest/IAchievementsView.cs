/*
 * Declares the achievements view contract. The view raises a claim event that carries a string and
 * a callback taking a RecompenseHelper, and it accepts a whole QuestWrapper list through replace.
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
    public interface IAchievementsView : IGUIView
    {
        event Action<string, Action<RecompenseHelper>> onClaimRewards;

        void replace(List<QuestWrapper> data);
    }
}
