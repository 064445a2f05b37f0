/*
 * Plays a set of particle systems while a rigidbody moves faster than
 * speedThresholdForParticlePlay. It stops them once the rigidbody slows to the threshold or below.
 * If body is not assigned, it falls back to this object's own Rigidbody.
 */
using Brivatia;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class WheeledObjectVFX : MonoBehaviour
    {
        public Rigidbody body;
    

        public ParticleSystem[] pSToPlay;
        
        /// <summary>
        /// Values saved under speedThresholdForMovement load into this field.
        /// </summary>
        [FormerlySerializedAs("speedThresholdForMovement")]
        [Tooltip("The move start event is posted when the object starts moving faster than this threshold")]
        public float speedThresholdForParticlePlay = 0.5f;
    
    
        private void Awake()
        {
            if (!body)
            {
                body = GetComponent<Rigidbody>();
            }
        }

        void Update()
        {
            var currentSpeed = body.velocity.magnitude;

            if (currentSpeed > speedThresholdForParticlePlay)
            {
                for (var i = 0; i < pSToPlay.Length; i++)
                {
                    // Play is called only when a system is not already playing, so running effects
                    // are not restarted each frame.
                    if (!pSToPlay[i].isPlaying)
                    {
                        pSToPlay[i].Play();
                    }
                }
            }else if (currentSpeed <= speedThresholdForParticlePlay)
            {
                for (var i = 0; i < pSToPlay.Length; i++)
                {
                    // Stop is called every frame while the body is slow. By default Stop halts
                    // emission and lets the existing particles finish.
                    pSToPlay[i].Stop();
                }
            }
        }
    }
}
