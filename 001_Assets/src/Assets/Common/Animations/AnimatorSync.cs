/*
 * Keeps animators playing the same layer-0 state in phase through a static map from state
 * fullPathHash to the animators registered for it. A newly registered animator jumps to the
 * normalized time of the first surviving entry. deregister drops an animator and any emptied list,
 * and reset empties the whole map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI.Animations {
    /// <summary>
    ///     Works only in 0 layer
    /// </summary>
    public static class AnimatorSync {
        private const int SyncLayer = 0;
        private static readonly Dictionary<int, List<Animator>> _animators = new Dictionary<int, List<Animator>>();

        public static void register(Animator animator, AnimatorStateInfo state) {
            var hash = state.fullPathHash;
            var list = getList(hash);
            if(!list.Contains(animator)) {
                list.Add(animator);
            }
            // Walking backwards lets RemoveAt run without skipping entries; the animator just
            // added is pruned too if it is disabled, inactive or no longer in this state.
            for(var i = list.Count - 1; i >= 0; i--) {
                var listedAnimator = list[i];
                var invalid = listedAnimator == null || !listedAnimator.enabled ||
                              !listedAnimator.gameObject.activeInHierarchy;
                if(!invalid) {
                    invalid = listedAnimator.GetCurrentAnimatorStateInfo(SyncLayer).fullPathHash != hash;
                }

                if(invalid) {
                    list.RemoveAt(i);
                }
            }
            // Example: A, registered earlier, is at 0.4 when B registers; the list is [A, B], so B
            // crossfades instantly into the state at 0.4.
            if(list.Count > 1) {
                var sameAnimator = list[0];
                var normalizedTime = sameAnimator.GetCurrentAnimatorStateInfo(SyncLayer).normalizedTime;
                animator.CrossFade(hash, 0.0f, SyncLayer, normalizedTime);
            }
        }

        public static void deregister(Animator animator, AnimatorStateInfo state) {
            var list = getList(state.fullPathHash);
            list.Remove(animator);
            if(list.Count == 0) {
                _animators.Remove(state.fullPathHash);
            }
        }

        public static void reset() {
            _animators.Clear();
        }

        private static List<Animator> getList(int key) {
            List<Animator> list;
            if(!_animators.TryGetValue(key, out list)) {
                list = new List<Animator>();
                _animators.Add(key, list);
            }
            return list;
        }
    }
}
