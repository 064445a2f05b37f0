/*
 * Writes the world positions of two transforms into a renderer's material property block as
 * gradient endpoints, and optionally an eye size multiplier. It does this on enable, every frame
 * and on Inspector edits. It reads the existing block first, so other per-renderer values already
 * on it are kept.
 */
using UnityEngine;

public class SetShaderGradient : MonoBehaviour
{
    public Renderer renderWithMaterialGradient;
    Material mat;
    public Transform gradientStartPoint;
    public Transform gradientEndPoint;
    public bool setEyeSizeMultiplier;
    public float eyeSizeMultiplier = 1.0f;

    // Start is called before the first frame update
    void Start()
    {
        if (renderWithMaterialGradient == null)
            renderWithMaterialGradient = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        UpdateProperties();
    }

    Renderer RenderWithMaterialGradient
    {
        get
        {
            // The lazy lookup lets OnValidate and OnEnable work before Start has filled the field.
            if (renderWithMaterialGradient == null)
            {
                renderWithMaterialGradient = GetComponent<Renderer>();
            }
            return renderWithMaterialGradient;
        }
    }
    void OnValidate()
    {
        UpdateProperties();
    }

    void OnEnable()
    {
        UpdateProperties();
    }

    void UpdateProperties()
    {
        var block = new MaterialPropertyBlock();
        RenderWithMaterialGradient.GetPropertyBlock(block);
        block.SetVector("_GradientBasePoint", gradientStartPoint.position);
        block.SetVector("_GradientEndPoint", gradientEndPoint.position);

        if (setEyeSizeMultiplier)
            block.SetFloat("_EyeSizeMultiplier", eyeSizeMultiplier);

        RenderWithMaterialGradient.SetPropertyBlock(block);
    }

}
