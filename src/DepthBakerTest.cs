/*
 * Each frame, in edit mode too, puts the DepthBaker's depth texture into this object's
 * _BaseColorMap once both components and the texture exist.
 */
using UnityEngine;

[ExecuteAlways]
public class DepthBakerTest : MonoBehaviour
{
    void Update()
    {
        var rdr = GetComponent<MeshRenderer>();
        var baker = GetComponent<Brivatia.DepthBaker>();
        if (!baker || !rdr)
        {
            return;
        }

        if (!baker.depthTexture)
        {
            return;
        }

        // Using material rather than sharedMaterial gives this renderer its own material instance.
        rdr.material.SetTexture("_BaseColorMap", baker.depthTexture);
    }
}
