/*
 * Each time the object is enabled, it combines the objects of all child MeshRenderers into static
 * batches rooted at this object, then unloads unreferenced assets.
 */
using System.Linq;
using UnityEngine;

public class StaticBatcher : MonoBehaviour {

    private void OnEnable() {
        var renderers = GetComponentsInChildren<MeshRenderer>();
        var gameObjects = renderers.Select(r => r.gameObject).ToArray();

        StaticBatchingUtility.Combine(gameObjects, gameObject);

        Resources.UnloadUnusedAssets();
    }
}
