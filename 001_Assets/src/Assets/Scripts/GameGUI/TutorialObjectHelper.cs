/*
 * Keeps tutorial arrows, tips and hints, and hands in static per-kind lists, and shows only the
 * members of a list that hold its highest priority. updateTutorialObjects registers the object it
 * is given, drops it when its priority is -1, recomputes the list's maximum and toggles
 * visibility, raising onTutorialObjectEnabled for each shown object. currentHand and isActive read
 * the same lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI
{
    public static class TutorialObjectHelper
    {
        public static event Action<ITutorialObject> onTutorialObjectEnabled;

        private static readonly List<ITutorialObject> _arrows = new List<ITutorialObject>(0);
        private static readonly List<ITutorialObject> _tips = new List<ITutorialObject>(0);
        private static readonly List<ITutorialObject> _hands = new List<ITutorialObject>(0);

        public static void updateTutorialObjects(ITutorialObject tutorialObject)
        {
            // Hints share the tips list, so tips and hints compete for visibility with each other.
            List<ITutorialObject> objects = tutorialObject is TutorialArrow ? _arrows :
                tutorialObject is TutorialTip ? _tips :
                tutorialObject is TutorialHint ? _tips : 
                tutorialObject is TutorialHand ? _hands : null;
            if (!objects.Contains(tutorialObject))
            {
                objects.Add(tutorialObject);
            }
            if(tutorialObject.objectPriority == -1)
            {
                objects.Remove(tutorialObject);
            }
            int count = objects.Count;
            // Starting at 0 means all-negative priorities still compare against 0; with priorities
            // 2, 5, 5 the maximum is 5, both 5s are shown and the 2 is hidden.
            int maxPriority = 0;
            for (int i = 0; i < count; i++)
            {
                maxPriority = Mathf.Max(maxPriority, objects[i].objectPriority);
            }
            for (int i = 0; i < count; i++)
            {
                 ITutorialObject obj = objects[i];
                bool active = obj.objectPriority >= maxPriority;
                if (obj is TutorialTip)
                {
                    (obj as TutorialTip).changeLinkedObjectsVisible(active);
                }
                obj.gameObject.SetActive(active);
                if(active && onTutorialObjectEnabled != null)
                {
                    onTutorialObjectEnabled(obj);
                }
            }
        }

        public static TutorialHand currentHand()
        {
            for (int i = 0; i < _hands.Count; i++)
            {
                ITutorialObject obj = _hands[i];
                // Both checks must pass, so the hand and every parent must be active.
                if (obj.gameObject.activeSelf && obj.gameObject.activeInHierarchy)
                {
                    return obj as TutorialHand;
                }
            }
            return null;
        }

        public static bool isActive()
        {
            return _arrows?.Count > 0 || _tips?.Count > 0 || _hands?.Count > 0;
        }
    }
}
