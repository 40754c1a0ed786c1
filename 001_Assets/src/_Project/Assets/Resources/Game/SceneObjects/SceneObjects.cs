/*
 * Gives static, lazily cached access to single objects in the scene. SceneObjectInstance<T> finds
 * the first component of type T through SceneUtils on first read and keeps it in a static field.
 * The named nested classes derive from it, so callers can write forms such as TransPanel.instance.
 * Other holders look their object up by name, or read it from the global canvas container. Every
 * cache checks for null on each read, so a destroyed object is looked up again.
 */
using Game.Cameras;
using GameGUI;
using GameGUI.Animations;
using Platform;
using UnityEngine;

namespace Game
{
    public class SceneObjects : ISceneObjects
    {
        #region SceneObjectInstances
        /// <summary>
        /// Each closed type T has its own static cache, and subclasses with the same T share it.
        /// For example, GlobalCanvas.instance and the container that StatsPanel reads from are one
        /// cached object.
        /// </summary>
        public class SceneObjectInstance<T> where T : Component
        {
            private static T _instance;

            public static T instance
            {
                get
                {
                    // Unity's overloaded == reports destroyed objects as null, so after a scene
                    // change the lookup runs again instead of returning a dead reference.
                    if (_instance == null)
                    {
                        _instance = SceneUtils.objectOfType<T>();
                    }
                    return _instance;
                }
            }
        }

        public class TransPanel : SceneObjectInstance<GameGUI.Panels.Transition.TransitionPanel> {}
        public class ShipBattlePanel : SceneObjectInstance<GameGUI.ShipBattlePanel> {}

        public static class ShipBattleState
        {
            private const string _objectName = "CurrentState";
            private static RectTransform _instance;

            public static RectTransform instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = SceneUtils.objectByName<RectTransform>(_objectName);
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// A plain static flag that sits beside the lookup. Nothing here sets it, and clearing
            /// the cached transform does not reset it.
            /// </summary>
            public static bool isActive = false;
        }

        public static class SideButtonsGroup
        {
            const string _objectName = "SideButtonsGroup";
            private static RectTransform _instance;

            public static RectTransform instance
            {
                get
                {
                    if (_instance == null)
                    {
                        GameObject obj = SceneUtils.objectByNameFromAll(_objectName);

                        // When nothing with that name is found, the cache stays null, so the next
                        // read searches again.
                        if (obj != null)
                        {
                            _instance = obj.RectTransform();
                        }
                    }
                    return _instance;
                }
            }
        }

        public class MapInput : SceneObjectInstance<GlobalMapInputHandler> {}
        public class ImageEffects : SceneObjectInstance<global::ImageEffects> {}
        public class PlayerCamera : SceneObjectInstance<PlaneCameraController> { }
        public class ShipCamera : SceneObjectInstance<ShipCameraController> { }

        public class StatsPanel
        {
            private static global::GameGUI.StatsPanel _instance;

            public static global::GameGUI.StatsPanel instance
            {
                get
                {
                    if (_instance == null)
                    {
                        // Reads the panel from the cached GUICanvasGlobalContainer instead of
                        // searching for the panel type itself.
                        _instance = SceneObjectInstance<GUICanvasGlobalContainer>.instance.statsPanel;
                    }
                    return _instance;
                }
            }
        }

        public class GlobalCanvas: SceneObjectInstance<GUICanvasGlobalContainer>{}
        public class Animators: SceneObjectInstance<GameGUI.Animations.AnimatorController>{}
        public class RegionPresenter : SceneObjectInstance<Mission.RegionPresenter> { }
        #endregion

        #region LabelsContainer
        public static class LabelsContainer
        {
            private const string _objectName = "SceneObjectLabels";
            private static RectTransform _instance;

            public static RectTransform instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = SceneUtils.objectByName<RectTransform>(_objectName);
                    }
                    return _instance;
                }
            }
        }
        #endregion

        #region interface
        /// <summary>
        /// Returns the same cached object as PlayerCamera.instance, exposed as IPlayerCamera.
        /// </summary>
        public IPlayerCamera playerCamera { get { return SceneObjectInstance<PlaneCameraController>.instance; } }
        #endregion
    }
}
