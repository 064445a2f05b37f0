/*
 * Each frame, casts a melt spotlight into the environmental sediment that matches this Light's
 * position, facing, range and cone.
 */
using UnityEngine;
using Brivatia;
using Unity.Mathematics;

public class FixedChargeLight : MonoBehaviour
{
    public bool disableGlow;

    private Light chargeLight;

    // Start is called before the first frame update
    void Start()
    {
        chargeLight = GetComponent<Light>();
    }

    // Update is called once per frame
    void Update()
    {
        // Point lights affect all directions, so they use 360 degrees. Any other type falls back
        // to spotAngle.
        var spotAngle = chargeLight.type switch
        {
            LightType.Spot => chargeLight.spotAngle,
            LightType.Point => 360f,
            _ => chargeLight.spotAngle
        };

        EnvironmentalSedimentSystem.CastSpotlight(
           transform.position,
           transform.forward,
           chargeLight.range,
           spotAngle,
           action: EnvironmentalSedimentSystem.Action.Melt,
           disableGlow: disableGlow,
           showVolume: false);
    }
}
