using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameGUI;

namespace Platform
{
    public static class SceneUtils
    {
        public static T objectOfType<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        public static List<T> objectsOfType<T>() where T : Component
        {
            return new List<T>(UnityEngine.Object.FindObjectsOfType<T>());
        }

        public static T objectByName<T>(string sceneObjectId, GameObject parent = null) where T : Component
        {
            T[] objects;
            if (parent == null)
            {
                objects = UnityEngine.Object.FindObjectsOfType<T>();
            }
            else
            {
                objects = parent.GetComponentsInChildren<T>();
            }

            foreach (T obj in objects)
            {
                if (obj.name == sceneObjectId)
                {
                    return obj;
                }
            }

            return null;
        }

        private static List<GameObject> getAllRootGameObjects()
        {
            List<GameObject> result = new List<GameObject>();
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (!scene.isLoaded)
                {
                    continue;
                }

                var gameObjects = scene.GetRootGameObjects();
                result.AddRange(gameObjects);
            }
            return result;
        }

        public static GameObject objectByNameFromAll(string sceneObjectId, bool onlyActive = false)
        {
            Transform objectTransform = null;
            List<GameObject> gameObjects = getAllRootGameObjects();
            for (int i = 0; i < gameObjects.Count; ++i)
            {
                var childs = gameObjects[i].GetComponentsInChildren<Transform>(!onlyActive);
                objectTransform = Array.Find(childs, obj => nameFits(sceneObjectId, obj.name));
                if (objectTransform != null)
                {
                    break;
                }
            }

            return objectTransform == null ? null : objectTransform.gameObject;
        }

        public static T[] objectsFromAll<T>() where T : UnityEngine.Object
        {
            List<T> result = new List<T>();
            List<GameObject> gameObjects = getAllRootGameObjects();
            for (int i = 0; i < gameObjects.Count; ++i)
            {
                var childs = gameObjects[i].GetComponentsInChildren<T>(true);
                result.AddRange(childs);
            }
            return result.ToArray();
        }

        public static GameObject objectByFuzzyPath(string sceneObjectPath, Transform parent = null, bool onlyActive = false)
        {
            if (String.IsNullOrEmpty(sceneObjectPath))
            {
                return null;
            }

            int delimiterIndex = sceneObjectPath.IndexOf(".");
            if (delimiterIndex != -1)
            {
                string rootId = sceneObjectPath.Substring(0, delimiterIndex);
                string subPath = sceneObjectPath.Substring(delimiterIndex + 1);
                if (parent == null)
                {
                    GameObject rootObject = objectByNameFromAll(rootId);
                    if (rootObject == null)
                    {
                        return null;
                    }
                    parent = rootObject.transform;
                }
                else
                {
                    parent = findChild(parent, rootId, onlyActive);
                    if (parent == null)
                    {
                        return null;
                    }
                }
                return objectByFuzzyPath(subPath, parent, onlyActive);
            }
            else
            {
                if (parent == null)
                {
                    return objectByNameFromAll(sceneObjectPath, onlyActive);
                }
                else
                {
                    Transform child = findChild(parent, sceneObjectPath, onlyActive);
                    return child == null ? null : child.gameObject;
                }
            }
        }

        public static T findRoot<T>(this GameObject target) where T : Component
        {
            T withComponent = null;
            T result = null;
            while (true)
            {
                result = target.GetComponentInParent<T>();
                if (!result) break;
                withComponent = result;
                if (!result.transform.parent) break;
                target = result.transform.parent.gameObject;
            }
            return withComponent;
        }

        public static T findChild<T>(this GameObject parent, string childName = null, bool onlyActive = false) where T : Component
        {
            var result = findChild(parent.transform, childName, onlyActive, true, (trans) => trans.GetComponent<T>() != null);
            return result ? result.GetComponent<T>() : null;
        }

        public static T findChildRecursive<T>(this GameObject parent, string childName = null, bool onlyActive = false) where T : Component
        {
            var result = findChild(parent.transform, childName, onlyActive, false, (trans) => trans.GetComponent<T>() != null);
            return result ? result.GetComponent<T>() : null;
        }

        public static Transform findChildRecursive(this Transform parent, string childName, bool onlyActive = false)
        {
            return findChild(parent, childName, onlyActive, false);
        }

