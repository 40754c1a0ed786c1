/*
 * Describes, as an editor-created asset, how each tech tree ship scene is populated. Scenes are
 * looked up by name, and each holds rooms whose animations set a hero's spawn pose, weapons and
 * follow-up animations. Each scene also holds buff entries that give cabin panels their outline
 * and deck names.
 */
#region Using Directives

using System;

using UnityEngine;

#endregion

namespace Game.ShipsBattle {
    [CreateAssetMenu(menuName = "Settings/TechTreeSettings")]
    public class TechTreeSettings : ScriptableObject {
        #region Constants and Variables
        public SceneInfo[] scenes;
        #endregion
    }

    [Serializable]
    public class SceneInfo {
        #region Constants and Variables
        /// <summary>
        /// Matched against the tech tree ident.
        /// </summary>
        public string name;
        public RoomAnimParameters[] roomParameters;
        public BuffsParameters[] buffsParameters;
        #endregion
    }

    [Serializable]
    public class RoomAnimParameters {
        #region Constants and Variables
        /// <summary>
        /// Room key: at most one hero is placed per room.
        /// </summary>
        public string name;
        public AnimationParameters[] animations; //анимации персонажа для каждой комнаты.
        #endregion
    }

    [Serializable]
    public class AnimationParameters {
        #region Constants and Variables

        public string name;
        public Vector3 heroSpawn; //точка появления командира.
        public Vector3 heroSpawnRotation; //ротация командира.
        public string weaponRight; //оружие правой руки персонажа.
        public string weaponLeft; //оружие левой руки персонажа. Если пусто - нечего не спавнится.
        public string[] postAnimations; //доп. анимации, если есть.

        #endregion
    }

    [Serializable]
    public class BuffsParameters {
        #region Constants and Variables
        /// <summary>
        /// Matched against the cabin object's name.
        /// </summary>
        public string name;
        public string outlineName;
        public string deckName;
        #endregion
    }

}
