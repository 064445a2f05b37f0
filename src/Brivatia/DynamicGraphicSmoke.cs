/*
 * Pushes inspector-set colours, light direction, wind, texture tiling and speed into the
 * renderer's MaterialPropertyBlock whenever the component is validated or enabled, so objects can
 * differ without separate materials. With cloneMesh on, CloneMesh copies the source mesh's
 * vertices, first UV set and submesh 0 indices into a dynamic mesh, and OnEnable puts that copy on
 * the MeshFilter. UpdateProperties then widens the copy's bounds with wind strength so deformed
 * smoke is not culled. The renderer, MeshFilter and source mesh are looked up lazily and cached.
 */
using UnityEngine;

namespace brivatia
{
    public class DynamicGraphicSmoke : MonoBehaviour
    {
        // !!!! IF YOU'RE MISSING OUT ON SHADERGRAPH PROPERTIES ADD THEM MANUALLY IN THE PROPERTY BLOCK !!!!

        [SerializeField] private Color lightColor = Color.red;
        [SerializeField] private Color shadowColor = Color.blue;
        [SerializeField] private float softParticle = 5;
        [SerializeField] private float alphaFinal = 1;

        [Header("LightDirection")]
        [SerializeField][Range(0f, 1f)] private float lightDirection = 0.5f;
        [Header("Wind")]
        [SerializeField] private float windDeformationDir;
        [Header("Texture")]
        [SerializeField] private Vector4 Tile_Speed = new Vector4(0.5f,0.75f,-0.5f,-0.6f);
        [SerializeField] private float speedFinal = 0.05f;

        private MeshFilter fogMeshFilter;
        /// <summary>
        /// Finds the MeshFilter on first use and caches it; if there is none, the lookup repeats on
        /// each access.
        /// </summary>
        private MeshFilter FogMeshFilter 
        {
            get{
                if (fogMeshFilter == null)
                    fogMeshFilter = GetComponent<MeshFilter>();
                return fogMeshFilter;
            }
        }

        private Mesh originalMesh;
        /// <summary>
        /// Caches the MeshFilter's sharedMesh on first read, so later swaps of sharedMesh do not
        /// change what this returns.
        /// </summary>
        private Mesh OriginalMesh 
        {
            get{
                if (originalMesh == null)
                    originalMesh = FogMeshFilter.sharedMesh;
                return originalMesh;
            }
        }

        [Tooltip("Clone mesh to update bounds - used to avoid culling issues")] public bool cloneMesh = false;
        /// <summary>
        /// Dynamic copy built by CloneMesh; it stays null while cloneMesh is off, which also turns
        /// off the bounds widening.
        /// </summary>
        [HideInInspector] public Mesh meshInstance;
        public bool showBounds = false;
        private Renderer graphicSmokeRenderer;
        private Renderer GraphicSmokeRenderer
        {
            get
            {
                if (graphicSmokeRenderer == null)
                {
                    graphicSmokeRenderer = GetComponent<Renderer>();
                }
                return graphicSmokeRenderer;
            }
        }

        private void OnValidate()
        {
            UpdateProperties();
            // UpdateProperties runs before CloneMesh here, so a copy created by this call keeps
            // its recalculated bounds until the next validate or enable widens them.
            CloneMesh();
        }

        private void OnEnable()
        {
            UpdateProperties();
            CloneMesh();
            if (cloneMesh)
            {
                // Only OnEnable swaps the copy onto the MeshFilter; CloneMesh has already read and
                // cached OriginalMesh, so the cached source stays the earlier shared mesh.
                FogMeshFilter.sharedMesh = meshInstance;
            }
        }

        void CloneMesh()
        {
            if (cloneMesh)
            {
                // Rebuilds when no copy exists or its vertex count differs from the source's; an
                // equal count keeps the existing copy even if other mesh data differ.
                if (meshInstance == null || (meshInstance != null && meshInstance.vertexCount != OriginalMesh.vertexCount))
                {
                    if (OriginalMesh != null)
                    {
                        meshInstance = new Mesh();
                        meshInstance.name = OriginalMesh.name + "_Instance";
                        meshInstance.MarkDynamic();
                        // The read-only snapshot must be disposed after use, which happens at the
                        // end of this block together with the three native buffers.
                        Mesh.MeshDataArray originalMeshData = Mesh.AcquireReadOnlyMeshData(OriginalMesh);
                        Mesh.MeshData originalMeshData0 = originalMeshData[0];
                     
                        var vertexCount = OriginalMesh.vertexCount;
                        var vertexBuffer = new Unity.Collections.NativeArray<Vector3>(vertexCount, Unity.Collections.Allocator.TempJob);
                        var uvBuffer = new Unity.Collections.NativeArray<Vector2>(vertexCount, Unity.Collections.Allocator.TempJob);
                        var indexBuffer = new Unity.Collections.NativeArray<ushort>(OriginalMesh.triangles.Length, Unity.Collections.Allocator.TempJob);
                        originalMeshData0.GetVertices(vertexBuffer);
                        originalMeshData0.GetUVs(0, uvBuffer);
                        originalMeshData0.GetIndices(indexBuffer, 0);
                        meshInstance.SetVertices(vertexBuffer);
                        meshInstance.SetUVs(0, uvBuffer);
                        meshInstance.SetIndices(indexBuffer, MeshTopology.Triangles, 0);
                        // Only positions, the first UV set and indices are copied, so normals are
                        // rebuilt and bounds recomputed from the copied positions.
                        meshInstance.RecalculateNormals();
                        meshInstance.RecalculateBounds();

                        vertexBuffer.Dispose();
                        uvBuffer.Dispose();
                        indexBuffer.Dispose();
                        originalMeshData.Dispose();
                    }
                }
            }
        }

        private void UpdateProperties()
        {
            // Starting from the renderer's current block keeps any property not set below, instead
            // of clearing it on SetPropertyBlock.
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

            GraphicSmokeRenderer.GetPropertyBlock(materialPropertyBlock);
            // Keys are the shader's property reference names and must match exactly; an unmatched
            // key is stored but has no effect on the shader.
            materialPropertyBlock.SetColor("Color_296A69A4", lightColor);
            materialPropertyBlock.SetColor("Color_F571326E", shadowColor);
            materialPropertyBlock.SetFloat("Vector1_A9D77035", softParticle);
            materialPropertyBlock.SetFloat("Vector1_AA1D9423", alphaFinal);
            materialPropertyBlock.SetFloat("Vector1_29EEC078", lightDirection);
            materialPropertyBlock.SetFloat("Vector1_637FFA08", windDeformationDir);
            materialPropertyBlock.SetVector("Vector4_1D0943F8", Tile_Speed);
            materialPropertyBlock.SetFloat("Vector1_4BA1EAAC", speedFinal);

            GraphicSmokeRenderer.SetPropertyBlock(materialPropertyBlock);

            if (meshInstance != null)
            {
                // Bounds grow with the wind strength so the deformed smoke is not culled. Example:
                // size 1 with wind 0.5 gives 1 * 2 * 0.5 = 1; weaker wind keeps the bounds at the
                // mesh's own size.
                meshInstance.bounds = new Bounds(OriginalMesh.bounds.center, OriginalMesh.bounds.size * Mathf.Max(1f, 2 * Mathf.Abs(windDeformationDir)));
            }
        }

        /// <summary>
        /// With showBounds on, draws the renderer's world bounds, which reflect the widened mesh
        /// bounds when a copy is in use.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (showBounds)
            {
                Gizmos.DrawWireCube(GraphicSmokeRenderer.bounds.center, GraphicSmokeRenderer.bounds.size);
            }
        }

    }
}
