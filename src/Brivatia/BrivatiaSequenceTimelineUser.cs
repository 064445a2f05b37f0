/*
 * Records which sequence controller has taken over this object and where the object stood at that
 * moment. It lets go in LateUpdate on the first frame the controller reports it is no longer
 * playing.
 */
using UnityEngine;

namespace brivatia
{
    public class BrivatiaSequenceTimelineUser : MonoBehaviour
    {
        public Vector3 startPosition { get; protected set; }

        BrivatiaSequenceController underControl;

        /// <summary>
        /// Callback from the entity that has a timeline attached - this gives us an opportunity to
        /// do something about it.
        /// </summary>
        public void OnTimelineControlBegin(BrivatiaSequenceController sequence)
        {
            underControl = sequence;
            if (underControl)
            {
                startPosition = transform.position;
            }
        }


        private void LateUpdate()
        {
            if (underControl)
            {
                bool finished = false;
                // IsPlaying is also false when the controller is disabled or inactive, which
                // releases control early. PrepareAnimators calls OnTimelineControlBegin in the
                // same frame just before isPlaying is set, so this LateUpdate already sees the
                // sequence playing.
                if (!underControl.IsPlaying)
                {
                    finished = true;
                }
                if (finished)
                {
                    OnFinished(underControl);
                }
            }
        }

        void OnFinished(BrivatiaSequenceController sequence)
        {
            underControl = null;
        }

        public bool CharacterIsBeingTimelineControlled
        {
            get { return underControl && underControl.IsPlaying; }
        }

    }
}
