/*
 * Draws every instance of one InstancedObject with a single indirect instanced draw fed from
 * compute buffers. UpdateBuffersAndData must run before DrawInstances: it sizes the buffers to the
 * instance list, then UpdateData uploads matrices, normals, texcoords and draw arguments and binds
 * them to the property block and the culling shader. With frustum culling on, instances are
 * bucketed into a grid on the parent's local X/Z plane and uploaded cell by cell, so each run of
 * consecutive visible cells is one contiguous buffer range. The culling kernel is dispatched over
 * those ranges into an append buffer, and its counter becomes the draw's instance count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Random = Unity.Mathematics.Random;
using Unity.Mathematics;
using Unity.Burst;

namespace brivatia
{
    [Serializable]
    public class InstanceRenderer
    {
        #region Members
        /// <summary>
        /// Indirect draw arguments, in order: index count, instance count, start index, base vertex
        /// and start instance.
        /// </summary>
        private uint[] args = new uint[5];

        public List<InstancedObjectData> instancedObjectDataList;

        //internal data
        const float cellSize = 10;  // Size of each cell.
        [SerializeField] InstancedObject instancedObject;
        [SerializeField] Transform parentTransform;

        //Compute Buffers 
        [SerializeField] ComputeBuffer transformBuffer;
        [SerializeField] ComputeBuffer normalBuffer;
        [SerializeField] ComputeBuffer texcoordBuffer;
        [SerializeField] ComputeBuffer localToWorldMatrixBuffer;
        [SerializeField] ComputeBuffer argsBuffer;
        [SerializeField] ComputeBuffer visibleInstanceIDBuffer;

        public Bounds currentBounds;
        MaterialPropertyBlock materialRuntimeProperties;

        //cache
        Camera currentCamera;

        /// <summary>
        /// A per-owner copy supplied by InstancePainter, so the buffers bound to it belong to this
        /// renderer only.
        /// </summary>
        [SerializeField] ComputeShader cullingComputeShader;

        /// <summary>
        /// The cell count of -1 and the empty cellDataList hold until UpdateData builds the grid;
        /// with zero cells, FrustumCulling finds nothing visible.
        /// </summary>
        [SerializeField] int cellCountX = -1;
        [SerializeField] int cellCountZ = 1;
        [SerializeField] float minX, minZ, maxX, maxZ;  // Minima and maxima values of points.
        /// <summary>
        /// One list per grid cell, indexed x + z * cellCountX.
        /// </summary>
        List<InstancedObjectData>[] cellDataList = new List<InstancedObjectData>[0];

        [SerializeField] Plane[] cameraFrustumPlanes = new Plane[6];
        /// <summary>
        /// Visible cell indices, in ascending order because they are gathered by increasing index.
        /// </summary>
        [SerializeField] List<int> visibleCellIDList = new List<int>();
        #endregion

        #region Methods
        public InstanceRenderer(InstancedObject instancedObject, Transform parentTransform, ComputeShader cullingComputeShader)
        {
            instancedObjectDataList = new List<InstancedObjectData>();
            this.instancedObject = instancedObject;
            this.parentTransform = parentTransform;
            this.cullingComputeShader = cullingComputeShader;
        }

        /// <summary>
        /// Gives a deserialized renderer a fresh shader copy; its buffers are then rebuilt by
        /// UpdateBuffersAndData.
        /// </summary>
        public void Initialize(ComputeShader cullingComputeShader)
        {
            this.cullingComputeShader = cullingComputeShader;
        }

        public Camera GetCamera()
        {
            return Camera.main;
        }

        /// <summary>
        /// Every per-instance buffer holds one element per list entry, with 16 floats per matrix, 3
        /// per normal and 2 per texcoord. ComputeBuffer rejects a count of zero, which CheckData
        /// rules out beforehand.
        /// </summary>
        private void SetupBuffers()
        {
            args = new uint[5];

            transformBuffer = new ComputeBuffer(instancedObjectDataList.Count, sizeof(float) * 16);
            normalBuffer = new ComputeBuffer(instancedObjectDataList.Count, sizeof(float) * 3);
            texcoordBuffer = new ComputeBuffer(instancedObjectDataList.Count, sizeof(float) * 2);
            localToWorldMatrixBuffer = new ComputeBuffer(instancedObjectDataList.Count, sizeof(float) * 16);

            // sizeof(int) equals sizeof(uint), so this buffer holds five 4-byte arguments.
            argsBuffer = new ComputeBuffer(1, args.Length * sizeof(int), ComputeBufferType.IndirectArguments);
            // Append buffer that receives the IDs of visible instances from the culling kernel.
            visibleInstanceIDBuffer = new ComputeBuffer(instancedObjectDataList.Count, sizeof(uint), ComputeBufferType.Append);

            if (materialRuntimeProperties == null) {
                materialRuntimeProperties = new MaterialPropertyBlock();
            }
        }

        /// <summary>
        /// Clearing the property block makes DrawInstances skip and CheckBufferData fail, so the
        /// next UpdateBuffers recreates everything.
        /// </summary>
        public void DiscardBuffers()
        {
            DiscardBuffer(transformBuffer);
            DiscardBuffer(normalBuffer);
            DiscardBuffer(texcoordBuffer);
            DiscardBuffer(argsBuffer);
            DiscardBuffer(localToWorldMatrixBuffer);
            DiscardBuffer(visibleInstanceIDBuffer);

            materialRuntimeProperties = null;
        }

        private void DiscardBuffer(ComputeBuffer buffer)
        {
            if (buffer != null) {
                buffer.Release();
            }
            buffer = null;
        }

        /// <summary>
        /// Draws only once buffers exist (the property block is non-null) and a main camera is
        /// found; the camera is cached after the first lookup.
        /// </summary>
        public void DrawInstances()
        {
            if (!CheckData()) {
                return;
            }

            if (materialRuntimeProperties == null)
            {
                return;
            }


            if (cameraFrustumPlanes == null) {
                cameraFrustumPlanes = new Plane[6];
            }

            if (currentCamera == null) {
                currentCamera = GetCamera();
                if (currentCamera == null) {
                    return;
                }
            }

            if (instancedObject.performFrustumCulling) {
                FrustumCulling();
                // Copies the append counter into the instance-count slot at byte offset 4,
                // replacing the full count that UpdateData wrote.
                ComputeBuffer.CopyCount(visibleInstanceIDBuffer, argsBuffer, 4);
            }

            // currentBounds is in world space, and Unity uses it to decide whether the draw is
            // visible at all.
            Graphics.DrawMeshInstancedIndirect(instancedObject.instanceMesh, 0,
                                               instancedObject.instanceMaterial,
                                               currentBounds, argsBuffer, 0,
                                               materialRuntimeProperties,
                                               instancedObject.castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off,
                                               true, 0, null, LightProbeUsage.BlendProbes);
        }

        /// <summary>
        /// Tests each grid cell against cameraFrustumPlanes on the CPU, then runs the culling
        /// kernel only over instances in visible cells.
        /// </summary>
        private void FrustumCulling()
        {
            visibleCellIDList.Clear();
            if (cellDataList == null) {
                UpdateData();
            }

            // Gather visible cells.
            for (int i = 0; i < cellDataList.Length; i++) {
                // Cell centre in grid units: with cellCountX 3, i = 4 gives (1.5, 0, 1.5), which
                // the lerps below map into the instances' X/Z range.
                float3 center = new float3(i % cellCountX + 0.5f, 0, i / cellCountX + 0.5f);
                center.x = Unity.Mathematics.math.lerp(minX, maxX, center.x / cellCountX);
                center.z = Unity.Mathematics.math.lerp(minZ, maxZ, center.z / cellCountZ);
                // Cells are 100 units tall regardless of instance height.
                float3 size = new float3(Mathf.Abs(maxX - minX) / cellCountX, 100f, Mathf.Abs(maxZ - minZ) / cellCountZ);
                Bounds bounds = new Bounds(center, size);
                // The grid lives in parent-local space, so each cell box is transformed to world
                // space before the test.
                bounds = Brivatia.Bounding.LocalToWorldBounds(parentTransform.localToWorldMatrix, bounds);

                if (GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, bounds)) {
                    visibleCellIDList.Add(i);
                }
            }
            if (visibleCellIDList.Count == 0) {
                return;
            }

            // Compute view-projection matrix.
            Matrix4x4 v = currentCamera.worldToCameraMatrix;
            Matrix4x4 vp = currentCamera.projectionMatrix * v;

            // Resets the append counter so only this frame's visible instances are counted.
            visibleInstanceIDBuffer.SetCounterValue(0);

            // GPU frustum culling.
            cullingComputeShader.SetMatrix("_VPMatrix", vp);
            cullingComputeShader.SetFloat("_MaxDrawDistance", instancedObject.maxDrawDistance);

            for (int i = 0; i < visibleCellIDList.Count; i++) {
                var cellID = visibleCellIDList[i];

                // Instances are stored cell by cell, so the summed counts of all earlier cells
                // give the buffer index of this cell's first instance.
                int startOffset = 0;
                // Compute start offset.
                for (int k = 0; k < cellID; k++) {
                    int size = cellDataList[k].Count;
                    startOffset += size;
                }

                cullingComputeShader.SetInt("_StartOffset", startOffset);
                int jobLength = cellDataList[cellID].Count;

                // A non-empty cell starts a job that absorbs each directly following visible cell,
                // and the inner loop advances i. Visible cells 2, 3, 4 and 7 give one dispatch for
                // cells 2 to 4 and another for cell 7. An empty starting cell is skipped without
                // merging.
                if (jobLength > 0) {
                    //We need to merge as many consecutive visible cells into one job as possible. 
                    //This reduces the number of GPU calls.
                    for (; i < visibleCellIDList.Count - 1 && visibleCellIDList[i + 1] == visibleCellIDList[i] + 1; i++) {
                        int size = cellDataList[visibleCellIDList[i + 1]].Count;
                        jobLength += size;
                    }

                    cullingComputeShader.SetInt("_JobLength", jobLength);
                    // Invoke GPU culling.
                    cullingComputeShader.GetKernelThreadGroupSizes(0, out uint threadGroupSize, out _, out _);
                    // Rounds up; for example, 150 instances with 64-thread groups give 3 groups.
                    cullingComputeShader.Dispatch(0, Mathf.CeilToInt(jobLength / (float)threadGroupSize), 1, 1);
                }
            }
        }

        /// <summary>
        /// Entry point after the list changes: skips when the mesh, material or instances are
        /// missing, resizes buffers if needed, then uploads.
        /// </summary>
        public void UpdateBuffersAndData()
        {
            if (!CheckData()) {
                return;
            }

            UpdateBuffers();
            UpdateData();
        }
        public void UpdateBuffers()
        {
            if (!CheckData()) {
                return;
            }

            // Buffers are recreated only when one is missing or its length differs from the list,
            // so edits that keep the count reuse them.
            if (!CheckBufferData()) {
                DiscardBuffers();
                SetupBuffers();
            }
        }
        /// <summary>
        /// Precondition: buffers and the property block already exist, since they are written
        /// without checks; callers that skip UpdateBuffers rely on the count being unchanged.
        /// </summary>
        public void UpdateData()
        {
            ExtractDataArrays(instancedObjectDataList.ToArray(), out float4x4[] transforms, out float3[] normals, out float2[] texcoords, out float4x4[] localToWorldMatrices);


            //recalculate bounds
            currentBounds = new Bounds();
            Bounds b = new Bounds();

            // The extremes start inverted so the first position sets them.
            minX = float.MaxValue;
            minZ = float.MaxValue;
            maxX = float.MinValue;
            maxZ = float.MinValue;

            // Walks backwards so RemoveAt does not shift entries not yet visited; instances with a
            // NaN position are dropped from the list itself.
            for (int i = instancedObjectDataList.Count - 1; i >= 0; i--) {
                MatrixHelper.Decompose(transforms[i], out float3 pos, out quaternion rot, out float3 scale);
                if (float.IsNaN(pos.x) || float.IsNaN(pos.y) || float.IsNaN(pos.z)) {
                    instancedObjectDataList.RemoveAt(i);
                }
            }
            // Extracts again so the arrays match the pruned list.
            ExtractDataArrays(instancedObjectDataList.ToArray(), out transforms, out normals, out texcoords, out localToWorldMatrices);

            //update whole bounds
            for (int i = 0; i < instancedObjectDataList.Count; i++) {
                MatrixHelper.Decompose(transforms[i], out float3 pos, out quaternion rot, out float3 scale);

                // Each instance's box is the mesh bounds scaled by scaleFactor and by the
                // instance's own scale, centred on its position.
                float3 finalSize = instancedObject.instanceMesh.bounds.size * instancedObject.scaleFactor;
                finalSize *= scale;

                //encapsulate bounds
                b.center = pos;
                b.size = finalSize;

                // The grid range uses instance positions only, not their box extents.
                minX = Unity.Mathematics.math.min(pos.x, minX);
                minZ = Unity.Mathematics.math.min(pos.z, minZ);
                maxX = Unity.Mathematics.math.max(pos.x, maxX);
                maxZ = Unity.Mathematics.math.max(pos.z, maxZ);

                currentBounds.Encapsulate(b);
            }

            currentBounds = Brivatia.Bounding.LocalToWorldBounds(parentTransform.localToWorldMatrix, currentBounds);


            //update buffers
            if (instancedObject.performFrustumCulling) {
                // One cell per started 10 units, with at least one: a span of 25 gives ceil(2.5) =
                // 3 cells, and a span of 0 gives 1.
                cellCountX = Unity.Mathematics.math.max(1, Mathf.CeilToInt((maxX - minX) / cellSize));
                cellCountZ = Unity.Mathematics.math.max(1, Mathf.CeilToInt((maxZ - minZ) / cellSize));

                // Create local pointsList.
                cellDataList = new List<InstancedObjectData>[cellCountX * cellCountZ];
                for (int i = 0; i < cellDataList.Length; i++) {
                    cellDataList[i] = new List<InstancedObjectData>();
                }

                //add data to cells
                for (int i = 0; i < instancedObjectDataList.Count; i++) {
                    InstancedObjectData data = instancedObjectDataList[i];
                    float3 dataPosition = data.transform.GetTranslation();

                    // Normalizes the position into 0 to 1 and scales it to a cell index. The clamp
                    // puts an instance at the maximum (1 × 3 = 3) into the last cell, index 2, and
                    // InverseLerp returns 0 when min equals max.
                    int cellIndexX = Unity.Mathematics.math.min(cellCountX - 1, Mathf.FloorToInt(Mathf.InverseLerp(minX, maxX, dataPosition.x) * cellCountX));
                    int cellIndexZ = Unity.Mathematics.math.min(cellCountZ - 1, Mathf.FloorToInt(Mathf.InverseLerp(minZ, maxZ, dataPosition.z) * cellCountZ));

                    cellDataList[cellIndexX + cellIndexZ * cellCountX].Add(data);
                }

                //update each instance with new data in cell list
                int index = 0;
                // Flattens the cells in index order, x fastest, so buffer order differs from
                // instancedObjectDataList, which keeps its own order.
                InstancedObjectData[] empty = new InstancedObjectData[instancedObjectDataList.Count];
                for (int j = 0; j < cellDataList.Length; j++) {
                    for (int i = 0; i < cellDataList[j].Count; i++) {
                        empty[index] = cellDataList[j][i];
                        index++;
                    }
                }

                ExtractDataArrays(empty, out transforms, out normals, out texcoords, out localToWorldMatrices);
            }
            // scaleFactor is applied only to the uploaded copies; the stored matrices stay
            // unscaled.
            ApplyScaleFactor(transforms);

            transformBuffer.SetData(transforms);
            normalBuffer.SetData(normals);
            texcoordBuffer.SetData(texcoords);
            localToWorldMatrixBuffer.SetData(localToWorldMatrices);

            // The instance count is the whole list; with culling on, DrawInstances overwrites it
            // through CopyCount.
            args[0] = instancedObject.instanceMesh.GetIndexCount(0);
            args[1] = (uint)instancedObjectDataList.Count;
            args[2] = instancedObject.instanceMesh.GetIndexStart(0);
            args[3] = instancedObject.instanceMesh.GetBaseVertex(0);
            argsBuffer.SetData(args);

            materialRuntimeProperties.SetBuffer("_TransformBuffer", transformBuffer);
            materialRuntimeProperties.SetBuffer("_NormalBuffer", normalBuffer);
            materialRuntimeProperties.SetBuffer("_TexcoordBuffer", texcoordBuffer);
            materialRuntimeProperties.SetBuffer("_LocalToWorldMatrixBuffer", localToWorldMatrixBuffer);
            // _PerformCulling reaches the shader as 1 or 0.
            materialRuntimeProperties.SetFloat("_PerformCulling", instancedObject.performFrustumCulling ? 1.0f : 0.0f);
            materialRuntimeProperties.SetBuffer("_VisibleInstanceIDBuffer", visibleInstanceIDBuffer);



            //set compute shader buffers
            cullingComputeShader.SetBuffer(0, "_TransformBuffer", transformBuffer);
            // All bindings are on kernel 0, the kernel FrustumCulling dispatches.
            cullingComputeShader.SetBuffer(0, "_LocalToWorldMatrixBuffer", localToWorldMatrixBuffer);
            cullingComputeShader.SetBuffer(0, "_VisibleInstanceIDAppendBuffer", visibleInstanceIDBuffer);
        }

        private void ApplyScaleFactor(float4x4[] transforms)
        {
            for (int i = 0; i < transforms.Length; i++) {
                transforms[i] = transforms[i].Scale(instancedObject.scaleFactor);
            }
        }

        /// <summary>
        /// Drawing and buffer setup both need a mesh, a material and at least one instance.
        /// </summary>
        private bool CheckData()
        {
            return instancedObject.instanceMesh != null && instancedObject.instanceMaterial != null && instancedObjectDataList.Count > 0;
        }

        /// <summary>
        /// True only when every per-instance buffer exists and is sized to the current list.
        /// </summary>
        private bool CheckBufferData()
        {
            return argsBuffer != null
                   && materialRuntimeProperties != null
                   && transformBuffer != null
                   && normalBuffer != null
                   && texcoordBuffer != null
                   && localToWorldMatrixBuffer != null
                   && transformBuffer.count == instancedObjectDataList.Count
                   && normalBuffer.count == instancedObjectDataList.Count
                   && texcoordBuffer.count == instancedObjectDataList.Count
                   && localToWorldMatrixBuffer.count == instancedObjectDataList.Count;
        }

        /// <summary>
        /// Splits the data into parallel arrays in input order; each instance carries its own
        /// parent's localToWorld matrix.
        /// </summary>
        private void ExtractDataArrays(InstancedObjectData[] instancedObjectData, out float4x4[] transforms, out float3[] normals, out float2[] texcoords, out float4x4[] localToWorldMatrices)
        {
            transforms = new float4x4[instancedObjectData.Length];
            normals =  new float3[instancedObjectData.Length];
            texcoords =  new float2[instancedObjectData.Length];
            localToWorldMatrices = new float4x4[instancedObjectData.Length];
            for (int i = 0; i < instancedObjectData.Length; i++) {
                InstancedObjectData data = instancedObjectData[i];
                transforms[i] = data.transform;
                normals[i] = data.normal;
                texcoords[i] = data.texcoord;
                localToWorldMatrices[i] = data.parentTransform.localToWorldMatrix;
            }
        }

        #endregion
    }

}
