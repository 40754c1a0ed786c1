/*
 * Switches UI Images under configured roots into or out of a grayscale look. Each Settings entry
 * gives roots, excluded subtrees and a coefficient. setGrayscaleMode visits every Image under each
 * root, including inactive ones, and swaps or adjusts its material. Images on the default canvas
 * material get the shared grayscale material, or a per-coefficient copy for a non-zero
 * coefficient; images already on the grayscale or portrait shader get their value set in place.
 * Turning the mode off restores the default material or full saturation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Platform;

namespace GameGUI.Other
{
    public class Grayscaler : MonoBehaviour
    {
        [Serializable]
        public class Settings
        {
            [SerializeField]
            [Range(0f, 1f)]
            public float _grayScaleCoeff;

            [SerializeField]
            public List<GameObject> _objects;

            [SerializeField]
            public List<GameObject> _except;
        }

        [SerializeField]
        public List<Settings> settings;

        /// <summary>
        /// Keyed by coefficient, so entries with the same value share one material; OnDestroy
        /// destroys them all.
        /// </summary>
        private Dictionary<float, Material> _materialsCache = new Dictionary<float, Material>();

        /// <summary>
        /// Last applied mode, which lets calls with forceUpdate false skip a repeat.
        /// </summary>
        private bool _isActive;

        private void OnDestroy()
        {
            foreach (var mat in _materialsCache)
            {
                DestroyImmediate(mat.Value, true);
            }
        }

        public void setGrayscaleMode(bool active, bool forceUpdate = true, bool includeChildGrayscalers = true)
        {
            if (!forceUpdate && _isActive == active)
            {
                return;
            }

            for (int i = 0; i < settings.Count; ++i)
            {
                var setting = settings[i];
                var objects = setting._objects;
                for (int j = 0; j < objects.Count; ++j)
                {
                    var go = objects[j];
                    var images = go.GetComponentsInChildren<UnityEngine.UI.Image>(true);
                    setGrayscaleMode(images, active, setting, includeChildGrayscalers);
                }
            }
            _isActive = active;
        }

        private bool childOf(Transform go, List<GameObject> except)
        {
            for (int i = 0; i < except.Count; ++i)
            {
                // Matches the excluded object itself or anything beneath it.
                if (go.transform.IsChildOf(except[i].transform) || go.transform == except[i].transform)
                {
                    return true;
                }
            }
            return false;
        }

        private void setGrayscaleMode(UnityEngine.UI.Image[] images, bool active, Settings setting, bool includeChildGrayscalers)
        {
            for (int i = 0; i < images.Length; ++i)
            {
                var image = images[i];

                if (childOf(image.transform, setting._except))
                {
                    continue;
                }

                if (!includeChildGrayscalers)
                {
                    // With child grayscalers excluded, an image whose nearest Grayscaler upward is
                    // another object is left for that grayscaler to handle.
                    var grayscaler = image.gameObject.GetComponentInParentIncludeInactive<Grayscaler>();
                    if (grayscaler != null && grayscaler.gameObject != gameObject)
                    {
                        continue;
                    }
                }

                if (active)
                {
                    if (image.material == UnityEngine.Canvas.GetDefaultCanvasMaterial())
                    {
                        if (setting._grayScaleCoeff == 0f)
                        {
                            // A zero coefficient uses the shared grayscale material unchanged,
                            // without setting _Scale.
                            image.material = GUIConstant.Materials.grayscale;
                        }
                        else
                        {
                            if (_materialsCache.ContainsKey(setting._grayScaleCoeff))
                            {
                                image.material = _materialsCache[setting._grayScaleCoeff];
                            }
                            else
                            {
                                // The first use of a non-zero coefficient copies the shared
                                // material, sets _Scale on the copy and caches it.
                                image.material = new Material(GUIConstant.Materials.grayscale);
                                image.material.SetFloat(ShaderCachedProperties._Scale, setting._grayScaleCoeff);
                                _materialsCache[setting._grayScaleCoeff] = image.material;
                            }
                        }
                    }
                    else if (image.material.shader == GUIConstant.Materials.grayscale.shader)
                    {
                        // Editing in place changes every image that shares this material,
                        // including cached ones.
                        image.material.SetFloat(ShaderCachedProperties._Scale, setting._grayScaleCoeff);
                    }
                    // UI shader grayscale
                    else if (image.material.shader == GUIConstant.Materials.portrait.shader && image.material != GUIConstant.Materials.portrait)
                    {
                        // The shared portrait asset itself is skipped, so only per-image copies
                        // get their saturation changed.
                        image.material.SetFloat(ShaderCachedProperties._Saturation, setting._grayScaleCoeff);
                    }
                }
                else
                {
                    if (image.material.shader == GUIConstant.Materials.grayscale.shader)
                    {
                        // Any grayscale-shader material reverts to the default canvas material;
                        // cached copies stay in the cache until OnDestroy.
                        image.material = UnityEngine.Canvas.GetDefaultCanvasMaterial();
                    }
                    // UI shader grayscale
                    else if (image.material.shader == GUIConstant.Materials.portrait.shader && image.material != GUIConstant.Materials.portrait)
                    {
                        // Saturation 1 undoes the grayscale on portrait-shader copies.
                        image.material.SetFloat(ShaderCachedProperties._Saturation, 1f);
                    }
                }
            }
        }
    }
}