        public static Transform findChild(this Transform parent, string childName = null, bool onlyActive = false, bool onlyImmediate = false, Func<Transform, bool> predicate = null)
        {
            if (parent == null)
            {
                return null;
            }

            Transform result = null;
            bool targetNameIsNotEmpty = !String.IsNullOrEmpty(childName);
            for (int i = 0; i < parent.GetChildCount(); ++i)
            {
                Transform child = parent.GetChild(i);
                if (onlyActive == false || (onlyActive && child.gameObject.activeInHierarchy))
                {
                    if (targetNameIsNotEmpty == false || (targetNameIsNotEmpty && nameFits(childName, child.name)))
                    {
                        if (predicate == null || predicate(child))
                        {
                            result = child;
                            break;
                        }
                    }
                }

                if (!onlyImmediate)
                {
                    result = findChild(child, childName, onlyActive, onlyImmediate, predicate);
                }

                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        public static T GetComponentInParentIncludeInactive<T>(this GameObject go) where T : Component
        {
            Transform t = go.transform;
            while (true)
            {
                if (t == null)
                {
                    return null;
                }
                T cmp = t.GetComponent<T>();
                if (cmp != null)
                {
                    return cmp;
                }
                t = t.parent;
            }
        }

        static bool nameFits(string search, string target)
        {
            bool isMatch = true;
            if (search.Contains("*"))
            {
                string[] terms = search.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);

                for (var i = 0; i < terms.Length; ++i)
                {
                    if (!target.Contains(terms[i]))
                    {
                        isMatch = false;
                        break;
                    }
                }
            }
            else
            {
                isMatch = search == target;
            }

            return isMatch;
        }

        public static List<GameObject> getObjectsWithLayer(string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            var gos = objectsOfType<Transform>();
            List<GameObject> result = new List<GameObject>();
            for (int i = 0; i < gos.Count; ++i)
            {
                if (gos[i].gameObject.layer == layer)
                {
                    result.Add(gos[i].gameObject);
                }
            }
            return result;
        }

        public static List<GameObject> getObjectsWithTags(params string[] tags)
        {
            List<GameObject> result = new List<GameObject>();
            for (int i = 0; i < tags.Length; ++i)
            {
                result.AddRange(GameObject.FindGameObjectsWithTag(tags[i]));
            }

            return result;
        }

        public static string subPath(string scenePath)
        {
            if (String.IsNullOrEmpty(scenePath))
            {
                return null;
            }

            string result = null;
            int delimiterIndex = scenePath.IndexOf(".");

            if (delimiterIndex > -1)
            {
                result = scenePath.Substring(delimiterIndex + 1);
            }

            return result;
        }

        public static bool isRootOfPath(this IGUIView view, string scenePath)
        {
            if (view.isLoaded() == false)
            {
                return false;
            }

            string root = scenePath;
            int delimiterIndex = scenePath.IndexOf(".");
            if (delimiterIndex > -1)
            {
                root = root.Remove(delimiterIndex);
            }

            root = root.Replace("*", String.Empty);
            return view.name.StartsWith(root);
        }

        public static void executeForAllRecursive(GameObject gameObject, Func<GameObject, bool> action)
        {
            if (action(gameObject))
            {
                return;
            }

            for (int i = 0; i < gameObject.transform.GetChildCount(); ++i)
            {
                Transform t = gameObject.transform.GetChild(i);
                executeForAllRecursive(t.gameObject, action);
            }
        }

        public static void destroyChildren(this Transform parent, bool immediate = true, Func<GameObject, bool> targetsPredicate = null)
        {
            for (int i = parent.childCount - 1; i >= 0; --i)
            {
                var gameObject = parent.GetChild(i).gameObject;
                if (targetsPredicate != null && !targetsPredicate(gameObject))
                {
                    continue;
                }

                if (immediate) GameObject.DestroyImmediate(gameObject);
                else GameObject.Destroy(gameObject);
            }
        }

        public static void removeComponent<T>(this GameObject gameObject, bool immediate = true) where T : UnityEngine.Object
        {
            T component = gameObject.GetComponent<T>();
            if (component != null)
            {
                if (immediate) UnityEngine.Object.DestroyImmediate(component);
                else UnityEngine.Object.Destroy(component);
            }
        }

        public static T getOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        public static void sendMessageUp<T>(this GameObject gameObject, Action<T> action, bool firstOccurence = true) where T : class
        {
            Transform currentParent = gameObject.transform.parent;
            T handler = currentParent == null ? null : currentParent.GetComponentInParent<T>();
            while (handler != null)
            {
                action(handler);
                if (firstOccurence) break;
                Component handlerComponent = handler as Component;
                currentParent = handlerComponent == null ? null : handlerComponent.transform.parent;
                handler = currentParent == null ? null : currentParent.GetComponentInParent<T>();
            }
        }

        public static void copyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            Component copy = destination.getOrAddComponent<T>();
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly;
            var props = type.GetProperties(flags);
            foreach (var prop in props)
            {
                Debug.Log(prop.Name);
                Debug.Log(prop.GetValue(original, null));
                if (prop.CanWrite)
                {
                    try
                    {
                        prop.SetValue(copy, prop.GetValue(original, null), null);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Disables the component's gameobject and removes it.
        /// Removing a component or a GameObject is a deferred operation.
        /// This extension guarantees that the target won't be accessible directly
        /// after calling it. 
        /// </summary>
        /// <param name="target"></param>
        public static void disableDestroy(this Component target)
        {
            if(target == null)
            {
                return;
            }
            target.gameObject.disableDestroy();
        }

        /// <summary>
        /// Disables the component's gameobject and removes it.
        /// Removing a component or a GameObject is a deferred operation.
        /// This extension guarantees that the target won't be accessible directly
        /// after calling it. 
        /// </summary>
        /// <param name="target">Set to null afterwards.</param>
        public static void disableDestroy<T>(ref T target) where T : Component
        {
            if (target == null)
            {
                return;
            }
            target.gameObject.disableDestroy();
            target = null;
        }

        /// <summary>
        /// Disables gameobject and removes it.
        /// Removing a component or a GameObject is a deferred operation.
        /// This extension guarantees that the target won't be accessible directly
        /// after calling it. 
        /// </summary>
        /// <param name="target">Set to null afterwards.</param>
        public static void disableDestroy(ref GameObject target)
        {
            disableDestroy(target);
            target = null;
        }

        /// <summary>
        /// Disables gameobject and removes it.
        /// Removing a component or a GameObject is a deferred operation.
        /// This extension guarantees that the target won't be accessible directly
        /// after calling it. 
        /// </summary>
        /// <param name="target"></param>
        public static void disableDestroy(this GameObject target)
        {
            if (target == null)
            {
                return;
            }

            target.SetActive(false);
            GameObject.Destroy(target);
        }
    }
}
