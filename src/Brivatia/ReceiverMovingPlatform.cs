/*
 * Receiver that places the object along `movement` from its first-seen position, using
 * moveCurve(openness) as the blend. The start position is captured lazily on the first SetValue,
 * in world or local space as chosen.
 */
using UnityEngine;

namespace brivatia
{
    public class ReceiverMovingPlatform : BaseReceiver
    {
        [SerializeField]
        private Vector3 movement = Vector3.up * 5f;
        [SerializeField]
        private bool useWorldSpace;
        [SerializeField]
        private AnimationCurve moveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        /// <summary>
        /// Null until the first SetValue, so the start position is wherever the object was at that
        /// moment.
        /// </summary>
        private Vector3? _startPos;
        private Vector3 endPos;

        private Vector3 SetStartPos()
        {
            // Stores the position and returns the same value, so the first call can use it right
            // away.
            _startPos = useWorldSpace ? transform.position : transform.localPosition;

            return useWorldSpace ? transform.position : transform.localPosition;
        }

        public override void SetValue(float openness)
        {
            currentValue = openness;
            Vector3 currentStartPos = _startPos ?? SetStartPos();

            if (useWorldSpace)
            {
                // e.g. openness 0.5 on the default linear curve with movement (0,5,0) places it
                // 2.5 up.
                transform.position = Vector3.Lerp(currentStartPos, currentStartPos + movement, moveCurve.Evaluate(openness));
            }
            else
            {
                transform.localPosition = Vector3.Lerp(currentStartPos, currentStartPos + movement, moveCurve.Evaluate(openness));
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (useWorldSpace)
            {
                DebugManager.DrawArrow(transform.position, transform.position + movement, Color.cyan, 0.0f);
            }
            else
            {
                DebugManager.DrawArrow(transform.position, transform.position + transform.InverseTransformVector(movement), Color.cyan, 0.0f);
            }
        }
    }
}
