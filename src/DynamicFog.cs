/*
 * Drives a fog shader on this object's renderer by writing inspector values into a
 * MaterialPropertyBlock, so per-object settings don't change the shared material. Properties are
 * pushed on enable, on every inspector change, and each frame while UpdateInRuntime is set. With
 * cloneMesh on, it copies the MeshFilter's mesh into meshInstance and assigns that copy on enable.
 * UpdateProperties then widens the copy's bounds in X and Z by the larger of upperScale and
 * lowerScale, so culling uses the enlarged size. The mesh filter, the renderer and the original
 * mesh are each fetched on first use and cached.
 */
using UnityEngine;

public class DynamicFog : MonoBehaviour
{
    Material mat;

    /// <summary>
    /// Holds the copy made by CloneMesh. It is public so Unity keeps the reference, and hidden from
    /// the inspector.
    /// </summary>
    [HideInInspector]
    public Mesh meshInstance;

    private MeshFilter fogMeshFilter;

    /// <summary>
    /// Cached from the filter's sharedMesh on first read. Once cached, later assigning the clone to
    /// sharedMesh does not change it.
    /// </summary>
    private Mesh originalMesh;

    private Renderer fogRenderer;

    public Color color;

    [Header("Mask")]
    [Range(0, 1)]
    [SerializeField]
    int graphicStyleRealistic_Flat;

    [SerializeField]
    float softParticle = 5.0f;

    [Range(0, 1)]
    [SerializeField]
    int _2D_3D;

    [Header("Mesh")]
    [SerializeField]
    float upperScale = 1.0f;

    [SerializeField]
    float lowerScale = 1.0f;

    [Range(0, 2)]
    [SerializeField]
    float maskPositionY = 1f;

    [Header("Mask - Realistic")]
    [SerializeField]
    float maskPower = 10f;

    [Range(0, 2)]
    [SerializeField]
    float maskShape = 1f;

    [SerializeField]
    float fresnelPower3D = 1f;

    [SerializeField]
    float fresnelMultiplier3D = 1f;

    [Header("Noise")]
    [Range(0, 1)]
    [SerializeField]
    float noiseAmount = 0;

    [SerializeField]
    Vector4 noiseTile = new Vector4(0.5f, 1, 0, 0);

    [SerializeField]
    float panSpeed = 0.5f;

    [Range(-1, 1)]
    [SerializeField]
    float xDirection = 0.1f;

    [Range(-1, 1)]
    [SerializeField]
    float yDirection = 0.1f;

    [Header("Camera Fade")]
    [SerializeField]
    float camFadeOffset = 1f;

    [SerializeField]
    float camFadeRange = 0.1f;

    private void Update()
    {
        if (UpdateInRuntime)
            UpdateProperties();
    }

    private void OnValidate()
    {
        // Properties run first, so an existing clone gets its widened bounds. A clone created just
        // below keeps the bounds from RecalculateBounds until the next UpdateProperties.
        UpdateProperties();
        CloneMesh();
    }

    private void OnEnable()
    {
        UpdateProperties();

        // Points the filter at the clone so the widened bounds are what the renderer culls
        // against.
        if (cloneMesh)
            FogMeshFilter.sharedMesh = meshInstance;
    }

