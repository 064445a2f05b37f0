/*
 * Sends one 0–1 master value to a list of AnimationControlData components each frame, together
 * with the frame time, and each component decides whether anything changed. OnReceive sets the
 * value read on the next Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    [ExecuteInEditMode]
    public class AnimationControllerSimple : AnimationControllerBase
    {
        [Header("Master control of where we are in this animation")]
        [Range(0, 1)]
        public float masterInput = 0;

        [Header("Add all animators that want to be fed the same control data e.g. player and the animating item")]
        public List<AnimationControlData> matchedAnimators;
        
        // Update is called once per frame
        void Update()
        {
            float deltaTime = Time.deltaTime;

            // The list itself must be assigned. Destroyed or empty entries fail the Unity object
            // test and are skipped.
            for (int i = 0; i < matchedAnimators.Count; i++)
            {
                if (matchedAnimators[i])
                    matchedAnimators[i].OnUpdate(deltaTime, masterInput);
            }
        }

        public virtual bool OnReceive(float data)
        {
            masterInput = data;
            return true;
        }

    }
}
