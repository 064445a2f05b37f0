/*
 * Scatters InstanceCount instances around the object's position from Seed, uploads their positions
 * and one shared TargetValue vector to compute buffers, and draws them each frame with indirect
 * instancing, in edit mode too. Update hashes the public parameters every frame and rebuilds all
 * buffers when the hash differs from the one saved at the last build. The buffers are bound on
 * InstanceMaterial itself, so every user of that material sees them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Brivatia;

[ExecuteAlways]
public class TestDrawMeshInstanced : MonoBehaviour
{
    private uint[] args = new uint[5] { 0, 0, 0, 0, 0 };

    public int InstanceCount = 10;
    public Mesh InstanceMesh;
    public Material InstanceMaterial;
    public int Seed = 1234567;
    public float DispersalDistance = 15f;
    public float HeightRange = 0f;
    public Vector3 TargetValue = new Vector3( 1f, 2f, 3f );

    /// <summary>
    /// Folds each value into the hash with HashUtil.Crush32, starting from a fixed seed; the cast
    /// to uint keeps the bits of negative values.
    /// </summary>
    static uint ComputeParameterHash( params int[] list )
    {
        uint hash = 461845907;
        for( int n = 0; n < list.Length; ++n )
        {
            uint val = (uint) list[n];
            hash = HashUtil.Crush32( val, hash );
        }
        return hash;
    }

    /// <summary>
    /// The transform isn't hashed, so moving the object doesn't rebuild the positions.
    /// </summary>
    uint ParameterHash()
    {
        return ComputeParameterHash( new int[]{
            InstanceCount.GetHashCode(),
            InstanceMesh.GetHashCode(),
            InstanceMaterial.GetHashCode(),
            Seed.GetHashCode(),
            DispersalDistance.GetHashCode(),
            HeightRange.GetHashCode(),
            TargetValue.GetHashCode()
        } );
    }

    void Start()
    {
        // Create the buffer
        UpdateBuffers();
    }

    void OnDisable()
    {
        // Release the buffer
        DiscardBuffers();
    }

    private uint cacheHash = 0;
    private ComputeBuffer positionBuffer;
    private ComputeBuffer targetBuffer;
    private ComputeBuffer argsBuffer;

    private void UpdateBuffers()
    {
        ////////////////////////////////////////////////////////////////////////////////////////
        // Positions
        DiscardBuffers();

        // Saved before the count check, so the stored hash reflects the latest parameters even
        // when nothing is built.
        cacheHash = ParameterHash();

        if( InstanceCount <= 0 )
        {
            return;
        }

        // All draws come from this one generator in a fixed order per instance; reordering them
        // changes which values each instance gets for the same seed.
        RNG32 rng32 = new RNG32((uint)Seed);

        Vector3 basePos = transform.position;

        positionBuffer = new ComputeBuffer(InstanceCount, 16);
        var positions = new Vector4[InstanceCount];

        for (var i = 0; i < InstanceCount; i++)
        {
            // Distance from the centre is the mean of four draws, scaled by DispersalDistance.
            float randSum = (rng32.GenFloat() + rng32.GenFloat() + rng32.GenFloat() + rng32.GenFloat()) * 0.25f;
            float dispersal = randSum * DispersalDistance;

            float randDir = rng32.GenFloat(0, Mathf.PI * 2.0f);
            float randF = rng32.GenFloat(0, 1);

            // Sin and cos of one angle place the point on a circle in the XZ plane; an angle of
            // π/2 puts it straight along +x at the dispersal distance. w carries a per-instance
            // random value.
            positions[i] = new Vector4(
                basePos.x + Mathf.Sin (randDir) * dispersal,
                basePos.y + rng32.GenFloat (0, HeightRange),
                basePos.z + Mathf.Cos( randDir) * dispersal,
                randF);
        }
        positionBuffer.SetData(positions);

        ////////////////////////////////////////////////////////////////////////////////////////
        // Target Value
        targetBuffer = new ComputeBuffer(1, 16);
        var target = new Vector4[1];
        // The Vector3 widens to a Vector4 with w set to 0 to fill the 16-byte stride.
        target[0] = TargetValue;
        targetBuffer.SetData(target);

        ////////////////////////////////////////////////////////////////////////////////////////
        // Draw indirect
        argsBuffer = new ComputeBuffer(1, args.Length * sizeof(uint), ComputeBufferType.IndirectArguments);
        // Index count, instance count, start index and base vertex; the fifth slot stays 0.
        if (InstanceMesh != null)
        {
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
    }

    private void DiscardBuffers()
    {
         if (positionBuffer != null)
            positionBuffer.Release();
        positionBuffer = null;

        if (targetBuffer != null)
            targetBuffer.Release();
        targetBuffer = null;

        if (argsBuffer != null)
            argsBuffer.Release();
        argsBuffer = null;
    }

    /// <summary>
    /// True when there are no buffers or when the parameter hash differs from the last build.
    /// </summary>
    private bool HasAnythingChanged()
    {
        if( positionBuffer == null )
        {
            return true;
        }

        if( cacheHash != ParameterHash() )
        {
            return true;
        }

        return false;
    }

    void Update()
    {
        // Rebuilds first so the draw uses buffers matching the current parameters; with zero
        // instances no buffers exist and nothing is drawn.
        if( HasAnythingChanged() )
        {
            UpdateBuffers();
        }

        // Render
        if (positionBuffer == null || targetBuffer == null || argsBuffer == null)
            return;

        InstanceMaterial.SetBuffer("positionBuffer", positionBuffer);
        InstanceMaterial.SetBuffer("targetBuffer", targetBuffer);

        Vector3 position = transform.position;

        // Culling box 2×DispersalDistance wide in x and z and 10 + HeightRange tall, centred on
        // the object: 15 and 0 give 30×10×30.
        Vector3 boundsSize = new Vector3( DispersalDistance * 2f, 10f + HeightRange, DispersalDistance * 2f );
        Bounds bounds = new Bounds(position, boundsSize);

        Graphics.DrawMeshInstancedIndirect(
            InstanceMesh,
            0,
            InstanceMaterial,
            bounds,
            argsBuffer,
            0,
            null,
            ShadowCastingMode.On,
            true
            );
    }
}
