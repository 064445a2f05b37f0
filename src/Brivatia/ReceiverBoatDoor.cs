/*
 * Slides this object by movement as a linked control reports a value, and unlocks a separate door
 * once the value reaches exactly 1. The door is disabled at Start, and the slide's start point is
 * taken on the first SetValue call.
 */
using UnityEngine;

namespace brivatia
{
    public class ReceiverBoatDoor : BaseReceiver
    {
        [SerializeField] private OpenableBase actualDoor;
        [SerializeField] private Vector3 movement = Vector3.forward * 0.2f;
        [SerializeField] private AnimationCurve moveCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] private bool useWorldSpace;

        private Vector3? _startPos;

        private Vector3 endPos;

        private void Start()
        {
            actualDoor.enabled = false;
        }

        private Vector3 SetStartPos()
        {
            _startPos= useWorldSpace ? transform.position : transform.localPosition;
            return useWorldSpace? transform.position : transform.localPosition;
        }

        public override void SetValue(float openness)
        {
            currentValue = openness;
            // Example: movement (0, 0, 0.2), a linear curve and a value of 0.5 place the object
            // 0.1 units along z from the start point.
            Vector3 startPos = _startPos ?? SetStartPos();
            if (useWorldSpace)
            {
                transform.position = Vector3.Lerp(startPos, startPos + movement, moveCurve.Evaluate(openness));
            }
            else
            {
                transform.localPosition = Vector3.Lerp(startPos, startPos + movement, moveCurve.Evaluate(openness));
            }
            if(openness == 1)
            {
                actualDoor.enabled = true;
            }
        }
    }
}
