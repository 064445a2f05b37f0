/*
 * While the charge light holds purple charge, a timer runs and a pivot jitters by a random offset
 * that grows with the timer. Once the timer passes chargeTime, enableOnBreak is shown and
 * detached, disableOnBreak is hidden, and this object is destroyed. Losing the charge resets both
 * the timer and the jitter.
 */
using UnityEngine;

namespace brivatia
{
    public class PurpleChargeCore : MonoBehaviour
    {
        [SerializeField] ChargeLight chargeLight;
        [SpaceAttribute, SerializeField] float chargeTime = 4f;
        [SerializeField] GameObject enableOnBreak;
        [SerializeField] GameObject disableOnBreak;
        [SerializeField] float shakeFactor = 1f;
        [HeaderAttribute("Shakiness"), SerializeField] Transform pivot;

        float timer;

        // Update is called once per frame
        void Update()
        {
            float dt = Time.deltaTime;

            if (chargeLight.currentCharge == EntityComponentChargePower.Power.Purple)
            {
                // For example, shakeFactor 1, chargeTime 4 and 2 seconds of charge give offsets
                // between 0 and 0.5 on each axis.
                float f = shakeFactor * timer / chargeTime;
                pivot.localPosition = new Vector3(Random.value * f, Random.value * f, Random.value * f);

                if (timer > chargeTime)
                {
                    enableOnBreak.SetActive(true);
                    disableOnBreak.SetActive(false);
                    // Unparenting keeps enableOnBreak from going down with this object's hierarchy
                    // if it was a child.
                    enableOnBreak.transform.SetParent(null);
                    SomervilleUtils.EnsureLegalDestroy(gameObject);
                }

                timer += dt;
            }
            else
            {
                timer = 0;
                pivot.localPosition = Vector3.zero;
            }
        }
    }
}
