/*
 * Opens a bridge of two halves by rotating each pivot about local z in opposite directions. The
 * angle comes from openness lerped between minPitch and maxPitch, optionally inverted. Each half
 * has a block fraction that limits how far toward minPitch it can return. Start caches the x and y
 * angles that SetValue keeps.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class ReceiverOpenBridge : BaseReceiver
    {
        [SerializeField]
        private float speed = 10f;

        [SerializeField]
        private float minPitch;

        [SerializeField]
        private float maxPitch = 40f;

        [SerializeField]
        private Transform rightSidePivot;

        [SerializeField]
        [Range(0f, 1f)]
        private float rightSideBlock = 0.15f;

        [SerializeField]
        private Transform leftSidePivot;

        [SerializeField]
        [Range(0f, 1f)]
        private float leftSideBlock;

        [SerializeField]
        private bool inverse;
        private float openSign = 1f;
        private Vector3 rightSideEuler;
        private Vector3 leftSideEuler;

        public void Start()
        {
            rightSideEuler = rightSidePivot.localEulerAngles;
            leftSideEuler = leftSidePivot.localEulerAngles;
            // localEulerAngles reports 0..360, so e.g. 350 is turned into -10.
            rightSideEuler.z = UnwrapAngle(rightSideEuler.z);
            leftSideEuler.z = UnwrapAngle(leftSideEuler.z);
        }

        public override void SetValue(float openness)
        {
            currentValue = inverse ? 1f - openness : openness;
            // The right half uses negated pitch and the left half positive pitch, so they swing
            // opposite ways.
            rightSideEuler.z = Mathf.Lerp(-minPitch, -maxPitch, currentValue);
            leftSideEuler.z = Mathf.Lerp(minPitch, maxPitch, currentValue);
            // e.g. minPitch 0, maxPitch 40 and block 0.15 clamp the right half to [-40, -6], so at
            // openness 0 it stays 6 degrees open.
            rightSideEuler.z = Mathf.Clamp(rightSideEuler.z, -maxPitch, -Mathf.Lerp(minPitch, maxPitch, rightSideBlock));
            rightSidePivot.localEulerAngles = rightSideEuler;
            // The default block of 0 on the left gives the full [minPitch, maxPitch] range.
            leftSideEuler.z = Mathf.Clamp(leftSideEuler.z, Mathf.Lerp(minPitch, maxPitch, leftSideBlock), maxPitch);
            leftSidePivot.localEulerAngles = leftSideEuler;
        }

        private float UnwrapAngle(float angle)
        {
            // A single wrap is enough for angles within -540..540.
            if (angle > 180f) return angle - 360f;
            if (angle < -180f) return angle + 360f;

            return angle;
        }
    }
}
