using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

[VFXBinder("Transform/AttractionPoint")]
public class VFXGraph_AttractionPoint : VFXBinderBase
{
    [VFXPropertyBinding("System.Single")]
    public ExposedProperty AttractPointVector;

    public Transform target;

    public override bool IsValid(VisualEffect component)
    {
        // The binding is active only while target is set and the graph exposes a Vector3 with that
        // name.
        return target != null && component.HasVector3(AttractPointVector);
    }

    public override void UpdateBinding(VisualEffect component)
    {
        // Sends the target's world position.
        component.SetVector3(AttractPointVector, target.position);
    }

}
