/*
 * Maps the Animator's current or next base-layer state to an index in a list of state names.
 * Initialise runs from Start, falls back to an Animator on the same object and hashes each name
 * once, so the lookups depend on Start having run. Each lookup reads layer 0's state info and
 * returns the first index whose short-name hash matches. It returns -1 when there is no owner or
 * no match. AnimationStateData only holds a list of IK lerps and a lerp period.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
    [Serializable]
    public class AnimationStateData : MonoBehaviour {
        public List<BipedIKLerp> lerps;
        [Header("Optional IK lerps to play when triggered")]
        public float lerpPeriod = 1f;
    }

    public class AnimationStateList : MonoBehaviour
    {
        public Animator owner;
        public List<string> states;

        /// <summary>
        /// Parallel to states: entry i is the short-name hash of states[i], built once, so names
        /// edited after Start are not picked up.
        /// </summary>
        private int[] animationStateHashes;

        // Start is called before the first frame update
        void Start()
        {
            Initialise();
        }

        void Initialise() {
            if (owner==null)
            {
                owner = GetComponent<Animator>();
            }

            animationStateHashes = new int[states.Count];
            for (int i=0; i<animationStateHashes.Length; i++)
            {
                animationStateHashes[i] = Animator.StringToHash(states[i]);
            }
        }

        /// <summary>
        /// An out-of-range index gives -1 instead of throwing; the callers only loop over indices
        /// below states.Count.
        /// </summary>
        int GetAnimationNameHash(int index)
        {
            if (index < 0 || index >= animationStateHashes.Length)
                return -1;

            return animationStateHashes[index];
        }

        public int WhichNextAnimStateAreWeIn() 
        {
            if (owner) {
                AnimatorStateInfo stateInfo = owner.GetNextAnimatorStateInfo(0);

                for (int i=0; i < states.Count; i++)
                {
                    if (stateInfo.shortNameHash == GetAnimationNameHash(i)) {
                        return i;                        
                    }
                }

            }
            return -1;
        }

        public int WhichAnimStateAreWeIn()
        {
            if (owner)
            {
                AnimatorStateInfo stateInfo = owner.GetCurrentAnimatorStateInfo(0);

                for (int i = 0; i < states.Count; i++)
                {
                    if (stateInfo.shortNameHash == GetAnimationNameHash(i))
                    {
                        return i;
                    }
                }

            }
            return -1;
        }

        public bool IsInOneOfTheseStates()
        {
            if (WhichAnimStateAreWeIn() == -1)
                return false;

            return true;
        }

    }
}
