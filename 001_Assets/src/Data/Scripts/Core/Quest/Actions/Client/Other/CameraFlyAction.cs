/*
 * Moves the plane camera to a named scene object as a quest step. CameraFlyAction looks up the
 * object and, if it is found, hands it to a CameraFlyWaiter. The waiter waits for an idle moment
 * from the game mode watcher, animates the camera and then runs its completion callback. That
 * callback ends the action and disposes the waiter. A missing object is logged and ends the action
 * at once.
 */
using System;
using GameGUI.ScreenManagement;
using Common;
using GameGUI.Windows;
using UnityEngine;
using Core;
using Data;
using Platform;
using Game.Battle;
using Game.Cameras;
using static Game.SceneObjects;
using Firebase.Analytics;

namespace Game.Quest
{
    [ActionData("camera_fly", "Camera Fly")]
    public class CameraFlyActionData : BaseActionData
    {
        [ActionField("Object Name:")]
        public string objectName;

        [ActionField("Fly Time:", 1)]
        public float time = 0.5f;

        public override QuestActionType actionType => QuestActionType.client;
    }

#pragma warning disable CSE0001
    [Action("camera_fly")]
    public class CameraFlyAction : BaseAction
    {
        public CameraFlyAction(ILog log) : base(log)
        {

        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            CameraFlyActionData data = actionData as CameraFlyActionData;

            GameObject _target = SceneUtils.objectByNameFromAll(data.objectName);

            if (_target != null)
            {
                // The waiter is created with its dependencies from the IoC container, and ending
                // the action waits for the camera animation to complete.
                IoCUtility
                    .instantiateWithDependencies<CameraFlyWaiter>(TheGame.ioc)
                    .init(() => actionEnd(), _target);
            }
            else
            {
                _log.LogErrorFormat(LogTag, "gameObject '{0}' not found", data.objectName);
                actionEnd();
            }
        }
    }

    #region Helpers

    internal class CameraFlyWaiter : GameModeWatcherInstance
    {
        public override int order { get { return 8; } }

        private readonly ILog _log;

        private Action _onCameraMoveDone;
        private GameObject _target;

        public CameraFlyWaiter(IGameModeWatcher _gameModeWatcher, ILog _log)
            : base(_gameModeWatcher)
        {
            this._log = _log;
        }

        public void init(Action onCameraMoveDone, GameObject target)
        {
            _onCameraMoveDone = onCameraMoveDone;
            _target = target;

            // Dispose is appended after the action callback, so the multicast delegate ends the
            // action first and then releases the waiter, on both the success path and the
            // missing-target path.
            _onCameraMoveDone += Dispose;

            init();
        }

        protected override bool needUpdates()
        {
            return true;
        }

        protected override bool momentCame()
        {
            // The camera move starts only when the game mode watcher reports an idle moment.
            return _gameModeWatcher.idleMoment();
        }

        protected override void onMomentCame()
        {
            // The target may be destroyed while waiting. In that case the callback still runs, so
            // the quest does not stall.
            if (_target == null)
            {
                _log.LogError("CameraFlyController", "_target disappered while I was waiting for my turn ><");
                _onCameraMoveDone();
                return;
            }

            Position4D newPosition = (Position4D)_target.transform.position;
            // The camera animates over a fixed 0.5 seconds to centre the target's position on
            // screen, then invokes the callback.
            SceneObjectInstance<PlaneCameraController>.instance.animateChangePosition(newPosition, 0.5f, _onCameraMoveDone, TargetScreenPosition.Center);
        }
    }
#pragma warning restore
    #endregion
}
