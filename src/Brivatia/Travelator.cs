/*
 * Animates a loop of step objects along a flat–incline–flat path. `anim` advances by `animRate *
 * elapsed` and wraps into `[0, TotalSteps)`. Each step is placed at slot `(i + floor(anim)) %
 * TotalSteps` plus the fractional part of `anim`, with height clamped to form the flat runs. Steps
 * in the first and last slots have their zone shape disabled. `RebuildSteps` creates one step per
 * slot from the prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;

namespace brivatia
{
    public class Travelator : SceneCommunicatorReceiver
    {
        public bool isAnimating = true;
        public float animRate = 1f;

        public int stepsFlatAtBottom = 4;
        public int stepsUp = 20;
        public int stepsFlatAtTop = 4;
        /// <summary>
        /// x is ignored when placing steps; y is the rise per step and z the run per step.
        /// </summary>
        public Vector3 stepSize = new Vector3(1f, 0.24f, 0.38f);

        public GameObject stepPrefab;
        public GameObject sequence;

        float anim = 0;

        /// <summary>
        /// Serialized so steps built by `RebuildSteps` stay referenced after saving.
        /// </summary>
        [SerializeField]
        List<GameObject> steps;

        public override bool OnReceive(float data)
        {
            // Only exactly 1 turns animation on; any other value turns it off.
            isAnimating = (data == 1f);
            return true;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            if (isAnimating)
            {
                anim += (animRate * elapsed);

                // Covers negative rates. Only one wrap is applied per update, so a step larger
                // than `TotalSteps` is not fully wrapped.
                if (anim < 0f)
                {
                    anim += TotalSteps;
                }
                if (anim >= TotalSteps)
                {
                    anim -= TotalSteps;
                }

                if (steps != null)
                {
                    for (int i = 0; i < steps.Count; ++i)
                    {
                        int orderInSequence;
                        Vector3 pos = CalcStepPosition(i, out orderInSequence);

                        steps[i].transform.position = pos;
           
                        // With the defaults (29 slots), only slots 1 to 27 keep their zones
                        // active.
                        bool active = orderInSequence > 0 && orderInSequence < TotalSteps - 1;
                        SetStepZoneActive(i, active);
                    }
                }
            }
        }

        int TotalSteps
        {
            get
            {
                // The extra 1 adds one slot to the loop: the defaults give 4 + 20 + 4 + 1 = 29.
                return stepsFlatAtBottom + stepsUp + stepsFlatAtTop + 1;
            }
        }

        /// <summary>
        /// Trace with the defaults at slot 0 and `anim` 0: (0−4−1) × (0, 0.24, 0.38) gives (0,
        /// −1.2, −1.9). Adding 4 × 0.38 to z gives z −0.38, and the half-step offset gives (0,
        /// −1.08, −0.19). The y value is then clamped up to −0.132, giving a flat bottom.
        /// </summary>
        Vector3 CalcStepPosition(int index, out int currentOrder)
        {
            index = (index + (int)anim) % TotalSteps;
            currentOrder = index;

            Vector3 stepDisplacement = stepSize;
            stepDisplacement.x = 0;
            Vector3 pos = ((index - stepsFlatAtBottom - 1) * stepDisplacement);
            pos.z += (stepDisplacement.z * stepsFlatAtBottom);
            pos += (stepDisplacement * ((anim % 1f) + 0.5f));

            // The limits give bottom −0.132 and top 0.24 × 19.45 = 4.668. Beyond them z keeps
            // advancing while y stays flat.
            float minHeight = -stepSize.y * 0.55f;
            float maxHeight = (float)stepSize.y * (stepsUp - 0.55f);

            pos.y = Mathf.Clamp(pos.y, minHeight, maxHeight);

            // Converts from local to world using this transform's rotation and position only, so
            // scale is not applied.
            pos = (transform.rotation * pos);
            pos += transform.position;
            return pos;
        }

        /// <summary>
        /// Needs both the prefab and the sequence object. Otherwise nothing happens and the
        /// existing steps remain. It clears the sequence's children, then builds `TotalSteps` steps
        /// at their current-animation positions.
        /// </summary>
        public void RebuildSteps()
        {
            if (stepPrefab && sequence)
            {
                Utils.DestroyChildGameObjects(sequence.gameObject);

                steps = new List<GameObject>();

                for (int i = 0; i < TotalSteps; ++i)
                {
                    int orderInSequence;
                    Vector3 pos = CalcStepPosition(i, out orderInSequence);

                    GameObject stepGO = GameObject.Instantiate(stepPrefab, pos, this.transform.rotation, sequence.transform);
                    steps.Add(stepGO);
                }
            }
        }

        void SetStepZoneActive(int idx, bool wantedOn)
        {
            // Only the first `ShapePrimitive` found in each step is toggled, and only when its
            // state differs.
            ShapePrimitive zonePrim = steps[idx].GetComponentInChildren<ShapePrimitive>();
            if (zonePrim && zonePrim.enabled != wantedOn)
            {
                zonePrim.enabled = wantedOn; 
            }
        }
    }
}
