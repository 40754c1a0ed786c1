/*
 * Returns Camera.main; only when that is null and enabledOnly is false does it search every camera
 * for the first one tagged MainCamera.
 */
using UnityEngine;
using Platform;

public static class CameraHelper
{
    public static Camera getMainCamera(bool enabledOnly = true)
    {
		Camera mainCam = Camera.main;
		if(mainCam != null || enabledOnly)
		{
			return mainCam;
		}

        var cameras = SceneUtils.objectsFromAll<Camera>();
        foreach (var cam in cameras)
        {
			if (cam.CompareTag("MainCamera"))
			{
				return cam;
			}
        }
        return null;
    }
}
