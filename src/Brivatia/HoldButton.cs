/*
 * A button whose value rises toward 1 while the player holds ContextActionB inside the zone and
 * falls toward 0 otherwise. The value is sent to the receiver every frame, along with an on or off
 * material. With speed 1, the value takes one second to go fully either way.
 */
using UnityEngine;

namespace brivatia {
    public class HoldButton : MonoBehaviour
    {
        [SerializeField] bool allowPreemptiveGrab;
        [SerializeField] BaseReceiver receiver = default;
        [SerializeField] ZoneBase zone;
        [SerializeField] Renderer visual;
        [SerializeField] Material matOff;
        [SerializeField] Material matOn;

        [SerializeField] float speed = 1f;

        float currentValue;

        bool hasGrabbed;

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;

                // While another interaction target is active, the button only decays.
                if (BaseInteraction.currentTarget && BaseInteraction.currentTarget != this)
                {
                    ButtonFree();
                    return;
                }

                if (zone.IsInside(johnTransform.position))
                {
                    // hasGrabbed arms the button. With allowPreemptiveGrab, a held button arms it
                    // at once, even if pressed before entering the zone. Otherwise it arms on a
                    // release inside the zone, so each hold needs a prior tap.
                    if (!hasGrabbed)
                    {
                        hasGrabbed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                            InputControllerSomerville.eControlType.ContextActionB, allowPreemptiveGrab ? InputControllerSomerville.eTrigger.OnHeld : InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly);
                    }
                    else
                    {
                        // Once armed, the release that ends a hold disarms it; outside the zone
                        // the flag keeps its value.
                        hasGrabbed = !AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                            InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly);
                    }

                    if (hasGrabbed && AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                            InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld))
                    {
                        ButtonHeld();
                    }
                    else
                    {
                        ButtonFree();
                    }
                }
                else
                {
                    ButtonFree();
                }
            }
        }

        void ButtonHeld()
        {
            visual.material = matOn;
            
            currentValue += speed * Time.deltaTime;
            // Clamping keeps the value between 0 and 1 however long the button is held or left
            // free.
            currentValue = Mathf.Clamp01(currentValue);
            
            receiver.SetValue(currentValue);
        }

        void ButtonFree()
        {
            visual.material = matOff;

            currentValue -= speed * Time.deltaTime;
            currentValue = Mathf.Clamp01(currentValue);

            receiver.SetValue(currentValue);
        }
        
        
    }
}
