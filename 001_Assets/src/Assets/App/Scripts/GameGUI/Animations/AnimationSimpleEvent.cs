/*
 * Forwards each fireEvent call, with its optional string argument, to the onEvent subscribers;
 * when nothing is subscribed the call does nothing.
 */
using System;
using UnityEngine;

namespace GameGUI.Animations
{
    public class AnimationSimpleEvent : MonoBehaviour
    {
        public event Action<string> onEvent;

        public void fireEvent(string param = null)
        {
            if (onEvent != null)
            {
                onEvent(param);
            }
        }
    }
}
