using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

[VFXBinder("Transform/PlayerPos")]
public class VFXGraph_FindPlayerPosition : VFXBinderBase
{
    [VFXPropertyBinding("System.Single")]
    public ExposedProperty playerPos;

    public Transform target;
    GameObject playerObj;
    public override bool IsValid(VisualEffect component)
    {
        // Searches by name on every validity check; if no object has that name, the binding stays
        // inactive.
        playerObj = GameObject.Find("ent_pc_john");
        if(playerObj == null)
        {
            return false;
        }
        // Overwrites any target assigned in the inspector.
        target = playerObj.GetComponent<Transform>();
        return target != null && component.HasVector3(playerPos);
    }

    public override void UpdateBinding(VisualEffect component)
    {
        component.SetVector3(playerPos, target.position);
    }
}
