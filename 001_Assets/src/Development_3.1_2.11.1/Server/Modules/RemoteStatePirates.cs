/*
 * Handlers for commands that arrive by message name, each tagged with ServerMessageHandler. The
 * storage and object commands read a request dictionary and answer with makeReply or
 * makeErrorReply, sent through put from RemoteState. The commands report and clear on-disk
 * storage, return game and resource objects, list every transform as a parent-linked tree, list
 * object names of a given type, and trigger scene loading, asset unloading, garbage collection or
 * a connection resume. The scene, unload, GC and resume commands send no reply. getObjectsOfType
 * keeps its previous name list in _lastObjectNames, so each answer after the first also carries a
 * diff.
 */
using System.Collections.Generic;
using System.Reflection;
using Core;
using Platform;
using Game;
using Server;
using Common;
using System;
using Data;
using Data.Server;
using Platform.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;

using Object = UnityEngine.Object;

namespace Server
{
public class RemoteStatePirates : RemoteState
{
    const string LogTag = "RemoteState";

    #region Members
    IResourceManager _resourceManager;
    IGameModel _gameModel;
    IAssetsCatalogue _assetsCatalogue;
    IWritableStorage _storage;
    IServer _server;
    IJsonToDictionary _jsonParser;

    /// <summary>
    /// Для инкрементального обновления списка.
    /// </summary>
    List<string> _lastObjectNames;
    #endregion

    public RemoteStatePirates(
        ITimer timer
        ,IScheduler scheduler
        ,IHomeThreadHelper homeThread
        ,IPlatformStuff platformStuff
        ,ILog log
        ,IJsonToDictionary jsonParser
        ,IResourceManager resourceManager
        ,IGameModel gameModel
        ,IAssetsCatalogue assetsCatalogue
        ,IWritableStorage storage
        ,IServer server
    )
    :base(timer, scheduler, homeThread, platformStuff, log, jsonParser)
    {
        _resourceManager = resourceManager;
        _gameModel = gameModel;
        _assetsCatalogue = assetsCatalogue;
        _storage = storage;
        _server = server;
        _jsonParser = jsonParser;
    }

    /// <summary>
    /// Used for display estimated size of storage.
    /// </summary>
    [ServerMessageHandler("updateStorage")]
    public void onUpdateStorage(Dictionary<string,object> data)
    {
        Dictionary<string,object> reply;
        // data is the size of the data folder under persistentDataPath, as reported by the storage
        // service; cache is Unity's Caching.spaceOccupied.
        string path = FileUtility.appendToPath(Application.persistentDataPath,"data");
        var data_occupied = _storage.directorySize(path);
        Dictionary<string,object> diskSpaceInfo = new Dictionary<string,object>()
        {
            {"data", data_occupied},
            {"cache", Caching.spaceOccupied}
        };

        reply = makeReply(data, new Dictionary<string,object>()
        {
            {"state", diskSpaceInfo}
        });

        put(reply);
    }

    /// <summary>
    /// Used for cleaning storage.
    /// </summary>
    [ServerMessageHandler("cleanStorage")]
    public void onCleanStorage(Dictionary<string,object> data)
    {
        // Without a storage key, an error reply is sent and nothing is deleted.
        if (!data.ContainsKey("storage"))
        {
            var reply = makeErrorReply(data, "cleanStorage: missing 'storage' parameter!");
            put(reply);
            return;
        }

        string storageName = (string)data["storage"];
        // data removes and recreates the folder, so it exists empty afterwards; cache clears
        // Unity's cache. Any other name changes nothing, but the request still gets the size reply
        // from onUpdateStorage.
        switch(storageName){
            case "data":
                string dataPath = FileUtility.appendToPath(Application.persistentDataPath,"data");
                _storage.removeDirectory(dataPath);
                _storage.createDirectory(dataPath);
            break;
            case "cache":
                // NOTE: Чистим кэш нормальным образом. Из-за этого цифра размера кэша сама уменьшится до нуля.
                Caching.ClearCache();
            break;
        }

        // останемся на странице
        onUpdateStorage(data);
    }

    /// <summary>
    /// Used for showing resources, etc.
    /// </summary>
    [ServerMessageHandler("getRemoteObject")]
    public void onGetRemoteObject(Dictionary<string,object> data)
    {
        // Without an objectName key, an error reply is sent.
        if(!data.ContainsKey("objectName")){
            var reply = makeErrorReply(data, "getRemoteObject: missing 'objectName' parameter!");
            put(reply);
            return;
        }

        string objectName = (string)data["objectName"];
        // The chosen value is placed in the reply as-is; turning it into a message is left to put.
        switch(objectName){
            case "bundles":
            {
                var reply = makeReply(data,new Dictionary<string, object>(){
                    {"name",objectName},
                    {"value",_resourceManager.getBundleNames()}
                });
                put(reply);
                break;
            }
            case "user":
            {
                var reply = makeReply(data,new Dictionary<string, object>(){
                    {"name",objectName},
                    {"value",_gameModel.player}
                });
                put(reply);
                break;
            }
            case "assets_catalogue":
            {
                var reply = makeReply(data,new Dictionary<string, object>(){
                    {"name",objectName},
                    {"value",_assetsCatalogue.catalogue}
                });
                put(reply);
                break;
            }
            case "indexed_assets":
            {
                var reply = makeReply(data, new Dictionary<string, object>()
                {
                    { "name", objectName },
                    { "value", _resourceManager.getAllAssetNames() }
                });

                put(reply);
                break;
            }
            default:
            {
                var reply = makeErrorReply(data, "getRemoteObject: object not found!");
                put(reply);
                break;
            }
        }
    }

