/*
 * Scatters points over surfaces and draws InstanceMesh once per point with GPU instancing.
 * ProjectPointsToTerrain casts a ray down from each point, moves it onto the hit surface and
 * stores the surface normal and, if asked, an aligned rotation. It then releases the GPU buffers.
 * Update rebuilds those buffers from the point lists on the next frame and issues one indirect
 * instanced draw. OnDestroy releases the buffers.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshCollider))]
[ExecuteInEditMode]
public class GrassPatchGenerator : MonoBehaviour {

    public Vector3[] VertPositions;
    public float scale = 1f;
    [HideInInspector]
    public List<Vector3> normals = new List<Vector3>();
    [HideInInspector]
    public List<Vector4> rotations = new List<Vector4>();
    [SerializeField]
    private List<Vector3> debugPoints;
    [SerializeField]
    private List<Vector3> scatterData;

    [SerializeField]
    public int scatterCount;
    [SerializeField]
    public float maxScale;
    [SerializeField]
    public float minScale;
    [SerializeField]
    private float randomMinMax;

    [SerializeField]
    public bool scatterPoints;
    [SerializeField]
    public bool projectPoints;
    public bool doInstance;
    public bool CastShadows;
    public bool alignToSurfaceNormal;


    private Vector3[] Vertices;
    private int[] Triangles;
    private Mesh debugMesh;
    private MeshRenderer meshRend;

    public float gizmoScale;
    public float projectionInset;
    public float projectionInsetRandom;

    /// <summary>
    /// Creates a fresh named mesh for the MeshFilter and keeps a reference to it in debugMesh.
    /// </summary>
    void Awake ()
    {
        Mesh mesh = new Mesh();
        mesh.name = gameObject.name + ".GrassPatchGenerator.mesh";
        GetComponent<MeshFilter>().mesh = mesh;

        mesh.vertices = Vertices;
        mesh.triangles = Triangles;

        debugMesh = mesh;
    }

    void OnDestroy()
    {
        DiscardBuffers();

        MaterialRuntimeProperties = null;
    }


    void Update()
    {
        // Created lazily because OnDestroy sets it to null.
        if (MaterialRuntimeProperties == null)
        {
            MaterialRuntimeProperties = new MaterialPropertyBlock();
        }
        
        // Render
        if (debugPoints != null && InstanceMaterial != null && InstanceMesh != null)
        {
            // A null position buffer marks the data as stale, so buffers are rebuilt only after
            // being discarded and only when there are points.
            if(positionBuffer == null && debugPoints.Count > 0)
            {
                UpdateBuffers();
            }

            // Draws only once the args buffer exists. Shadows are cast if CastShadows is set,
            // shadows are always received, and light probes are blended.
            if (argsBuffer != null)
                Graphics.DrawMeshInstancedIndirect(InstanceMesh, 0, InstanceMaterial, currentBounds, argsBuffer, 0, MaterialRuntimeProperties, (CastShadows) ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off, true, 0, null, UnityEngine.Rendering.LightProbeUsage.BlendProbes, null);
        }
    }

    void OnValidate()
    {
        // Picks a new random value in [minScale, maxScale] whenever inspector values change.
        randomMinMax = Random.Range(minScale, maxScale);
    }

    private int InstanceCount;
    public Mesh InstanceMesh;
    public Material InstanceMaterial;
    private MaterialPropertyBlock MaterialRuntimeProperties;
    private ComputeBuffer positionBuffer;
    private ComputeBuffer normalBuffer;
    private ComputeBuffer rotationBuffer;
    private ComputeBuffer argsBuffer;
    private uint[] args = new uint[5] { 0, 0, 0, 0, 0 };
    private Bounds currentBounds;

    /// <summary>
    /// Packs each point into GPU buffers bound by name on the property block, then fills the
    /// indirect-args buffer and the culling bounds.
    /// </summary>
    void UpdateBuffers()
    {
        DiscardBuffers();

        InstanceCount = debugPoints.Count;
        if(InstanceCount <= 0)
        {
            return;
        }

        // Starts the bounds as a unit box at the first point; each point is then added to it.
        currentBounds = new Bounds(debugPoints[0], Vector3.one);

        // The strides are 16 bytes for four floats (position plus a scale) or a quaternion, and 12
        // bytes for a normal.
        positionBuffer = new ComputeBuffer(InstanceCount, 16);
        normalBuffer = new ComputeBuffer(InstanceCount, 12);
        rotationBuffer = new ComputeBuffer(InstanceCount, 16);

        Vector4[] positionData = new Vector4[InstanceCount];

        for (int i = 0; i < InstanceCount; i++)
        {
            currentBounds.Encapsulate(debugPoints[i]);
            // The w component carries scatterData[i].x, so scatterData needs at least as many
            // entries as debugPoints.
            Vector4 data = new Vector4(debugPoints[i].x, debugPoints[i].y, debugPoints[i].z, scatterData[i].x);
            positionData[i] = data;
        }

        positionBuffer.SetData(positionData);
        // The normals and rotations lists are expected to hold one entry per point to fill these
        // buffers.
        normalBuffer.SetData(normals);
        rotationBuffer.SetData(rotations);
        MaterialRuntimeProperties.SetBuffer("positionBuffer", positionBuffer);
        MaterialRuntimeProperties.SetBuffer("normalBuffer", normalBuffer);
        MaterialRuntimeProperties.SetBuffer("rotationBuffer", rotationBuffer);

        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        if (InstanceMesh != null)
        {
            // The args are index count, instance count, index start and base vertex for submesh 0;
            // the fifth (start instance) stays 0.
            args[0] = InstanceMesh.GetIndexCount(0);
            args[1] = (uint)InstanceCount;
            args[2] = InstanceMesh.GetIndexStart(0);
            args[3] = InstanceMesh.GetBaseVertex(0);
        }
        else
        {
            args[0] = args[1] = args[2] = args[3] = 0;
        }

        argsBuffer.SetData(args);

        // Grows the bounds' size by 5 (2.5 on each side), so instances near the edge are not
        // culled.
        currentBounds.Expand(5f);
    }

    /// <summary>
    /// Releases each buffer and nulls it; the null position buffer is what tells Update to rebuild.
    /// </summary>
    void DiscardBuffers()
    {
        if (positionBuffer != null)
        {
            positionBuffer.Release();
        }
        positionBuffer = null;

        if (normalBuffer != null)
        {
            normalBuffer.Release();
        }
        normalBuffer = null;

        if (rotationBuffer != null)
        {
            rotationBuffer.Release();
        }
        rotationBuffer = null;

        if (argsBuffer != null)
        {
            argsBuffer.Release();
        }
        argsBuffer = null;
    }


    public void ProjectPointsToTerrain ()
    {

        // The ray starts half a unit above each point in world Y, while the cast direction is the
        // object's local down.
        Vector3 overhead = new Vector3(0, 0.5f, 0);
        print("Project");

        // Walks scatterCount entries, so debugPoints, normals and rotations all need at least that
        // many.
        for (int i = 0; i < scatterCount; i++)
        {
            Vector3 startPos = debugPoints[i];

            // Cast a ray straight down
            if (Physics.Raycast(startPos + overhead, transform.TransformDirection(-Vector3.up), out RaycastHit hit, 500))
            {

                // The random inset only lengthens the debug line; the stored point uses the fixed
                // projectionInset.
                float projVal = hit.distance + projectionInset;

                if(projectionInsetRandom > 0)
                {
                    projVal += Random.Range(0f, projectionInsetRandom);
                }

                Debug.DrawLine(startPos, startPos + (transform.TransformDirection(-Vector3.up) * projVal));
                // Moves the point onto the hit surface, then projectionInset further along the
                // inverted normal, into the surface.
                debugPoints[i] = hit.point - (hit.normal * projectionInset);

                normals[i] = hit.normal.normalized;

                if (alignToSurfaceNormal)
                {
                    Quaternion rot = Quaternion.FromToRotation(Vector3.up, hit.normal.normalized);
                    rotations[i] = new Vector4(rot.x, rot.y, rot.z, rot.w);
                }
            }
            else
            {
                print("Could not find target " + i + " " + hit.distance);
            }
        }

        // Discards the buffers so the next Update uploads the projected points.
        DiscardBuffers();
    }
}
