/*
 * Starts the listed Sedimounts one after another: the first after 10 seconds, and each later one
 * after a delay drawn from randomTimerRange. The component disables itself once index has passed
 * the last entry.
 */
using System;

using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class MultiplayerSedimounts : MonoBehaviour
    {
        [SerializeField] private Sedimount[] sedimounts;

        private int index;
        private float timer;
        private MinMax randomTimerRange = new MinMax (1, 10);
        private float timerLimit = 10;

        private void Update ()
        {
            if (timer >= timerLimit)
            {
                timer = 0;
                timerLimit = randomTimerRange.Random ();
                sedimounts[index].StartMoving ();
                index++;

                if (index >= sedimounts.Length)
                    enabled = false;
            }
            else timer += Time.deltaTime;
        }
    }
}
