/*
 * Weak pipe segment with two behaviors. A FallOff pipe drops under physics and clears the conduit
 * once the wave amplitude passes a threshold, unless it is levitated. A Crumble pipe shows a
 * second crack on its first conduction and turns into rubble on a later one. A one-second timer
 * allows at most one crumble step per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetWeakPipeSegment : RedChargeTarget_Dane
    {
        private enum ePipeType { FallOff, Crumble}

        [SerializeField]
        private ePipeType pipeType;
        [SerializeField]
        private RedChargeWaveVisualizer wave;
        [SerializeField]
        private float amplitudeThreshold = 2;
        [SerializeField, ConditionalHide("pipeType", (int)ePipeType.FallOff)]
        private GameObject crack2;
        [SerializeField, ConditionalHide("pipeType", (int)ePipeType.FallOff)]
        private GameObject rubble;

        private bool shouldCrack = true;

        public override void ConductRedPower()
        {
            if (pipeType == ePipeType.FallOff)
            {
                var levitate = GetComponent<ChargeTargetLevitate>();
                // A charged levitate component keeps the segment on the base shake path even at
                // high amplitude.
                if (levitate && levitate.charged)
                {
                    base.ConductRedPower();
                }
                else if (RedChargeWaveVisualizer.Amplitude > amplitudeThreshold)
                {
                    // Turning kinematic off hands the segment to physics. Clearing the shared
                    // conduit lets each target's Update mark itself as not conducting.
                    GetComponent<Rigidbody>().isKinematic = false;
                    RedChargeWaveVisualizer.Conduit.Clear();
                }
                else
                {
                    base.ConductRedPower();
                }
            }
            else
            {
                // The first allowed call with crack2 hidden shows it; the next call after the
                // timer swaps in the rubble and hides the segment.
                if (shouldCrack)
                {
                    if (crack2.activeInHierarchy)
                    {
                        // The rubble is moved under the parent so it stays active after this
                        // object is deactivated.
                        rubble.transform.SetParent(this.transform.parent);
                        rubble.SetActive(true);
                        this.gameObject.SetActive(false);
                    }
                    else
                    {
                        crack2.SetActive(true);
                    }
                    shouldCrack = false;
                    // Coroutines cannot be started on an inactive GameObject, so no timer starts
                    // once the segment has turned to rubble.
                    if (gameObject.activeInHierarchy)
                    {
                        StartCoroutine(Timer());
                    }
                }
            }
        }

        private IEnumerator Timer()
        {
            yield return new WaitForSeconds(1);
            shouldCrack = true;
        }
    }
}
