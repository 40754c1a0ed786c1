/*
 * Extension helpers on Unity's Animator and GameObject that jump to or copy animator states, set
 * one typed parameter on one animator or a whole hierarchy, test the current layer-0 state, and
 * defer work until an animator is initialized. set and broadcast both choose a setter by
 * AnimatorParameter.type and read the matching value field. onReady hands a polling coroutine to
 * the IHomeThreadHelper resolved from TheGame.ioc.
 */
using System;
using System.Collections;
using Common;
using Platform;
using UnityEngine;

namespace GameGUI.Animations {
    public static class AnimatorExtension {


        /// <summary>
        /// A zero-length crossfade with normalized time offset 1 switches at once and starts the
        /// state at its end, so its final pose shows immediately.
        /// </summary>
        public static void forceState(this Animator animator, int stateNameHash, int layer) {
            animator.CrossFade(stateNameHash, 0.0f, layer,1);
        }

        public static void forceState(this Animator animator, string stateName) {
            // Layer -1 has the Animator play the first state found with this name instead of
            // looking on one fixed layer.
            animator.CrossFade(stateName, 0.0f, -1, 1);
        }


        public static void set(this Animator animator, AnimatorParameter parameter) {
            switch(parameter.type) {
                case AnimatorControllerParameterType.Trigger:
                    animator.SetTrigger(parameter.name);
                    break;
                case AnimatorControllerParameterType.Bool:
                    animator.SetBool(parameter.name, parameter.booled);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(parameter.name,parameter.floated);
                    break;
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(parameter.name, parameter.inted);
                    break;
                default:
                    // Any type outside the four handled cases throws, unlike broadcast, which
                    // ignores it.
                    throw new ArgumentOutOfRangeException();
            }
        }


        public static void sync(this Animator animator, Animator syncTo, int layerIndex,
            params string[] stateNamesAllowed) {
            if(animator == null || syncTo == null) {
                return;
            }
            // The animator is moved with no blend to syncTo's current state on the same layer, at
            // the same normalized time, so both play in step.
            var state = syncTo.GetCurrentAnimatorStateInfo(layerIndex);
            // A null or empty name list allows every state; otherwise the copy happens only when
            // has finds a name that state.IsName accepts.
            if(stateNamesAllowed!=null && stateNamesAllowed.Length>0 && !stateNamesAllowed.has(state.IsName)) {
                return;
            }
            
            animator.CrossFade(state.fullPathHash, 0.0f, layerIndex, state.normalizedTime);
        }


        public static void broadcast(this GameObject parent, AnimatorParameter parameter) {
            if(parent == null || parameter == null) {
                return;
            }
            parent.sendMessageUp<Animator>(upper => { upper.set(parameter); });
            // GetComponentsInChildren returns the parent's own Animator and those on active
            // descendants.
            var lower = parent.GetComponentsInChildren<Animator>();
            // Unlike set, an unknown type falls through without an exception and no child animator
            // is changed.
            switch(parameter.type) {
                case AnimatorControllerParameterType.Trigger:
                    foreach(var animator in lower) {
                        animator.SetTrigger(parameter.name);
                    }
                    break;
                case AnimatorControllerParameterType.Bool:
                    foreach(var animator in lower) {
                        animator.SetBool(parameter.name, parameter.booled);
                    }
                    break;
                case AnimatorControllerParameterType.Float:
                    foreach(var animator in lower) {
                        animator.SetFloat(parameter.name, parameter.floated);
                    }
                    break;
                case AnimatorControllerParameterType.Int:
                    foreach(var animator in lower) {
                        animator.SetInteger(parameter.name, parameter.inted);
                    }
                    break;
            }
        }

        
        public static bool isNameAndTime(this Animator animator,string stateName,float normalizedTime) {
            var state = animator.GetCurrentAnimatorStateInfo(0);
            // Only layer 0 is checked, and normalizedTime keeps growing past 1 on looping states,
            // so a threshold such as 0.5 stays met on later loops.
            return state.normalizedTime >= normalizedTime && state.IsName(stateName);
        }

        public static void onReady(this Animator animator, System.Action onReady) {
            TheGame.ioc.getClass<IHomeThreadHelper>().executeCoroutine(waitAnimatorReadyCoroutine(animator, onReady));
        }


        private static IEnumerator waitAnimatorReadyCoroutine(Animator animator, System.Action onReady) {
            // Polls once per frame; if the animator is destroyed while waiting, the loop ends and
            // onReady is never called.
            while(animator!=null && !animator.isInitialized) {
                yield return null;
            }

            if(animator!=null) {
                onReady();
            }
        }
    }
}
