/*
 * Each frame, colors the material black with alpha 0.7 when the lamp points straight at this
 * object, rising toward 1 as the object leaves the beam, following 1 minus the cubed dot product.
 */
using UnityEngine;

namespace brivatia
{
    public class DynamicShadowHole : MonoBehaviour
    {
        [SerializeField] Transform lampTorch;
        [SerializeField] Renderer rend;
        

        void Update()
        {
            float dot = Vector3.Dot(lampTorch.forward, (transform.position - lampTorch.position).normalized);
            dot = Mathf.Clamp01(dot);
            rend.material.color = new Color(0, 0, 0, Mathf.Lerp(0.7f, 1f, 1 - dot * dot * dot));
        }
    }
}
