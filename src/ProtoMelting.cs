/*
 * Gathers each distinct shared material under parent that uses meltingShader once, in Start.
 * SetMeltedAmount then sets the float property named by meltVariable on all of them, and OnDestroy
 * resets it to zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProtoMelting : MonoBehaviour
{
    [SerializeField] Transform parent;
    [SerializeField] Shader meltingShader;
    [SerializeField] string meltVariable = "_MeltAmount";
    List<Material> materials = new List<Material>();

    void Start()
    {
        Renderer[] renderers = parent.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            // Shared materials are changed, so every renderer using them is affected, not only the
            // renderers under parent.
            foreach (var material in renderer.sharedMaterials)
            {
                if (material.shader == meltingShader && !materials.Contains(material))
                {
                    materials.Add(material);
                }
            }
        }
    }

    public void SetMeltedAmount(float amount)
    {
        foreach (var material in materials)
        {
            material.SetFloat(meltVariable, amount);
        }
    }

    void OnDestroy()
    {
        foreach (var material in materials)
        {
            material.SetFloat(meltVariable, 0f);
        }
    }
}
