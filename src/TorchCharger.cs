/*
 * Turns the gamepad triggers into torch powers. Holding left harder than right melts sediment and
 * unfreezes webs every frame. Holding right charges over redPowerChargeTime, and easing off once
 * fully charged fires a single frame of freeze and web destruction. The light colour blends to
 * show the charge and a fading flash after firing.
 */
using System;
using UnityEngine;
using Brivatia;

public class TorchCharger : MonoBehaviour
{
    public float    spotAngleMultiplier     = 2f;
    public Color    neutralColour           = Color.white;
    public Color    bluePowerColour         = Color.blue;
    public Color    redPowerColour          = Color.red;
    public Color    redChargingColour       = Color.white * 0.25f;

    public float    redPowerChargeTime      = 1f;
    public float    redPowerFlashTime       = 0.5f;

    private Light   torchLight;
    private float   redChargingUpAmount     = 0f;
    private float   redFlashTimer           = 0f;
    /// <summary>
    /// The previous frame's right trigger value, used to detect a release.
    /// </summary>
    private float   prevRightTriggerVal     = 0f;

    void Start()
    {
        torchLight = GetComponent<Light>();
    }

    void Update()
    {
        var gamepad = UnityEngine.InputSystem.Gamepad.current;
        if(gamepad != null)
        {
            var chargeColour = neutralColour;

            var leftTrigger     = gamepad.leftTrigger.ReadValue();
            var rightTrigger    = gamepad.rightTrigger.ReadValue();

            var webAction       = SedimentWeb.Action.None;
            var sedimentAction  = EnvironmentalSedimentSystem.Action.None;

            var spotAngle = 0f;

            switch(torchLight.type)
            {
                case LightType.Spot:
                    {
                        // Spot cones are widened by the multiplier. Light types other than spot
                        // and point leave the angle at 0.
                        spotAngle = torchLight.spotAngle * spotAngleMultiplier;
                        break;
                    }
                case LightType.Point:
                    {
                        spotAngle = 360f;
                        break;
                    }
            }

            // The left trigger wins whenever it exceeds the right one, and the charge is kept
            // meanwhile.
            if (leftTrigger > rightTrigger)
            {
                chargeColour = Color.Lerp(chargeColour, bluePowerColour, leftTrigger);

                webAction       = SedimentWeb.Action.Unfreeze;
                sedimentAction  = EnvironmentalSedimentSystem.Action.Melt;
            }
            else if(rightTrigger < prevRightTriggerVal)
            {
                // Any drop in the right trigger counts as a release. Below full charge nothing
                // fires, and the charge is kept.
                if(redChargingUpAmount >= 1.0f)
                {
                    webAction       = SedimentWeb.Action.FreezeAndDestroy;
                    sedimentAction  = EnvironmentalSedimentSystem.Action.Freeze;
                    chargeColour    = redPowerColour;

                    redFlashTimer           = redPowerFlashTime;
                    redChargingUpAmount     = 0f;
                }
            }
            else if(rightTrigger > 0f)
            {
                // Example: with a charge time of 1 at 60 fps, each frame adds about 0.0167, so the
                // torch is full after about 1 second.
                redChargingUpAmount += Time.deltaTime / redPowerChargeTime;
                redChargingUpAmount = Mathf.Clamp01(redChargingUpAmount);

                chargeColour = Color.Lerp(chargeColour, redChargingColour, redChargingUpAmount);
            }

            if(webAction != SedimentWeb.Action.None)
            {
                // Freeze-and-destroy casts on webs with double the cone angle.
                var destroyRadiusScale = webAction switch
                {
                    SedimentWeb.Action.Unfreeze => 1f,
                    SedimentWeb.Action.FreezeAndDestroy => 2f,
                    _ => 1f
                };

                SedimentWebSystem.CastSpotlightOnWeb(
                    transform.position,
                    transform.forward,
                    torchLight.range,
                    spotAngle * destroyRadiusScale,
                    action: webAction);
            }
                

            if(sedimentAction != EnvironmentalSedimentSystem.Action.None )
            {
                EnvironmentalSedimentSystem.CastSpotlight(
                    transform.position,
                    transform.forward,
                    torchLight.range,
                    spotAngle,
                    action: sedimentAction,
                    disableGlow: false);
            }
                

            // Stored after the actions, so next frame compares against this value.
            prevRightTriggerVal = rightTrigger;

            redFlashTimer -= Time.deltaTime;
            redFlashTimer = Mathf.Max(redFlashTimer, 0f);

            // The flash fades from full red over redPowerFlashTime. Example: with 0.5, 0.25 s
            // after firing the blend is 0.5.
            chargeColour = Color.Lerp(chargeColour, redPowerColour, redFlashTimer / redPowerFlashTime);

            torchLight.color = chargeColour;
        }
    }
}
