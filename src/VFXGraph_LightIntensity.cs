using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;
using UnityEngine.Rendering.HighDefinition;

[VFXBinder("Light/Intensity")]

public class VFXGraph_LightIntensity : VFXBinderBase
{
    [VFXPropertyBinding("System.Single")]
    public ExposedProperty IntensityMultiplier = "IntensityMultiplier";

    public HDAdditionalLightData target;

    public override bool IsValid(VisualEffect component)
    {
        return target != null && component.HasFloat(IntensityMultiplier);
    }

    public override void UpdateBinding(VisualEffect component)
    {
        // Sends the dimmer, not the intensity, so a flicker written to lightDimmer, as
        // LightManager does, reaches the graph.
        component.SetFloat(IntensityMultiplier, target.lightDimmer);
    }
}
