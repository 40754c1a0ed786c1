/*
 * Declares encounter data read by the caller. It does not extend IServerModel, and missionId is
 * its only settable member. The rewards and getProgress types match IEncounterView.setRewards and
 * setProgress.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Mission;

namespace GameGUI.Windows.Encounter
{
    public interface IEncounterModel
    {
        string missionId { get; set; }
        
        string arena { get; }
        RecompenseHelper rewards { get; }
        IList<GOMissionHero> enemies { get; }
        string vipMultiplierType { get; }
        bool isExtraEncounter { get; }
        bool isHardMode{ get; }
        SideEncounterCooldownInfo cooldownInfo { get; }
        LevelObjectWrapper getNextEncounterEpisode();
        Progress getProgress();
    }
}
