/*
 * Per-mood behaviours driven by an EntityMoodMode's blend weight: the base class turns weight
 * changes into OnBegin and OnEnd calls and tracks time since beginning. One subclass records a
 * looping play state on begin and end. The other, at full weight, waits a random period between
 * picks, choosing an event index through Utils.ChooseRandomOptionButNotSameAsLast.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityMoodData : MonoBehaviour
    {
        public EntityMoodMode owner { get; set; }

        bool wasActive = false;
        float timeSinceOnBegin = 0f;
        public virtual void OnBegin() { timeSinceOnBegin = 0f; }
        public virtual void OnEnd() { }
        public virtual void OnUpdate(float elapsed, float weight)
        {
            // Any weight above zero counts as active, so OnBegin fires on the first frame a
            // fading-in mood leaves zero and OnEnd only once it has fully faded back to zero.
            bool isActive = weight > 0f;
            if(isActive != this.wasActive)
            {
                if(isActive)
                {
                    OnBegin();
                }
                else if(!isActive)
                {
                    OnEnd();
                }
                this.wasActive = isActive;
            }
            if(isActive)
            {
                timeSinceOnBegin += elapsed;
            }
        }

    }

    public class EntityMoodDataAudioLooping : EntityMoodData
    {
        public string audioBeginEvent = "Play_";
        public string audioEndEvent = "Stop_";

        bool isPlaying = false;
        public override void OnBegin()
        {
            base.OnBegin();
            this.PlayAudio(true);
        }
        public override void OnEnd()
        {
            base.OnEnd();
            this.PlayAudio(false);
        }

        void PlayAudio(bool wantOn)
        {
            if(wantOn != isPlaying)
            {
                this.isPlaying = wantOn;
            }
        }

    }

    public class EntityMoodDataAudioOneShots : EntityMoodData
    {
        public Vector2 repeatPeriod = new Vector2(1f, 2f);
        public List<string> audioEvents;

        float nextAudioTimer = 0f;
        int lastIndex = -1;

        public override void OnBegin()
        {
            base.OnBegin();
            this.PlayNextAudio(play: false);
        }
        public override void OnUpdate(float elapsed, float weight)
        {
            base.OnUpdate(elapsed, weight);
            // The timer runs only at exactly full weight, so nothing is picked during a fade-in or
            // fade-out.
            if (weight == 1f)
            {
                nextAudioTimer -= elapsed;
                if (nextAudioTimer <= 0f)
                {
                    PlayNextAudio(play: true);
                }
            }
        }

        void PlayNextAudio(bool play)
        {
            if(play && owner)
            {
                int i = 0;
                if(this.audioEvents.Count > 0)
                {
                    i = Utils.ChooseRandomOptionButNotSameAsLast(this.audioEvents.Count, lastIndex);
                    this.lastIndex = i;
                }
            }

            // The next wait is drawn between repeatPeriod x and y, 1 to 2 seconds by default;
            // OnBegin resets it without picking.
            nextAudioTimer = Random.Range(repeatPeriod.x, repeatPeriod.y);
        }
    }

}
