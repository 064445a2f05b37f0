/*
 * Plays a looping movement sound for a rigidbody that rolls on designated ground colliders.
 * Collision callbacks set a contact flag. FixedUpdate starts the sound when speed rises past the
 * start threshold while in contact, and stops it when speed falls past the lower stop threshold or
 * contact is lost. It also sends the speed to an RTPC and clears the flag. FixedUpdate does
 * nothing until Start has registered the audio object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Brivatia;

namespace brivatia
{
    public class WheeledObjectAudio : MonoBehaviour
    {
        void OnValidate()
        {
            // Keeps the stop threshold at or below the start threshold, which leaves a gap between
            // them: with 0.5 and 0.25 the sound starts above 0.5 and stops at 0.25 or less.
            speedThresholdForMoveStopEvent = Mathf.Min(speedThresholdForMoveStopEvent, speedThresholdForMoveStartEvent);
        }

        public Rigidbody body;

        public AK.Wwise.Event moveStartEvent;
        public AK.Wwise.Event moveStopEvent;

        [Tooltip("The move start event is posted when the object starts moving faster than this threshold")]
        [FormerlySerializedAs("speedThresholdForMovement")]
        public float speedThresholdForMoveStartEvent = 0.5f;
        [Tooltip("The move stop event is posted when the object slows down to below this threshold. (Cannot be larger than speedThresholdForMoveStartEvent)")]
        public float speedThresholdForMoveStopEvent = 0.25f;

        public AK.Wwise.RTPC speedParameter;

        public List<Collider> groundContactColliders;
        private AudioObject audioObject;
        private SoundAsset dynamicSoundAsset;
        private ISoundInstance soundInstance;
        private float previousSpeed;
        private uint eventId;
        private bool wasInContact = false;
        void Awake()
        {
            if (!body)
            {
                body = GetComponent<Rigidbody>();
            }
        }

        void Start()
        {
            dynamicSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(moveStartEvent, moveStopEvent);
            audioObject = AudioObjectManager.Register(gameObject);
        }
        void OnDestroy()
        {
            // Might not get a chance to stop the loop event if the audio manager shuts down
            if (soundInstance != null && !soundInstance.isFinished)
            {
                soundInstance.Stop();
                soundInstance = null;
            }

            // to avoid slowly leaking audio objects to greater and greater up to the point the Wwise reaches it's limit
            AudioObjectManager.Unregister(gameObject);
            audioObject = null;
        }
        void OnCollisionEnter(Collision collision )
        {
            SetInContactFlag( collision );
        }
        void OnCollisionStay(Collision collision)
        {
            SetInContactFlag( collision );
        }
        void SetInContactFlag( Collision collision )
        {
            // Any contact whose own collider is in groundContactColliders marks the object as
            // grounded for this physics step.
            for ( int i = collision.contactCount, k = 0; k < i; ++k )
            {
                ContactPoint contactPoint = collision.GetContact( k );
                if ( groundContactColliders.Contains(contactPoint.thisCollider) )
                {
                    wasInContact = true;
                }
            }
        }

        void FixedUpdate()
        {
            if (audioObject == null ||
                AppManagerSomerville.singleton.IsGamePlayPaused)
            {
                return;
            }
            float currentSpeed = body.velocity.magnitude;

            if (soundInstance == null)
            {
                // Starts only on an upward crossing: previous 0.4 and current 0.6 with a threshold
                // of 0.5 starts the sound, but a speed already above 0.5 on both steps does not.
                if (currentSpeed > speedThresholdForMoveStartEvent && previousSpeed <= speedThresholdForMoveStartEvent && wasInContact )
                {
                    soundInstance = SoundManager.PlaySound(dynamicSoundAsset, audioObject.handleId);
                }
            }
            else
            {
                // Stops on a downward crossing of the stop threshold, or on any step where no
                // ground contact was reported.
                if (( currentSpeed <= speedThresholdForMoveStopEvent && previousSpeed > speedThresholdForMoveStopEvent)
                    || !wasInContact )
                {
                    soundInstance.Stop();
                    soundInstance = null;
                }
            }

            // Sent relative to the stop threshold: a speed of 1.0 with a threshold of 0.25 sends
            // 0.75, and a resting object sends -0.25.
            speedParameter.SetValue(audioObject.gameObject, currentSpeed - speedThresholdForMoveStopEvent);
            previousSpeed = currentSpeed;
            // Unity runs collision callbacks after the physics step that follows FixedUpdate, so
            // clearing the flag here lets the next FixedUpdate see only contacts from the latest
            // step.
            wasInContact = false;
        }
    }
}
