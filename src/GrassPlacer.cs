/*
 * Keeps a list of placed grass instances and renders them with GPU indirect instancing, in edit
 * mode as well as play mode. Each instance lives in parallel lists of world position plus scale,
 * local position plus scale, normal, rotation and texcoord, all sharing one index, and the local
 * list is what UpdateBuffers turns back into world space. AddPosition, SetScale, SetRotation and
 * RemovePosition edit the lists and call UpdateBuffers. Update draws each frame and rebuilds again
 * when the transform moves, turns or scales. The static helpers interpolate a normal or texcoord
 * at a raycast hit so callers can feed AddPosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using brivatia;

[ExecuteInEditMode]
public class GrassPlacer : MonoBehaviour
{
    /// <summary>
    /// World-space xyz with the instance scale in w; UpdateBuffers overwrites it from the local
    /// list, so edits made only here don't survive a rebuild.
    /// </summary>
    [HideInInspector] public List<Vector4> spawnPositions = new List<Vector4>();
    [HideInInspector] public List<Vector3> normals = new List<Vector3>();
    /// <summary>
    /// Quaternions stored as xyzw; they reach the shader unchanged unless inheritRotation applies
    /// the transform's rotation.
    /// </summary>
    [HideInInspector] public List<Vector4> rotations = new List<Vector4>();
    [HideInInspector] public List<Vector2> texcoords = new List<Vector2>();
    /// <summary>
    /// Indirect draw arguments: index count, instance count, start index, base vertex and start
    /// instance; the last slot stays zero.
    /// </summary>
    private uint[] args = new uint[5] { 0, 0, 0, 0, 0 };

    public LayerMask layerMask;
    public bool individualPlacementMode = false;

    [HideInInspector] public float maxScale;
    [HideInInspector] public float minScale;

    public bool castShadows;

    /// <summary>
    /// Distance in world units that AddPosition pushes each new point back along its normal.
    /// </summary>
    public float insetAmount = 0f;
    public float reprojectionHeight = 0.5f;

    public bool alignToSurfaceNormal = false;

    public Mesh instanceMesh;
    public Material instanceMaterial;

    /// <summary>
    /// Range of the random yaw, in degrees, given to each new instance.
    /// </summary>
    [HideInInspector] public float minYRotation;
    [HideInInspector] public float maxYRotation;

    /// <summary>
    /// Added to rendered positions and bounds only; the stored world positions never include it.
    /// </summary>
    public Vector3 globalOffset;

    /// <summary>
    /// When set, the transform's rotation is applied to the instance rotations sent to the shader.
    /// </summary>
    public bool inheritRotation = false;

    /// <summary>
    /// When set, instance scale is multiplied by the x component of the transform's local scale.
    /// </summary>
    public bool inheritScale = false;

    /// <summary>
    /// Snapshots of the transform that Update compares against to notice movement, rotation or
    /// scaling.
    /// </summary>
    Vector3 lastTransformPosition;

    Vector3 LastTransformPosition
    {
        get
        {
            return lastTransformPosition;
        }
        set
        {
            lastTransformPosition = value;
        }
    }

    Vector3 lastTransformEulerAngles;
    Vector3 LastTransformEulerAngles
    {
       get
        {
            return lastTransformEulerAngles;
        }
        set
        {
            lastTransformEulerAngles = value;
        }
    }

    Vector3 lastTransformScale;
    Vector3 LastTransformScale
    {
       get
        {
            return lastTransformScale;
        }
        set
        {
            lastTransformScale = value;
        }
    }

    /// <summary>
    /// Carries the buffers to the draw call; created lazily in UpdateBuffers and dropped on disable
    /// or destroy.
    /// </summary>
    MaterialPropertyBlock materialRuntimeProperties;

    /// <summary>
    /// Defaults the placement mask to every layer except the one named BlocksBodyPart_All.
    /// </summary>
    void Reset()
    {
        layerMask = ~LayerMask.GetMask("BlocksBodyPart_All");
    }

    /// <summary>
    /// Releases the GPU buffers; SpawnGrassMeshes rebuilds them when it finds argsBuffer null.
    /// </summary>
    void OnDisable()
    {
        DiscardBuffers();
        materialRuntimeProperties = null;
    }

    void OnDestroy()
    {
        DiscardBuffers();
        materialRuntimeProperties = null;
    }

    /// <summary>
    /// Only position is seeded; the rotation and scale snapshots start at zero, so any non-zero
    /// scale makes the first Update rebuild the buffers.
    /// </summary>
    void Start()
    {
        lastTransformPosition = transform.position;
    }

    /// <summary>
    /// Stores one instance in every list and returns its index, which SetScale, SetRotation and
    /// RemovePosition take. The inset uses the normalized normal, so a normal of (0, 2, 0) with
    /// insetAmount 0.1 lowers the point by exactly 0.1.
    /// </summary>
    public int AddPosition(Vector3 position, Vector3 normal, Vector3 surfaceNormal, float scale, Vector2 texcoord)
    {
        // Apply inset, if it's non-zero
        position -= normal.normalized * insetAmount;

        spawnPositions.Add(new Vector4(position.x, position.y, position.z, scale));
        // The local copy is what later rebuilds read, so it has to stay in step with the world
        // copy.
        Vector3 localPos = transform.InverseTransformPoint(position);
        localSpawnPositions.Add(new Vector4(localPos.x, localPos.y, localPos.z, scale));
        normals.Add(normal);

        // Optionally turns world up onto the surface normal, then spins about the instance's own
        // up axis by a random yaw.
        Quaternion rotation = alignToSurfaceNormal ? Quaternion.FromToRotation(Vector3.up, surfaceNormal.normalized) : Quaternion.identity;
        rotation *= Quaternion.AngleAxis(Random.Range (minYRotation, maxYRotation), Vector3.up);

        rotations.Add (new Vector4 (rotation.x, rotation.y, rotation.z, rotation.w));

        texcoords.Add(texcoord);

        // Each add rebuilds all buffers, so adding many points costs one full rebuild per point.
        UpdateBuffers ();

        return localSpawnPositions.Count - 1;
    }

    /// <summary>
    /// Scale lives in w of both position lists, so both are updated to keep them matching.
    /// </summary>
    public void SetScale(int index, float scale)
    {
        var pos = spawnPositions [index];
        var localPos = localSpawnPositions[index];
        localPos.w = scale;
        pos.w = scale;
        spawnPositions[index] = pos;
        localSpawnPositions [index] = localPos;

        UpdateBuffers();
    }

    /// <summary>
    /// Replaces the stored rotation outright instead of combining it with the old one.
    /// </summary>
    public void SetRotation (int index, Quaternion rot)
    {
        var data = rotations [index];
        data.x = rot.x;
        data.y = rot.y;
        data.z = rot.z;
        data.w = rot.w;
        rotations[index] = data;

        UpdateBuffers();
    }

    public void RemovePosition(int index)
    {
        // Indexes at or past the count are ignored; otherwise the same slot is removed from all
        // five lists to keep them aligned.
        if (spawnPositions.Count > index)
        {
            spawnPositions.RemoveAt(index);
            localSpawnPositions.RemoveAt (index);
            normals.RemoveAt (index);
            rotations.RemoveAt (index);
            texcoords.RemoveAt(index);

            UpdateBuffers ();
        }
    }

    /// <summary>
    /// Positions relative to this transform with scale in w; the source UpdateBuffers reads to
    /// rebuild world positions.
    /// </summary>
    [HideInInspector] public List<Vector4> localSpawnPositions = new List<Vector4>();

    /// <summary>
    /// Draws with the current buffers first, then rebuilds if the transform changed, so the new
    /// placement shows from the next frame.
    /// </summary>
    void Update()
    {
        SpawnGrassMeshes ();

        if( Vector3.Distance (LastTransformPosition, transform.position) > Mathf.Epsilon
            || Vector3.Distance(LastTransformEulerAngles, transform.eulerAngles) > Mathf.Epsilon
            || Vector3.Distance (lastTransformScale, transform.localScale) > Mathf.Epsilon )
        {
            UpdateBuffers();
            LastTransformPosition = transform.position;
            LastTransformEulerAngles = transform.eulerAngles;
            LastTransformScale = transform.localScale;
        }
    }

    public void SpawnGrassMeshes()
    {        
        if (spawnPositions.Count <= 0)
            return;

        if (instanceMaterial != null && instanceMesh != null)
        {
            // Buffers are released on disable, so the first draw afterwards rebuilds them here.
            if (argsBuffer == null)
                UpdateBuffers();
           
            // Draws submesh 0 only; the instance count comes from argsBuffer, and the shader reads
            // per-instance data through the property block.
            Graphics.DrawMeshInstancedIndirect
            (
                instanceMesh,
                0,
                instanceMaterial,
                currentBounds,
                argsBuffer,
                0,
                materialRuntimeProperties,
                castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off,
                true
            );
        }
    }

    /// <summary>
    /// Rebuilds after inspector edits unless UnityUtils.CanValidateObjectNow rejects the object at
    /// this moment.
    /// </summary>
    public void OnValidate()
    {
        if( ! UnityUtils.CanValidateObjectNow( gameObject ) )
        {
            return;
        }

        UpdateBuffers();
    }

    private ComputeBuffer positionBuffer, normalBuffer, rotationBuffer, texcoordBuffer, argsBuffer;
    /// <summary>
    /// World-space box handed to the draw call for culling, also drawn as the selection gizmo.
    /// </summary>
    private Bounds currentBounds;

    /// <summary>
    /// Recomputes world positions from the local list and uploads fresh buffers, releasing the old
    /// ones first. With no instances, mesh or material it returns before touching existing buffers.
    /// </summary>
    public void UpdateBuffers()
    {
        if (spawnPositions.Count <= 0 || instanceMesh == null || instanceMaterial == null )
        {
            return;
        }

        if( materialRuntimeProperties == null )
        {
            materialRuntimeProperties = new MaterialPropertyBlock();
        }

        DiscardBuffers ();

        // Adjust bounds to include global offset
        Vector4 spawnPos0 = transform.TransformPoint (localSpawnPositions [0]);
        spawnPos0.x += globalOffset.x;
        spawnPos0.y += globalOffset.y;
        spawnPos0.z += globalOffset.z;
        // The box starts as a one-unit cube at the first instance, so Encapsulate grows from a
        // real point instead of the origin.
        currentBounds = new Bounds (spawnPos0, Vector3.one);

        int count = localSpawnPositions.Count;
        // Strides are bytes per element: 16 for a Vector4, 12 for a Vector3, 8 for a Vector2.
        positionBuffer = new ComputeBuffer(count, 16);
        normalBuffer = new ComputeBuffer(count, 12);
        rotationBuffer = new ComputeBuffer(count, 16);
        texcoordBuffer = new ComputeBuffer(count, 8);

        var posArray = new Vector4[count];
        var rotArray = new Vector4[count];

        // The other lists are indexed with the same i, so all lists must be as long as the local
        // one.
        for ( int i = 0; i < count; i++)
        {
            var data = localSpawnPositions[i];
            Quaternion rot = new Quaternion (rotations[i].x, rotations[i].y, rotations[i].z, rotations[i].w);

            // Example: stored scale 0.5 with local scale (2, 1, 1) renders at 1.0 when
            // inheritScale is on.
            float transformScale = inheritScale ? data.w * transform.localScale.x : data.w;

            // Transform rotation from local to world
            rot = transform.rotation * rot;           

            // Transform position from local to world
            Vector3 wsPosition = transform.TransformPoint (localSpawnPositions[i]);

            // Update the world spawn position so that the various query/test methods work correctly
            spawnPositions[i] = new Vector4(wsPosition.x, wsPosition.y, wsPosition.z, data.w);

            // From now on, all positions have the offset applied
            wsPosition.x += globalOffset.x;
            wsPosition.y += globalOffset.y;
            wsPosition.z += globalOffset.z;

            // The rendered position carries the offset, with the possibly inherited scale in w.
            data = new Vector4(wsPosition.x, wsPosition.y, wsPosition.z, transformScale);

            posArray[i] = data;
            rotArray[i] = new Vector4(rot.x, rot.y, rot.z, rot.w);

            // Calculate mega bounds box to encapsulate all mesh instances
            Bounds bounds = new Bounds (posArray[i], instanceMesh.bounds.size * posArray[i].w);
            // Each instance adds a box of the mesh's bounds size times its scale; a 1×2×1 mesh at
            // scale 0.5 adds a 0.5×1×0.5 box around its position.
            currentBounds.Encapsulate (bounds);
        }
        
        positionBuffer.SetData(posArray);
        // Normals are uploaded as stored, without the transform or offset.
        normalBuffer.SetData(normals);

        // Without inheritRotation the shader gets the stored rotations, so turning the object
        // moves instances around its pivot without turning them.
        if( inheritRotation )
        {
            rotationBuffer.SetData (rotArray);
        }
        else
        {
            rotationBuffer.SetData (rotations);
        }

        texcoordBuffer.SetData (texcoords);

        // These names must match the buffer names the instance material's shader reads.
        materialRuntimeProperties.SetBuffer("positionBuffer", positionBuffer);
        materialRuntimeProperties.SetBuffer("normalBuffer", normalBuffer);
        materialRuntimeProperties.SetBuffer("rotationBuffer", rotationBuffer);
        materialRuntimeProperties.SetBuffer("texcoordBuffer", texcoordBuffer);

        // A single element holding all five uints, flagged for indirect arguments.
        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        if (instanceMesh != null)
        {
            args[0] = instanceMesh.GetIndexCount(0);
            args[1] = (uint)count;
            args[2] = instanceMesh.GetIndexStart(0);
            args[3] = instanceMesh.GetBaseVertex(0);
        }
        else
        {
            args[0] = args[1] = args[2] = args[3] = 0;
        }
        argsBuffer.SetData(args);

        // NOTE: This is sort of a hack to solve culling issues in our environment at the moment. It will not suit all scenes
        // and will likely need to be revisited/improved (maybe even pulling in shader-based culling).
        currentBounds.Expand( 2f);
    }

    /// <summary>
    /// Empties every list and releases the buffers; the next AddPosition starts again at index 0.
    /// </summary>
    public void Clear ()
    {
        spawnPositions.Clear ();
        localSpawnPositions.Clear();
        normals.Clear ();
        rotations.Clear ();
        texcoords.Clear ();
        DiscardBuffers();
    }

    /// <summary>
    /// Each buffer is released if present and then nulled, so a second call does nothing.
    /// </summary>
    public void DiscardBuffers()
    {
        if (positionBuffer != null)
            positionBuffer.Release();
        positionBuffer = null;

        if (normalBuffer != null)
            normalBuffer.Release();
        normalBuffer = null;

        if (rotationBuffer != null)
            rotationBuffer.Release();
        rotationBuffer = null;

        if (texcoordBuffer != null)
            texcoordBuffer.Release();
        texcoordBuffer = null;

        if (argsBuffer != null)
            argsBuffer.Release();
        argsBuffer = null;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////
    // Interpolate a normal between surface normals using the barycentric coordinate of the hit
    public static Vector3 NormalFromMeshHit (int[] triangles, Vector3[] normals, RaycastHit hit, Transform hitTransform)
    {
        // The flat triangle array holds three indices per triangle, so triangle 4 starts at entry
        // 12. The hit must carry a valid triangle index, which Unity provides for mesh collider
        // hits.
        int triIndex = hit.triangleIndex * 3;
        Vector3 normal0 = normals[triangles[triIndex]];
        Vector3 normal1 = normals[triangles[triIndex+1]];
        Vector3 normal2 = normals[triangles[triIndex+2]];
        Vector3 baryCenter = hit.barycentricCoordinate;
        // Barycentric weights blend the three vertex normals; (0.5, 0.5, 0) gives the mean of the
        // first two.
        Vector3 interpolatedNormal = normal0 * baryCenter.x + normal1 * baryCenter.y + normal2 * baryCenter.z;
        interpolatedNormal = interpolatedNormal.normalized;
        // Normalized in mesh space, then turned into a world direction; TransformDirection ignores
        // scale, so the length stays 1.
        interpolatedNormal = hitTransform.TransformDirection(interpolatedNormal);
        return interpolatedNormal;
    }

    ////////////////////////////////////////////////////////////////////////////////////////////
    // Interpolate a texcoord using the barycentric coordinate of the hit
    public static Vector2 TexcoordFromMeshHit (int[] triangles, Vector2[] texcoords, RaycastHit hit)
    {
        int triIndex = hit.triangleIndex * 3;
        Vector2 uv0 = texcoords[triangles[triIndex]];
        Vector2 uv1 = texcoords[triangles[triIndex+1]];
        Vector2 uv2 = texcoords[triangles[triIndex+2]];
        Vector3 baryCenter = hit.barycentricCoordinate;
        // Same weighting as the normal, without normalizing, since texcoords aren't directions.
        return uv0 * baryCenter.x + uv1 * baryCenter.y + uv2 * baryCenter.z;
    }

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0.8f, 0.2f, 0.5f);
        // Shows the bounds from the last UpdateBuffers, including the offset and the expansion.
        Gizmos.DrawWireCube(currentBounds.center, currentBounds.size);
    }

    [ContextMenu("Transfer data from world to local")]
    public void TransferWorldDataToLocal()
    {
        // Clear
        localSpawnPositions.Clear ();
        // Rebuilds the local list from the world positions under the current transform, keeping
        // each scale; buffers are not rebuilt here.
        localSpawnPositions = new List<Vector4>();

        foreach( Vector4 inVec in spawnPositions )
        {
            Vector3 localPos = transform.InverseTransformPoint (inVec);
            localSpawnPositions.Add( new Vector4 (localPos.x, localPos.y, localPos.z, inVec.w));
        }
    }
}