    void CloneMesh()
    {

        if (cloneMesh)
        {
            // Rebuilds when there is no clone yet, or when the original mesh now has a different
            // vertex count than the copy.
            if (meshInstance == null || (meshInstance != null && meshInstance.vertexCount != OriginalMesh.vertexCount))
            {
                if (OriginalMesh != null)
                {
                    // Clone mesh (and clone bounds)
                    meshInstance = new Mesh();
                    meshInstance.name = OriginalMesh.name + "_Instance";
                    meshInstance.MarkDynamic();

                    // Read-only mesh data gives access to the vertex streams. It is disposed after
                    // copying. The native arrays use TempJob allocation and are freed by the using
                    // blocks.
                    var mda = Mesh.AcquireReadOnlyMeshData(OriginalMesh);
                    var md = mda[0];
                    var ovc = OriginalMesh.vertexCount;
                    using (var vertices = new Unity.Collections.NativeArray<Vector3>(ovc, Unity.Collections.Allocator.TempJob))
                    using (var normals = new Unity.Collections.NativeArray<Vector2>(ovc, Unity.Collections.Allocator.TempJob))
                    using (var indices = new Unity.Collections.NativeArray<ushort>(OriginalMesh.triangles.Length, Unity.Collections.Allocator.TempJob))
                    {
                        md.GetVertices(vertices);
                        // Copies UV channel 0 as two-component values alongside positions. Only
                        // submesh 0's indices are read, as 16-bit values.
                        md.GetUVs(0, normals);
                        md.GetIndices(indices, 0);
                        meshInstance.SetVertices(vertices);
                        meshInstance.SetUVs(0, normals);
                        meshInstance.SetIndices(indices, MeshTopology.Triangles, 0);
                    }
                    mda.Dispose();

                    // Fix normals and bounds
                    meshInstance.RecalculateNormals();
                    meshInstance.RecalculateBounds();
                }
            }
        }
    }

    void UpdateProperties()
    {

        MaterialPropertyBlock mpb = new MaterialPropertyBlock();

        // Reads the existing block first so any keys it already holds and this method doesn't set
        // are kept.
        FogRenderer.GetPropertyBlock(mpb);

        //custom shader input parameters
        mpb.SetInt("_GraphicStyle", graphicStyleRealistic_Flat);
        mpb.SetColor("_Color", color);
        mpb.SetFloat("_SoftParticle", softParticle);

        mpb.SetFloat("_UpperScale", upperScale);
        mpb.SetFloat("_LowerScale", lowerScale);
        mpb.SetFloat("_MaskPower", maskPower);
        mpb.SetFloat("_MaskShape", maskShape);
        mpb.SetFloat("_MaskPosition", maskPositionY);

        mpb.SetInt("_Fresnel", _2D_3D);
        mpb.SetFloat("_FresnelPower", fresnelPower3D);
        mpb.SetFloat("_FresnelMultiplier", fresnelMultiplier3D);

        mpb.SetFloat("_NoisePower", noiseAmount);
        mpb.SetVector("_NoiseTile", noiseTile);
        mpb.SetFloat("_PanSpeed", panSpeed);

        // Packs the pan direction as (y, x, y, x).
        mpb.SetVector("_SpeedDir", new Vector4(yDirection, xDirection, yDirection, xDirection));

        mpb.SetFloat("_CameraFadeOffset", camFadeOffset);
        mpb.SetFloat("_CameraFadeRange", camFadeRange);

        FogRenderer.SetPropertyBlock(mpb);

        // Example: original size (2, 1, 4) with upperScale 1.5 and lowerScale 3 gives (6, 1, 12)
        // around the same centre. Y is never scaled.
        if (meshInstance != null && OriginalMesh != null)
            meshInstance.bounds = new Bounds(OriginalMesh.bounds.center, new Vector3(OriginalMesh.bounds.size.x * Mathf.Max(upperScale, lowerScale), OriginalMesh.bounds.size.y, OriginalMesh.bounds.size.z * Mathf.Max(upperScale, lowerScale)));
    }

    private MeshFilter FogMeshFilter
    {
        get
        {
            if (fogMeshFilter == null)
                fogMeshFilter = GetComponent<MeshFilter>();

            return fogMeshFilter;
        }
    }

    private Mesh OriginalMesh
    {
        get
        {
            if (originalMesh == null)
                originalMesh = FogMeshFilter.sharedMesh;

            return originalMesh;
        }
    }

    private Renderer FogRenderer
    {
        get
        {
            if (fogRenderer == null)
                fogRenderer = GetComponent<Renderer>();

            return fogRenderer;
        }
    }
    public bool UpdateInRuntime;
    
    [Tooltip("Clone mesh to update bounds - used to avoid culling issues")]
    public bool cloneMesh = false;

    public bool showBounds;

    private void OnDrawGizmos()
    {
        if (showBounds)
            Gizmos.DrawWireCube(FogRenderer.bounds.center, fogRenderer.bounds.size);
    }
}
