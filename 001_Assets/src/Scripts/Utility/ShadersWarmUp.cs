/*
 * Warms up an assigned ShaderVariantCollection after the game finishes loading. The attributed
 * static init registers a listener for "GameController.FinishedLoading". On each dispatch, that
 * listener loads a prefab, instantiates it, and calls WarmUp on the instance's component, which
 * warms the collection and logs the elapsed milliseconds.
 */
using Core;
using Platform;
using Platform.Storage;
using System;
using UnityEngine;

namespace GameGraphics {
    /// <summary>
    /// Simple script to warm up shader variants after loading.
    /// </summary>
    public class ShadersWarmUpHelper : MonoBehaviour
    {
        private const string ClassName = "ShadersWarmUpHelper";
        private const string LogTag = ClassName;

        public ShaderVariantCollection Shaders;

        private void WarmUp()
        {
            // It skips when no collection is assigned or Unity already reports it warmed, so later
            // loads cost only this check.
            if (Shaders != null && !Shaders.isWarmedUp)
            {
                DateTime st = DateTime.Now;
                Shaders.WarmUp();
                _log.instance.LogFormat(LogTag, "Shaders were warmed. ({0} ms)", (DateTime.Now - st).TotalMilliseconds);
            }
        }

        [InitOnFirstStartHomeThread]
        private static void init()
        {
            _eventDispatcher.instance.addEventListener("GameController.FinishedLoading", instantiateHelper);
        }

        /// <summary>
        /// So we instantiate our helper after every game scene loaded. Inefficient but practical enough.
        /// </summary>
        private static void instantiateHelper(object _)
        {
            // The path is built from ClassName, so the prefab must be named ShadersWarmUpHelper
            // under Utility.
            GameObject helperGo = _resourceManager.instance.getResource<GameObject>(FileUtility.appendToPath("Utility", ClassName) + ".prefab");
            if (helperGo == null)
            {
                _log.instance.LogError(LogTag, "Failed =(");
                return;
            }

            GameObject go = GameObject.Instantiate(helperGo);
            // The prefab must carry this component, because WarmUp is called on the result without
            // a null check.
            ShadersWarmUpHelper helper = go.GetComponent<ShadersWarmUpHelper>();
            helper.WarmUp();
        }

        private static LazyInjection<ILog> _log = new LazyInjection<ILog>();
        private static LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
        private static LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
    }
}
