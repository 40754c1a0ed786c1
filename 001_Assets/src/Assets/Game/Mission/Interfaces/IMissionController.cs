/*
 * Exposes the running mission's id, its cancel and finish, and a lookup of the closest scene
 * object name.
 */
namespace Game.Mission {
    using System.Collections.Generic;



    public interface IMissionController {
        string missionId { get; }
        void missionCancel();
        void missionFinish();
        string findClosestObjectName(List<string> sceneObjectsNames = null);
    }
}
