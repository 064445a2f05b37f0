using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

[VFXBinder("Rendering/DepthCapture")]
public class VFXGraph_DepthCapture : VFXBinderBase
{
    [VFXPropertyBinding("Texture2D")]
    public ExposedProperty depthTextureProperty;

    public Brivatia.DepthBaker target;

    public override bool IsValid(VisualEffect component)
    {
        // The binding is active only while target is set and the graph exposes that texture
        // property.
        return target != null && component.HasTexture(depthTextureProperty);
    }

    public override void UpdateBinding(VisualEffect component)
    {
        // Pushes the target's current depthTexture on every update.
        component.SetTexture(depthTextureProperty, target.depthTexture);
    }

}
