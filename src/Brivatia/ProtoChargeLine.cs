/*
 * Fills a line renderer while the configured charge input is held, and enables a set of objects
 * once charging completes. Progress rises over chargeDuration seconds and falls back over
 * resetDuration seconds after release. Once it reaches 1 it no longer decreases, and the objects
 * are re-enabled every frame the input stays held. Purple requires both charge inputs at once.
 */
using UnityEngine;

namespace brivatia
{
    public class ProtoChargeLine : MonoBehaviour
    {
        [SerializeField] private EntityComponentChargePower.Power input;
        [SerializeField] private LineRenderer line;

        [Space]
        [SerializeField] private float chargeDuration = 4f;
        [SerializeField] private float resetDuration = 1f;
        [Space]
        [SerializeField] private GameObject[] enableWhenDone;

        InputControllerSomerville.eControlType blueChargeInput = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
        InputControllerSomerville.eControlType redChargeInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;

        private const float dist = 10;
        private float progress;
        private bool hasInput;

        private void Update()
        {
            switch (input)
            {
                case EntityComponentChargePower.Power.Blue:
                    hasInput = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(blueChargeInput, out float f, InputControllerSomerville.eTrigger.OnHeld);
                    break;
                case EntityComponentChargePower.Power.Red:
                    hasInput = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(redChargeInput, out f, InputControllerSomerville.eTrigger.OnHeld);
                    break;
                case EntityComponentChargePower.Power.Purple:
                    hasInput = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(blueChargeInput, out f, InputControllerSomerville.eTrigger.OnHeld)
                        && AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(redChargeInput, out f, InputControllerSomerville.eTrigger.OnHeld);
                    break;
            }

            if (hasInput)
            {
                // For example, with chargeDuration 4, progress gains 0.25 per second and reaches 1
                // after four seconds of continuous holding.
                progress = Mathf.MoveTowards(progress, 1, Time.deltaTime / chargeDuration);

                if (progress >= 1)
                {
                    foreach (GameObject obj in enableWhenDone)
                    {
                        obj.SetActive(true);
                    }
                }
            }
            else if (progress < 1)
            {
                progress = Mathf.MoveTowards(progress, 0, Time.deltaTime / resetDuration);
            }

            // The line's second point extends along local z up to dist (10 units) at full
            // progress.
            line.SetPosition(1, new Vector3(0, 0, progress * dist));
        }
    }
}