    [ServerMessageHandler("emulateResume")]
    public void onEmulateResume(Dictionary<string, object> data)
    {
        IGameController gameController = TheGame.ioc.getClass<IGameController>(false);
        gameController.restoreConnectionAfterResume();
    }

    [ServerMessageHandler("loadScene")]
    public void onLoadScene(Dictionary<string, object> data)
    {
        // The scene key is required, and indexing throws KeyNotFoundException without it.
        // LoadScene with only a name uses single mode, which replaces the loaded scenes.
        string sceneName = data["scene"].ToString();
        SceneManager.LoadScene(sceneName);
    }

    [ServerMessageHandler("unloadScene")]
    public void onUnloadScene(Dictionary<string, object> data)
    {
        string sceneName = data["scene"].ToString();
        SceneManager.UnloadScene(sceneName);
    }

    [ServerMessageHandler("unloadUnusedAssets")]
    public void onUnloadUnusedAssets(Dictionary<string, object> data)
    {
        // UnloadUnusedAssets runs asynchronously; the handler returns without waiting for it.
        Resources.UnloadUnusedAssets();
    }

    [ServerMessageHandler("gcCollect")]
    public void onGcCollect(Dictionary<string, object> data)
    {
        System.GC.Collect();
    }

    [ServerMessageHandler("getGameObjects")]
    public void onGetGameObjects(Dictionary<string, object> data)
    {
        // FindObjectsOfTypeAll also returns inactive objects and objects outside any scene, such
        // as prefab assets, so the tree can contain more than the open scenes.
        var transforms = Resources.FindObjectsOfTypeAll<Transform>();
        var treeItems = new List<TransformTreeItem>();
        foreach (var transform in transforms)
        {
            // A root transform gets the marker #, and other parents are referenced by prefixed
            // instance id. For example, a parent with instance id -1234 becomes id-1234, matching
            // the id given to that parent's own item.
            var parentId = transform.parent == null ? "#" : transform.parent.GetInstanceID().ToString();
            var item = new TransformTreeItem
            {
                text = transform.name,
                id = "id" + transform.GetInstanceID(),
                parent = parentId == "#" ? "#" : "id" + parentId
            };
            treeItems.Add(item);
        }
        var reply = makeReply(data, new Dictionary<string, object> {{"items", treeItems}});
        put(reply);
    }

    /// <summary>
    /// Отдает имена объектов по типу.
    /// </summary>
    [ServerMessageHandler("getObjectsOfType")]
    public void onGetObjectsOfType(Dictionary<string, object> data)
    {
        string typeName;
        if (!ObjectUtils.tryGetValue(data, "type", out typeName))
        {
            put(makeErrorReply(data, "Missing parameter: type"));
            return;
        }
        // The type must be found in a loaded assembly, or an error reply is sent.
        var type = typeByName(typeName);
        if (type == null)
        {
            put(makeErrorReply(data, "Unknown type: " + typeName));
            return;
        }
        var objects = Resources.FindObjectsOfTypeAll(type);
        var names = new List<string>();
        foreach (var obj in objects)
        {
            names.Add(obj.name);
        }
        //отдаем инкрементальное обновление относительно прошлого запроса
        var reply = makeReply(data, new Dictionary<string, object>() {{"items", names}});
        // The first call sends no diff. Later calls diff against the previous list, whatever type
        // that list was for.
        if (_lastObjectNames != null)
        {
            reply.Add("diff", MergeObjectUtility.diff(names,_lastObjectNames));
        }
        _lastObjectNames = names;
        put(reply);
    }

    /// <summary>
    /// Assembly.GetType needs the namespace-qualified name, such as UnityEngine.Camera. The first
    /// assembly that knows the name wins, and null means no loaded assembly defines it.
    /// </summary>
    private static Type typeByName(string typeName)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            var ret = assembly.GetType(typeName);
            if (ret != null)
            {
                return ret;
            }
        }
        return null;
    }

    /// <summary>
    /// Для js дерева
    /// </summary>
    class TransformTreeItem
    {
        /// <summary>
        /// id and parent hold id-prefixed instance ids, and parent is # for roots.
        /// </summary>
        public string id;
        public string parent;
        public string text;
    }

}
}
