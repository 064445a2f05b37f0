/*
 * Grows a light's range while the secondary charge input is held, and releasing the input resets
 * progress. After chargeTime seconds of continuous holding, it enables one object, disables
 * another, and turns off both its GameObject and itself.
 */
using UnityEngine;

namespace brivatia
{
  public class ProtoFirstTimeRed : MonoBehaviour
  {
    [SerializeField]
    private Light myLight;
    [SerializeField]
    private MinMax lightRadius = new MinMax(0f, 5f);

    [SerializeField]
    private float chargeTime = 3f;
    private InputControllerSomerville.eControlType redChargeInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
    [Space]
    [SerializeField]
    private GameObject enableWhenDone;
    [SerializeField]
    private GameObject disableWhenDone;

    private float elapsed;

    void Update()
    {
      bool isPressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(redChargeInput, out var chargeValue, InputControllerSomerville.eTrigger.OnHeld);
      if (isPressed)
      {
        // Time accumulates only across consecutive held frames; a single released frame zeroes it.
        elapsed += Time.deltaTime;
        if (elapsed >= chargeTime)
        {
          enableWhenDone.SetActive(true);
          disableWhenDone.SetActive(false);
          gameObject.SetActive(false);
          enabled = false;
        }
      }
      else
      {
        elapsed = 0f;
      }
      // The fraction elapsed / chargeTime is 0 after a release and can slightly exceed 1 on the
      // completing frame.
      myLight.range = lightRadius.Lerp(elapsed / chargeTime);
    }
  }
}
