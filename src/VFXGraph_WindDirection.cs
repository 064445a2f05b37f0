using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

[VFXBinder("Transform/WindDir")]
public class VFXGraph_WindDirection : VFXBinderBase
{
    [VFXPropertyBinding("UnityEngine.Vector3")]
    public ExposedProperty windDir;

    /// <summary>
    /// The ID is looked up once per instance, not on every update.
    /// </summary>
    int windDirectionID = Shader.PropertyToID("WindDirection");

    public override bool IsValid(VisualEffect component)
    {
        return windDir != null && component.HasVector3(windDir);
    }

    public override void UpdateBinding(VisualEffect component)
    {
        // The global WindDirection is negated, so the graph receives the opposite vector.
        component.SetVector3(windDir, -Shader.GetGlobalVector(windDirectionID));
    }
}
