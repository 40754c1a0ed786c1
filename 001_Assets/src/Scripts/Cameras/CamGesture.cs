/*
 * Updates in edit mode too, copying position, rotation and field of view every frame. Nothing
 * changes while Camera.main is null. The Camera component is looked up once and cached.
 */
using UnityEngine;

// Syncs camera with Camera.main.

[ExecuteInEditMode]
public class CamGesture : MonoBehaviour {

    private Camera _cam;

    private Camera cam
    {
        get
        {
            if (_cam == null)
            {
                _cam = GetComponent<Camera>();
            }
            return _cam;
        }
    }

    private void Update()
    {
        Camera main = Camera.main;
        if (main != null)
        {
            transform.position = main.transform.position;
            transform.rotation = main.transform.rotation;
            cam.fieldOfView = main.fieldOfView;
        }
    }
}
