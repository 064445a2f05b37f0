/*
 * Slides two door pivots apart or together over time. Open and Close only set a direction flag,
 * and each ignores a request when the doors are already fully at that end. Update then advances
 * currentValue at speed per second until it reaches 1 or 0. The pivot positions captured at spawn
 * are the closed pose.
 */
using UnityEngine;

namespace brivatia
{
    public class ElevatorDoors : SpawnableItem
    {
        [SerializeField] private Vector3 rightDoorMovement = Vector3.right * 2;
        [SerializeField] private Transform leftDoorPivot;
        [SerializeField] private Transform rightDoorPivot;
        [SerializeField] private float speed = 2;
        [SerializeField] private AnimationCurve opencurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        private Vector3 startPosLeft;
        private Vector3 startPosRight;
        private bool opening, closing;
        private float currentValue;

        private void Update()
        {
            // Idle doors do no work, so their pose only changes while a transition is running.
            if (!opening && !closing) return;
            if (opening) {
                currentValue += speed * Time.deltaTime;
                if (currentValue >= 1) opening = false;
            }
            else if (closing) {
                currentValue -= speed * Time.deltaTime;
                if (currentValue <= 0) closing = false;
            }
            SetValue(currentValue);
        }

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            startPosLeft = leftDoorPivot.localPosition;
            startPosRight = rightDoorPivot.localPosition;
        }

        private void SetValue(float openness)
        {
            // Clamping snaps any overshoot back: for example, 0.98 plus 0.05 becomes exactly 1.
            // That exact value is what lets the equality checks in Open and Close recognise
            // finished doors.
            currentValue = Mathf.Clamp01(openness);
            leftDoorPivot.localPosition = startPosLeft - rightDoorMovement * opencurve.Evaluate(currentValue);
            rightDoorPivot.localPosition = startPosRight + rightDoorMovement * opencurve.Evaluate(currentValue);
        }

        public void Open()
        {
            if (currentValue == 1) return;
            opening = true;
            closing = false;
        }
        public void Close()
        {
            if (currentValue == 0) return;
            closing = true;
            opening = false;
        }
    }
}
