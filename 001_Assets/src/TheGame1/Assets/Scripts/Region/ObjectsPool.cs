/*
 * Base pool that places instances of a SceneObject template under the direct child transforms of
 * this object, which act as spawn points. addSceneObject picks a random free point when no saved
 * data names one. innerAddSceneObject creates the instance and fires onObjectAdded. removeFromPool
 * fires onObjectRemoved before destroying each match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectsPool : MonoBehaviour
{
    public SceneObject sceneObject;

    private List<Transform> _points;

    protected System.Random _rnd;

    public event Action<SceneObject> onObjectAdded;

    public event Action<SceneObject> onObjectRemoved;

    /// <summary>
    /// Cached on first access from the direct children only, so points added later are not
    /// included.
    /// </summary>
    public List<Transform> points
    {
        get
        {
            if (_points == null)
            {
                _points = new List<Transform>(GetComponentsInChildren<Transform>());
                for (var i = _points.Count-1; i >= 0; --i)
                {
                    if (_points[i].parent != transform)
                    {
                        _points.RemoveAt(i);
                    }
                }
            }
            return _points;
        }
    }

    protected virtual void Awake()
    {
        // The seed is only the current millisecond, 0 to 999.
        _rnd = new System.Random(DateTime.Now.Millisecond);
    }

    protected virtual void OnDestroy()
    {

    }

    /// <summary>
    /// A point is free when it has no children at all.
    /// </summary>
    protected virtual List<Transform> getFreePoints()
    {
        return points.FindAll(pointTransform => { return pointTransform.childCount == 0; });
    }

    public virtual SceneObject addSceneObject(string objectName, PoolObjectData data = null)
    {
        if(data == null)
        {
            var freePoints = getFreePoints();
            // With no free points, Next(0) returns 0, which fails the bounds check, and null is
            // returned.
            var id = _rnd.Next(freePoints.Count);
            if(id < 0 || id >= freePoints.Count)
            {
                return null;
            }
            data = new PoolObjectData();
            data.parentName = freePoints[id].name; 
        }

        return innerAddSceneObject(objectName, data);
    }

    /// <summary>
    /// Returns null when no point has the name given in data.parentName. The first point with that
    /// name is used.
    /// </summary>
    protected virtual SceneObject innerAddSceneObject(string objectName, PoolObjectData data)
    {
        Transform pointTransform = null;
        for (var i = 0; i < points.Count; ++i)
        {
            if(points[i].name == data.parentName)
            {
                pointTransform = points[i];
                break;
            }
        }

        if (pointTransform == null)
        {
            return null;
        }

        var obj = Instantiate(sceneObject);
        obj.name = objectName;
        obj.transform.SetParent(pointTransform);
        obj.transform.localPosition = Vector3.zero;
        // Each new object gets a random whole-degree yaw from 0 to 359.
        obj.transform.localEulerAngles = new Vector3(0, (float)_rnd.Next(0, 360));
        if (onObjectAdded != null)
        {
            onObjectAdded( obj);
        }
        return obj;
    }

    /// <summary>
    /// Every point is searched, so each child with that name is removed. Listeners are told before
    /// Destroy is called.
    /// </summary>
    public virtual void removeFromPool(string objectName)
    {
        for (var i = 0; i < points.Count; ++i)
        {
            var child = points[i].Find(objectName);
            if (child != null)
            {
                if (onObjectRemoved != null)
                {
                    onObjectRemoved(child.GetComponent<SceneObject>());
                }

                Destroy(child.gameObject);
            }
        }
    }
}
