/*
 * Moves a hero's child objects into a named slot under a cutscene's "AnimationTrack" child and
 * back again. Allocation first destroys whatever the slot holds and then reparents the hero's
 * children into it. Deallocation reuses the same move with source and destination swapped. Trail
 * renderers are cleared after each move.
 */
using CinemaDirector;
using Platform;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Sequences
{
    public class CutsceneAllocater : ICutsceneAllocater
    {
        const string animationTrackName = "AnimationTrack";

        public CutsceneAllocater()
        {
        }

        /// <summary>
        /// The slot is emptied first so it holds only this hero's children. The result is false
        /// when the slot or hero transform is missing.
        /// </summary>
        public bool allocateHero(Cutscene cutscene, HeroController hero, string positionName)
        {
            Transform resultTransform = getHeroPositionTransfrom(cutscene, positionName);
            cleanTransform(resultTransform);
            return allocateHero(hero.transform, resultTransform);
        }

        /// <summary>
        /// The slot is the source and the hero is the destination here, and the move's success
        /// result is discarded.
        /// </summary>
        public void deallocateHero(Cutscene cutscene, HeroController hero, string positionName)
        {
            Transform animationTrack = cutscene.transform.Find(animationTrackName);
            Transform heroControllerParentTransform = animationTrack.Find(positionName);
            allocateHero(heroControllerParentTransform, hero.transform);
        }

        /// <summary>
        /// Every child of the first transform moves under the second with an identity local
        /// transform. The loop runs backwards because each SetParent removes a child from the
        /// source and shifts the remaining indices.
        /// </summary>
        bool allocateHero(Transform hero, Transform resultTransform)
        {
            if (resultTransform == null || hero == null)
            {
                return false;
            }

            for (int i = hero.transform.childCount - 1; i >= 0; i--)
            {
                Transform t = hero.transform.GetChild(i);
                t.SetParent(resultTransform);
                t.localScale = Vector3.one;
                t.localRotation = Quaternion.identity;
                t.localPosition = Vector3.zero;
            }

            // Clearing trails stops a streak being drawn from the old position to the new one.
            TrailRenderer[] trailRenderers = resultTransform.GetComponentsInChildren<TrailRenderer>();
            for (int i = 0; i < trailRenderers.Length; i++)
            {
                trailRenderers[i].Clear();
            }

            return true;
        }

        /// <summary>
        /// Looks up the named slot among the direct children of "AnimationTrack"; the result is
        /// null when no child has that name.
        /// </summary>
        public Transform getHeroPositionTransfrom(Cutscene cutscene, string positionName)
        {
            Transform animationTrack = cutscene.transform.Find(animationTrackName);
            Transform resultTransform = animationTrack.Find(positionName);

            return resultTransform;
        }

        public void cleanTransform(Cutscene cutscene, string positionName)
        {
            cleanTransform(getHeroPositionTransfrom(cutscene, positionName));
        }

        public void cleanTransform(Transform resultTransform)
        {
            if (resultTransform == null)
            {
                return;
            }

            // DestroyImmediate takes effect at once, also in the editor, so the slot is empty
            // before allocateHero moves new children in.
            for (int i = resultTransform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(resultTransform.GetChild(i).gameObject);
            }
        }
    }
}
