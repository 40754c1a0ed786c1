/*
 * Looks up mission wrappers by id, by a string predicate or by episode name, and lists all child
 * missions of a parent or only the active ones.
 */
namespace Game.Mission {
    using System;
    using System.Collections.Generic;


    using Data.GameObjects;



    public interface IMissionHelper {
        MissionWrapper getActiveMission(string missionId);
        List<MissionWrapper> getAllChildMissions(string parentMissionId);
        List<MissionWrapper> getActiveChildMissions(string parentMissionId);
        MissionWrapper getMission(string missionId);
        MissionWrapper getMission(Predicate<string> predicate);
        MissionWrapper getActiveMissionWithEpisode(string episodeName);
    }
}
