/*
 * Advances a value from the target's startValue toward range.max at speed per second and feeds it
 * to an animation driver each frame, wrapping by the range's span so it loops.
 */
using UnityEngine;

namespace brivatia
{
    public class LoopingAnimDriver : MonoBehaviour, ISpeed
    {
        public AnimationDriverBase animTarget;
        public MinMax range = new MinMax(0,1);
        public float speed = 1;

        float currentValue;
        bool finished;

        float ISpeed.Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        void OnEnable()
        {
            finished = false;
            currentValue = animTarget.startValue;
        }

        void Update()
        {
            if (finished)
            {
                return;
            }

            if(!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            currentValue = Mathf.MoveTowards(currentValue, range.max, Time.deltaTime * speed);

            if (animTarget)
            {
                animTarget.OnReceive(currentValue);
            }

            // On reaching max with non-negative speed, the value drops by the span, so with a
            // range of 0..1 a value of 1 becomes 0. Negative speed makes MoveTowards move away
            // from max, so the wrap then happens at min.
            if (currentValue >= range.max && speed >= 0)
            {
                currentValue -= range.max - range.min;
            }
            else if(currentValue <= range.min && speed < 0)
            {
                currentValue += range.max - range.min;
            }
        }
    }
}
