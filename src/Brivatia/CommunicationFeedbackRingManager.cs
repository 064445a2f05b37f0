/*
 * Arranges totalElements prefab elements on an arc around ringCentre and sets each element's
 * visual index from two fill fractions: an "in" fill with its visual and an "out" fill start with
 * its visual. SetFillAmount stores those four values. Each Update recomputes the arc offset,
 * rebuilds the elements if their count no longer matches totalElements, lets the inspector test
 * fields replace the in values, and then restyles every element. The elements are built and
 * restyled only while showDebugVisuals is set.
 */
using UnityEngine;

namespace brivatia
{
    public class CommunicationFeedbackRingManager : MonoBehaviour
    {
        public enum eFillStyle
        {
            Ring,
            BothEndsToMiddle
        }

        public enum eMode
        {
            None,
            FillUp,
            ClearOut
        }


        public bool externalTest;
        [Range(0, 1)] public float externalTestValue;
        public int externalTestIndex = 1;
        public bool externalTestReverseFillDirection;

        public eFillStyle fillStyle = eFillStyle.BothEndsToMiddle;
        public Transform ringCentre;

        public int totalElements = 32;
        public float radius = 20;

        public float angleOfArc = 358f;

        private float arcOffset;

        public bool showDebugVisuals = true;
        public PrototypeKidRingVisualElement debugVisualKidPrefab;

        [System.NonSerialized] private System.Collections.Generic.List<PrototypeKidRingVisualElement> debugElements;

        private float inFillEnd;
        private int inVisualIndex;
        private float outFillStart;
        private int outVisualIndex;

        void Update()
        {
            var elapsed = Time.deltaTime;
            DoUpdate(elapsed);
        }

        public void SetFillAmount(int _inVisualIndex, float _inFillEnd, int _outVisualIndex, float _outFillStart)
        {
            inVisualIndex = _inVisualIndex;
            inFillEnd = _inFillEnd;
            outVisualIndex = _outVisualIndex;
            outFillStart = _outFillStart;
        }

        private void DoUpdate(float elapsed)
        {
            // Centres the gap of a partial arc. For example, angleOfArc 358 gives (2 * 0.5) + 180
            // = 181, so elements run from 181 to 539 (179) degrees, leaving a 2-degree gap around
            // 180 degrees.
            arcOffset = (360 - angleOfArc) * 0.5f + 180;

            EnsureCreated();
            if (externalTest)
            {
                inFillEnd = externalTestValue;
                // Only the in values are overridden; the out values keep whatever SetFillAmount
                // last stored.
                inVisualIndex = externalTestIndex;
            }

            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            if (showDebugVisuals)
            {
                UpdateDebugVisuals();
            }
        }

        private void UpdateDebugVisuals()
        {
            float _in = inFillEnd;
            float _out = outFillStart;
            // Counts are truncated. For example, _in 0.5 with 32 elements fills 16 in Ring style.
            int totalFilledIn = (int)(_in * totalElements);
            int totalFilledOut = (int)(_out * totalElements);

            int halfTotal = totalElements / 2;
            if (fillStyle == eFillStyle.BothEndsToMiddle)
            {
                // In BothEndsToMiddle each half fills separately. For example, _in 0.5 with
                // halfTotal 16 gives 8 elements from each end.
                totalFilledIn = (int)(_in * halfTotal);
                totalFilledOut = (int)(_out * halfTotal);
            }

            for (int i = 0; i < debugElements.Count; i++)
            {
                int activeIndex = 0;
                if (fillStyle == eFillStyle.BothEndsToMiddle)
                {
                    // Mirrors the second half so both ends get j = 0 and fill meets in the middle.
                    // With 32 elements, i = 31 gives j = 0 and i = 16 gives j = 15.
                    var j = i;
                    if (i >= halfTotal)
                    {
                        j = totalElements - i - 1;
                    }

                    // The out test runs first, so it wins where the two ranges overlap. For
                    // example, with out 0.75 (12) and in 0.5 (8), j 12..15 take the out visual, j
                    // 0..7 take the in visual and j 8..11 stay at 0. An out fill of 0 gives every
                    // element the out visual.
                    if (j >= totalFilledOut)
                    {
                        activeIndex = outVisualIndex;
                    }
                    else if (j < totalFilledIn)
                    {
                        activeIndex = inVisualIndex;
                    }
                }
                else
                {
                    // Ring style uses only the in fill and ignores the out values.
                    if (i < totalFilledIn)
                    {
                        activeIndex = inVisualIndex;
                    }
                    else
                    {
                        activeIndex = 0;
                    }
                }

                debugElements[i].SetVisual(activeIndex);
            }
        }

        private Vector3 CalcLocalPosition(int index)
        {
            // Divides by totalElements - 1 so the first and last elements land exactly on the two
            // ends of the arc.
            return Quaternion.AngleAxis((index * angleOfArc / (totalElements - 1)) + arcOffset, ringCentre.up) *
                   new Vector3(0, 0, radius);
        }

        /// <summary>
        /// Gives a world point on a half circle around ringCentre. Fill 0 is the world -Z offset,
        /// fill 1 is rotated 180 degrees and fill 0.5 is 90 degrees. The right side turns the
        /// opposite way, so both sides meet at fill 1.
        /// </summary>
        public void CalcEffectPosition(float fill, bool isRightSide, float _radius, out Vector3 position)
        {
            var a = fill * 180;
            if (isRightSide)
            {
                a = -a;
            }

            position = Quaternion.AngleAxis(a, ringCentre.up) * new Vector3(0, 0, -_radius);
            position += ringCentre.position;
        }

        private void EnsureCreated()
        {
            if (showDebugVisuals)
            {
                // Rebuilds only when the list is missing or its count differs from totalElements,
                // so changing totalElements at runtime creates a new set.
                if (debugElements == null || debugElements.Count != totalElements)
                {
                    debugElements = new System.Collections.Generic.List<PrototypeKidRingVisualElement>();

                    for (int i = 0; i < totalElements; i++)
                    {
                        var visualInstance =
                            Instantiate(debugVisualKidPrefab, ringCentre.transform);
                        visualInstance.SetVisual(0);
                        // The offset is applied as a local position under ringCentre.
                        visualInstance.transform.localPosition = CalcLocalPosition(i);
                        // Copies the centre's world rotation so every element shares its
                        // orientation.
                        visualInstance.transform.rotation = ringCentre.rotation;
                        debugElements.Add(visualInstance);
                    }
                }
            }
        }
    }
}
