/*
 * Declares the GUI animation operations, each driven by its own settings object, plus a stop call
 * that works recursively on a GameObject. Parameters holds a shared string key as a compile-time
 * constant.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameGUI.Animations
{
    public interface IGUIAnimation
    {
        void fadeObject(FaderSettings settings);
        void changeNumber(NumberAdditionSettings settings);
        void slideObject(SlidingSettings settings);
        void scaleObject(ScalingSettings settings);

        void stopAnimationRecursive(GameObject target);
    }

    public static class Parameters
    {
        public const string Upgradable = "upgradable";
    }
}
