/*
 * Loads prefabs by resource type and name and instantiates them, either at once or through a
 * coroutine-style handle. A fixed map turns each ResourceType into a path format, and the name is
 * put into it. Errors such as an empty name or an unmapped type are logged and return a null
 * object. On the async path they return a handle that is ready at once with a null result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class ResourcesObjectFactory : IResourcesObjectFactory
    {
        private const string LogTag = "ResourcesObjectFactory";
        private ILog _log;
        private Platform.IResourceManager _resourceManager;

        /// <summary>
        /// Path formats receive the name through string.Format, so "Heroes/{0}/{0}" with the name
        /// "A" becomes "Heroes/A/A".
        /// </summary>
        private readonly Dictionary<ResourceType, string> _resourceMap = new Dictionary<ResourceType, string>()
        {
            { ResourceType.Hero, "Heroes/{0}/{0}" },
            { ResourceType.Ship, "Ships/{0}" },
            { ResourceType.Weapon, "Weapons/{0}" },
        };

        public ResourcesObjectFactory(ILog log, Platform.IResourceManager resourceManager)
        {
            _log = log;
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// Wraps an async resource load. The first read of result after the load is ready
        /// instantiates the loaded asset once and caches it, so later reads return the same
        /// instance. A null loader counts as ready and yields null.
        /// </summary>
        public class WaitForGameObject : ICoroutineResult<GameObject>, ICoroutineInstruction
        {
            public WaitForGameObject(ICoroutineResult<object> loadingCoroutine)
            {
                this.loadingCoroutine = loadingCoroutine;
            }

            public ICoroutineResult<object> loadingCoroutine { get; set; }

            public bool ready { get { return loadingCoroutine == null || loadingCoroutine.ready; } }

            private GameObject _result = null;
            private bool _created = false;
            public GameObject result 
            { 
                get 
                {
                    if (ready && !_created)
                    {
                        if (loadingCoroutine != null && loadingCoroutine.result != null)
                        {
                            _result = UnityEngine.Object.Instantiate(loadingCoroutine.result as UnityEngine.Object) as UnityEngine.GameObject;
                        }
                        _created = true;
                    }

                    return _result;
                }
            }
        }

        public GameObject loadObject(ResourceType resourceType, string name)
        {
            return loadObject(resourceType, name, false) as GameObject;
        }

        public ICoroutineResult<GameObject> loadObjectAsync(ResourceType resourceType, string name)
        {
            return loadObject(resourceType, name, true) as WaitForGameObject;
        }

        private object loadObject(ResourceType resourceType, string name, bool isAsync)
        {
            // The async path always returns a handle, even on error, so callers can wait on it
            // without a null check.
            object gameObjectResult = isAsync ? new WaitForGameObject(null) : null;

            if (string.IsNullOrEmpty(name))
            {
                _log.LogError(LogTag, "Resource name is empty!"); 
                return gameObjectResult;
            }

            if (!_resourceMap.ContainsKey(resourceType))
            { 
                _log.LogErrorFormat(LogTag, "There is no resource type {0} in resource map", resourceType.ToString()); 
                return gameObjectResult;
            }

            var path = string.Format(_resourceMap[resourceType], name);

            if (isAsync)
            {
                (gameObjectResult as WaitForGameObject).loadingCoroutine = _resourceManager.getResourceAsync(path);
            }
            else
            {
                var resource = _resourceManager.getResource<UnityEngine.GameObject>(path);
                // A resource that is not found gives null rather than an instantiated object.
                gameObjectResult = resource == null ? null : UnityEngine.Object.Instantiate(resource);
            }

            return gameObjectResult;
        }
    }
}
