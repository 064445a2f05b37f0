/*
 * Posts an audio animation event asset when its animator state is entered or exited. On each
 * callback it looks up the AudioAnimationEventListener on the animator's object, caches it, and
 * forwards the asset to it. The listener then relays the asset to registered targets such as
 * AudioAnimationEventPlayer. This class only finds an existing listener and never adds one, so
 * nothing plays until another component has added it.
 */
using UnityEngine;

namespace brivatia
{
    public class AudioAnimationEventStateMachineBehaviour : StateMachineBehaviour
    {
        [Header("Playing an Event")]
        [Tooltip("The animation event data asset. These can be authored via the Audio Animation Events editor window.")]
        [SerializeField]
        AudioAnimationEventData animationEventData;

        [Tooltip("The animation state machine event to play on. This can be when the state is entered or exited.")]
        [SerializeField]
        StateMachineEvent playOn;

        public enum StateMachineEvent
        {
            StateEnter,
            StateExit
        }

        /// <summary>
        /// The default of 0 limits playback to the base layer. For example, with a synced layer 1,
        /// entering the state fires callbacks for layers 0 and 1, but only layer 0 plays.
        /// </summary>
        [Tooltip("Animation events will play on all the layers that this state machine is active on, for example if there is a sync layer it will play twice. Set this to the index of the layer you want it to play on (usually 0) or -1 for all layers")]
        public int onlyPlayOnLayer;

        AudioAnimationEventListener audioAnimationEventListener;
        void Init(Animator animator)
        {
            // The lookup is retried on every callback until a listener is found, and the result is
            // kept from then on.
            if (!this.audioAnimationEventListener)
            {
                this.audioAnimationEventListener = animator.GetComponent<AudioAnimationEventListener>();
            }
        }

        void TryPlayEvent(StateMachineEvent currentEvent, int layerIndex)
        {
            if (this.audioAnimationEventListener && playOn == currentEvent)
            {
                if(this.onlyPlayOnLayer == layerIndex || this.onlyPlayOnLayer == -1)
                {
                    audioAnimationEventListener.AudioAnimationEvent(this.animationEventData);
                }
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            Init(animator);
            TryPlayEvent(StateMachineEvent.StateEnter, layerIndex);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            Init(animator);
            TryPlayEvent(StateMachineEvent.StateExit, layerIndex);
        }
    }
}
