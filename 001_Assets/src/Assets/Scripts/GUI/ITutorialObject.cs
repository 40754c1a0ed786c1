/*
 * Exposes a GameObject and an integer priority for objects the tutorial works with.
 */
using UnityEngine;

namespace GameGUI {
    public interface ITutorialObject {
        GameObject gameObject { get; }
        int objectPriority { get; }
    }
}
