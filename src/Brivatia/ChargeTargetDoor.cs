/*
 * Slides a door pivot open while the blue charge is active and lets it fall shut when it is not,
 * tinting screen renderers between off, on and overcharged materials. Full intensity or full
 * openness builds an overcharge timer. Once overcharged, the pivot stops moving and the door holds
 * for timeStaysOvercharged before the tint fades back and closing resumes. UpdateDoor clamps
 * openness to the 0–1 range and maps it through animCurve for both position and tint.
 */
using UnityEngine;

namespace brivatia
{
    public class ChargeTargetDoor : BlueChargeTarget
    {
        [SerializeField]
        private Transform doorPivot;
        [SerializeField]
        private Vector3 movement = Vector3.up * 2;
        [SerializeField]
        private AnimationCurve animCurve = AnimationCurve.EaseInOut(0,0,1,1);
        [SerializeField]
        private float speed = 1;
        [SerializeField]
        private float fallSpeed = 2;
        [Header("Visuals")]
        [SerializeField]
        private Renderer[] screens;
        [SerializeField]
        private Material matOff;
        [SerializeField]
        private Material matOn;
        [SerializeField]
        private Material matOvercharged;
        [SerializeField]
        private float timeToOvercharge = 1;
        [SerializeField]
        private float timeStaysOvercharged = 4;

        /// <summary>
        /// Closed local position captured in Start. The open position is startPos + movement.
        /// </summary>
        private Vector3 startPos;
        /// <summary>
        /// 0 is closed and 1 is open. The value can leave that range between updates until
        /// UpdateDoor clamps it.
        /// </summary>
        private float openness;
        private float overchargeTimer;
        private bool overcharged;

        private void Start()
        {
            startPos = doorPivot.localPosition;
        }

        protected override void TriggerPassiveEffect(float proximity, float deltaTime)
        {
            
        }

        protected override void TriggerActiveEffect(float intensity, float deltaTime)
        {
            // At intensity 1 and speed 1 the door opens fully in one second. Openness keeps rising
            // while overcharged, but the pivot is not moved then.
            openness += intensity * speed * deltaTime;
            if (!overcharged)
            {
                if (intensity >= 1f || openness >= 1f)
                {
                    overchargeTimer += deltaTime;
                    foreach (Renderer s in screens)
                    {
                        // The tint blends toward the overcharged material over timeToOvercharge.
                        // For example, 0.5 s into a 1 s build gives a halfway blend.
                        s.material.Lerp(matOn, matOvercharged, overchargeTimer / timeToOvercharge);
                    }
                    if (overchargeTimer >= timeToOvercharge)
                    {
                        overcharged = true;
                        // The timer is reset so it can count the overcharged hold time from zero.
                        overchargeTimer = 0;
                    }
                }
            }
            if (!overcharged)
            {
                UpdateDoor();
            }
        }

        protected override void NoActiveEffect(bool stillInZone, float deltaTime)
        {
            if (overcharged)
            {
                // While overcharged, idle frames count the hold time instead of closing the door.
                overchargeTimer += deltaTime;
                if (overchargeTimer >= timeStaysOvercharged)
                {
                    overcharged = false;
                    overchargeTimer = 0;
                }
                foreach (Renderer s in screens)
                {
                    s.material.Lerp(matOvercharged, matOn, overchargeTimer / timeStaysOvercharged);
                }
            }
            else
            {
                // The door falls at fallSpeed per second, so with fallSpeed 2 a fully open door
                // closes in half a second.
                openness -= fallSpeed * deltaTime;
                UpdateDoor();
            }
           

        }

        /// <summary>
        /// Skips the overcharge build-up and snaps the door fully open. The hold timer keeps its
        /// current value.
        /// </summary>
        public override void InstantCharge()
        {
            overcharged = true;
            openness = 1;
            UpdateDoor();
        }

        private void UpdateDoor()
        {
            openness = Mathf.Clamp01(openness);
            doorPivot.localPosition = Vector3.Lerp(startPos, startPos + movement, animCurve.Evaluate(openness));
            foreach (Renderer s in screens)
            {
                s.material.Lerp(matOff, matOn, animCurve.Evaluate(openness));
            }
        }
    }
}
