/*
 * Loads GUI prefabs as panels, dialogs or widgets chosen by type parameter. It can also load raw
 * GameObjects by name with either a UIType or an explicit path; the parent defaults to null.
 */
using UnityEngine;

namespace GameGUI {
  public interface IGUILoader {
    T loadPanel<T>(Transform parent = null) where T : class;
    T loadDialog<T>(Transform parent = null) where T : class;
    T loadWidget<T>(Transform parent = null, bool ignoreParent = false)
    where T : class;
    GameObject load(string uiName, UIType type, Transform parent);
    GameObject load(string uiName, string path, Transform parent);
  }
}
