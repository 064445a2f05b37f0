/*
 * Moves the object up and down by alternating two phases. One is an eased rise lasting time; the
 * other is a hold lasting holdTime. During the hold the object stays at full height for the first
 * half, then drops to its start height. Mathf.Repeat wraps the timer, and a wrap, where the new
 * value is below the old one, switches phases.
 */
using UnityEngine;

namespace Brivatia
{
    public class EaseMovementTest : MonoBehaviour
    {
        public float heightGainAmount = 2;
        public float time = 1;
        public float holdTime = 1;
        public EaseTypes easeType;

        Vector3 startPosition;
        float timer;

        bool isHolding;
    
        void Start()
        {
            startPosition = transform.position;
        }

        void Update()
        {
            var pos = startPosition;
            if (isHolding)
            {
                pos.y = startPosition.y + (timer < holdTime * 0.5f ? heightGainAmount : 0);
            }
            else
            {
                pos.y = Ease.GetValue(easeType, timer, time) * heightGainAmount + startPosition.y;
            }
            transform.position = pos;

            var newTimer = Mathf.Repeat(timer + Time.deltaTime, isHolding ? holdTime : time);

            if (newTimer < timer)
            {
                isHolding = !isHolding;
            }

            timer = newTimer;
        }
    }
}
