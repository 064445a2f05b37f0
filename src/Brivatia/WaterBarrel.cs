/*
 * A barrel that is tipped over by grabbing it. Openness from 0 to 1 moves its pivot from the spawn
 * pose to a 90-degree tilt raised one unit. At full openness it shows the water, enables rolling
 * and disables this component. When contact ends partway, openness falls back or tips forward
 * depending on which side of the balance point it is on.
 */
using UnityEngine;

namespace brivatia
{
    public class WaterBarrel : OpenableBase
    {
        [SerializeField] private Transform barrelPivot;
        [SerializeField] private GameObject water;
        [SerializeField,Range(0,1)] private float balancePoint = .5f;
        [SerializeField] private float fallingSpeed = 3;

        [SerializeField] private RollingBarrel rollingBarrel;

        private Quaternion startRot;
        private Quaternion endRot;

        private Vector3 startPos;
        private Vector3 endPos;

        /// <summary>
        /// Captures the pivot's local pose at spawn as the closed end. Water and rolling start off.
        /// </summary>
        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            if(water)
                water.SetActive(false);

            startRot = barrelPivot.localRotation;
            // Multiplying on the left rotates about the parent's X axis, not the pivot's own.
            endRot = Quaternion.AngleAxis(90,Vector3.right)*startRot;

            startPos = barrelPivot.localPosition;
            endPos = (barrelPivot.localPosition+Vector3.up);

            if(rollingBarrel)
                rollingBarrel.enabled = false;
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            // Once fully open, grabbing no longer moves the barrel.
            if(openness>=1) return;
            base.OnGrabUpdate(deltaTime, johnTransform);
        }

        protected override void AnimateOpenable()
        {
            barrelPivot.localRotation = Quaternion.Lerp(startRot, endRot, openness);
            barrelPivot.localPosition = Vector3.Lerp(startPos, endPos, openness);

            if(openness>=1)
            {
                if(water)
                    water.SetActive(true);

                if(rollingBarrel)
                    rollingBarrel.enabled = true;

                // Stops Unity's per-frame messages for this component, leaving the barrel in its
                // open pose.
                this.enabled = false;
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);

            // Example with a balance point of 0.5 and a falling speed of 3: openness 0.4 drops by
            // 3 times deltaTime, while 0.6 rises by the same amount. Each call moves one step and
            // is clamped to 0..1.
            if(openness>0)
            {
                if(openness<balancePoint) openness -= fallingSpeed * Time.deltaTime;
                else openness += fallingSpeed*Time.deltaTime;

                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
            }
        }
    }
}
