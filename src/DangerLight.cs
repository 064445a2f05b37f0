using Brivatia;
using UnityEngine;

public class DangerLight : MonoBehaviour
{
    public Vector3  localPositionOffset;
    [ColorUsage(hdr: false, showAlpha: true)]
    public Color    dangerColor = Color.red;
    [ColorUsage(hdr: false, showAlpha: true)]
    public Color    safeColor = Color.white;

    private MeshRenderer    meshRenderer;
    private Material        sharedMat;

    private void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        // Bad coupling with sediment webs! should go via environmental sediment system (to abstract away the sediment web implementation)
        var fill = SedimentWebSystem.QueryWebFill(transform.position + transform.TransformDirection(localPositionOffset));

        // Accessing .material gives this renderer its own material instance, so the colour change
        // affects only this light.
        meshRenderer.material.SetColor("_EmissiveColor", Color.Lerp(safeColor, dangerColor, fill));
    }
}
