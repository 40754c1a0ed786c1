/*
 * Instantiates UI prefabs from resource folders chosen by UI kind. The generic loaders name the
 * prefab after the requested type T and parent it to the global canvas unless told otherwise. They
 * return the T component of the instance, with panels and dialogs inactive and widgets left
 * active.
 */
using Common;
using Platform;
using Platform.Storage;
using System;
using UnityEngine;

namespace GameGUI
{
public class GUILoader : IGUILoader
{
    private const string LogTag = "GUILoader";
    private readonly ILog _log;
    private readonly IResourceManager _resourceManager;

    public GUILoader(ILog log, IPlatformStuff platform, IResourceManager resourceManager)
    {
        _log = log;
        _resourceManager = resourceManager;
    }

    public T loadPanel<T>(Transform parent = null) where T : class
    {
        return loadUI<T>(parent, UIType.Panel);
    }

    public T loadDialog<T>(Transform parent = null) where T : class
    {
        return loadUI<T>(parent, UIType.Dialog);
    }

    public T loadWidget<T>(Transform parent = null, bool ignoreParent = false) where T : class
    {
        return loadUI<T>(parent, UIType.Widget, ignoreParent);
    }

    private T loadUI<T>(Transform parent, UIType type, bool ignoreParent = false) where T : class
    {
        // A null parent falls back to the global canvas when one exists; ignoreParent, which only
        // loadWidget passes, keeps the parent null.
        if (parent == null && GUICanvasGlobalContainer.globalCanvas != null && !ignoreParent)
            parent = GUICanvasGlobalContainer.globalCanvas.transform;

        string uiName = typeof(T).Name;

        GameObject instance = load(uiName, type, parent);

        if (instance == null)
            return null;

        // The prefab root must carry a T component; otherwise GetComponent gives null even though
        // the instance has already been created in the scene.
        return instance.GetComponent<T>();
    }

    public const string guiPanelsPath = "GUI/Panels";
    public const string guiDialogsPath = "GUI/Dialogs";
    public const string guiWidgetsPath = "GUI/Widgets";

    public GameObject load(string uiName, UIType type, Transform parent)
    {
        GameObject result = load(uiName, pathForType(type), parent);

        // make it invisible by default if not a widget
        if (result != null && type != UIType.Widget)
            result.SetActive(false);

        return result;
    }

    /// <summary>
    /// Joins folder and name with FileUtility.appendToPath and logs and returns null when the
    /// resource manager has no such prefab. Otherwise it parents the copy with worldPositionStays
    /// false so it keeps its local layout, and renames it to uiName without Unity's "(Clone)"
    /// suffix.
    /// </summary>
    public GameObject load(string uiName, string path, Transform parent)
    {
        string resPath = FileUtility.appendToPath(path, uiName);
        GameObject prefab = _resourceManager.getResource<GameObject>(resPath);

        if (prefab == null)
        {
            _log.LogErrorFormat(LogTag, "resource at path '{0}' is missing!", resPath);
            return null;
        }

        var instance = UnityEngine.Object.Instantiate(prefab);
        instance.transform.SetParent(parent, false);
        instance.name = uiName;
        return instance;
    }

    private string pathForType(UIType type)
    {
        string path = null;
        switch (type)
        {
            case UIType.Dialog:
                path = guiDialogsPath;
                break;

            case UIType.Panel:
                path = guiPanelsPath;
                break;

            case UIType.Widget:
                path = guiWidgetsPath;
                break;

            // Any other UIType leaves the path null.
            default:
                break;
        }
        return path;
    }
    }
}
