/*
 * Every frame, including in edit mode, publishes this object's position (xyz) and radius (w) as a
 * global shader vector, and sets a global enabled flag to 1.
 */
using UnityEngine;
using Unity.Mathematics;

[ExecuteAlways]
public class PuddleJohnInteractor : MonoBehaviour
{
    public float radius = 1.0f;

    void Update()
    {
        Shader.SetGlobalVector("_GLOBAL_PuddleJohnInteractor", (Vector4)new float4(transform.position, radius));
        Shader.SetGlobalInt("_GLOBAL_PuddleJohnInteractor_Enabled", 1);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
