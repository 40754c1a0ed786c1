/*
 * Keeps a GameObject active only while its list of integer holder ids is empty. init attaches or
 * reuses the component and replaces the list, and toggle adds or removes one holder, ignoring
 * duplicates, before re-applying. Example: with holders 1 and 2, allowing 1 keeps the object off
 * until 2 also allows.
 */
using System;
using System.Collections.Generic;
using Platform;
using UnityEngine;

namespace GameGUI
{
    public class Disabler : MonoBehaviour
    {
        private readonly List<int> _disablers = new List<int>();

        static public Disabler init(Component target, params int[] disablers)
        {
            return init(target.gameObject, disablers);
        }

        static public Disabler init(GameObject target, params int[] disablers)
        {
            Disabler disabler = target.getOrAddComponent<Disabler>();
            disabler._disablers.Clear();
            disabler._disablers.AddRange(disablers);
            disabler.checkEnabled();
            return disabler;
        }

        public void toggle(int holder, bool allow)
        {
            if (allow)
            {
                _disablers.Remove(holder);
            }
            else if (!_disablers.Contains(holder))
            {
                _disablers.Add(holder);
            }

            checkEnabled();
        }

        private void checkEnabled()
        {
            gameObject.SetActive(_disablers.Count == 0);
        }
    }
}
