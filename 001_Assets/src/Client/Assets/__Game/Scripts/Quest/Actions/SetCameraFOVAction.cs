/*
 * Sets the field of view of a camera found by GameObject name and ends at once. If no object has
 * that name, nothing changes.
 */
namespace Game.Quest
{
    using Data;
    using Game.Cameras;
    using System;
    using UnityEngine;
    using UnityEngine.AI;

    [ActionData("set_camera_fov", "Other/Set camera FOV")]
    public class SetCameraFOVActionData : BaseActionData
    {
        [ActionField("Camera name:", 0, 75)] public string cameraName;
        [ActionField("FOV value:", 1, 75)] public int fovValue;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("set_camera_fov")]
    public class SetCameraFOVAction : BaseAction<SetCameraFOVActionData>
    {
        public SetCameraFOVAction(ILog log, IGameModel gameModel) : base(log)
        {
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);
            // GameObject.Find matches only active objects, so an inactive camera object is not
            // found.
            var mapCam = GameObject.Find(data.cameraName);
            if (mapCam != null)
            {
                // The integer setting is widened to the float fieldOfView, so only whole-degree
                // values can be configured.
                mapCam.GetComponent<Camera>().fieldOfView = data.fovValue;
            }
            actionEnd();
        }

    }
}
