/*
 * Groups painted instances by their InstancedObject asset, with one InstanceRenderer per asset,
 * and draws them all every frame. Add and update calls receive world-space matrices and store them
 * relative to each instance's parentTransform. The getters multiply back by that parent's
 * localToWorld matrix to report world values. Each change to a renderer's list is followed by a
 * refresh of that renderer, and any move, rotation or scale of this component's own transform
 * refreshes every renderer. Unity does not serialize dictionaries, so the map is copied into two
 * parallel lists before serialization and rebuilt from them afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class InstancePainter : MonoBehaviour, ISerializationCallbackReceiver
    {

        #region Members
        [HideInInspector]
        public ComputeShader cullingComputeShader;
        /// <summary>
        /// Snapshot of this object's transform, used by Update to detect a change.
        /// </summary>
        public struct TransformData
        {
            public Vector3 position;
            public Vector3 eulerAngles;
            public Vector3 scale;

            public TransformData(Vector3 position, Vector3 eulerAngles, Vector3 scale)
            {
                this.position = position;
                this.eulerAngles = eulerAngles;
                this.scale = scale;
            }

            public override bool Equals(object obj)
            {
                TransformData other = (TransformData)obj;
                // Vector3 equality in Unity is approximate, so changes below its tolerance do not
                // count as a change.
                return position == other.position && eulerAngles == other.eulerAngles && scale == other.scale;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Parallel lists, where entry i of instancedObjects maps to entry i of instanceRenderers;
        /// they are filled only in OnBeforeSerialize.
        /// </summary>
        [HideInInspector] public List<InstancedObject> instancedObjects = new List<InstancedObject>();
        [HideInInspector] public List<InstanceRenderer> instanceRenderers = new List<InstanceRenderer>();
        /// <summary>
        /// The working map, rebuilt from the two lists in OnAfterDeserialize.
        /// </summary>
        public Dictionary<InstancedObject, InstanceRenderer> rendererDictionary = new Dictionary<InstancedObject, InstanceRenderer>();

        public bool showGizmos = false;
        #endregion

        #region Methods
        protected virtual void OnEnable()
        {
            foreach (InstanceRenderer renderer in instanceRenderers)
            {
                // Each renderer gets its own copy of the culling shader, because each one binds
                // its own buffers to it.
                renderer.Initialize(Instantiate(cullingComputeShader));
            }
            // Recreates and refills the GPU buffers of all renderers.
            UpdateRendererData();
        }

        private void OnDisable()
        {
            foreach (InstanceRenderer renderer in instanceRenderers)
            {
                renderer.DiscardBuffers();
            }
        }

        /// <summary>
        /// Starts at default values with zero scale, so the first Update normally sees a change and
        /// refreshes all renderers.
        /// </summary>
        TransformData prevTransformData;
        public void Update()
        {
            if (rendererDictionary.Count > 0) {
                foreach (KeyValuePair<InstancedObject, InstanceRenderer> entry in rendererDictionary) {

                    InstanceRenderer renderer = entry.Value;
                    renderer.DrawInstances();
                }
            }

            TransformData currentTransformData = new TransformData(transform.position, transform.eulerAngles, transform.localScale);
            // Renderers cache world bounds and parent matrices computed in UpdateData, so they
            // must be refreshed when this transform changes.
            if (!currentTransformData.Equals(prevTransformData)) {
                UpdateRendererData();
            }
            prevTransformData = currentTransformData;
        }

        public void UpdateRendererData()
        {
            foreach (KeyValuePair<InstancedObject, InstanceRenderer> entry in rendererDictionary) {
                InstanceRenderer renderer = entry.Value;
                renderer.UpdateBuffersAndData();
            }
        }

        /// <summary>
        /// Returns the new instance's index in the renderer's list; the index is read after the
        /// refresh, so it accounts for any NaN entries the refresh removed.
        /// </summary>
        public int AddInstance(InstancedObject instancedObject, InstancedObjectData data)
        {
            if (!rendererDictionary.ContainsKey(instancedObject))
                rendererDictionary.Add(instancedObject, new InstanceRenderer(instancedObject, transform, Instantiate(cullingComputeShader)));

            var renderer = rendererDictionary[instancedObject];
            // Converts the incoming world matrix into the parent's space. InstancedObjectData is a
            // reference type, so the caller's object is changed in place and shared with the list.
            data.transform = math.mul(data.parentTransform.worldToLocalMatrix, data.transform);
            renderer.instancedObjectDataList.Add(data);
            // A new entry changes the count, so the buffers are resized before the upload.
            renderer.UpdateBuffersAndData();
            return renderer.instancedObjectDataList.Count - 1;
        }
        /// <summary>
        /// Removing an instance shifts every later index down by one, so indices that callers hold
        /// for later entries change.
        /// </summary>
        public void RemoveInstance(InstancedObject instancedObject, int index)
        {
            if (rendererDictionary.ContainsKey(instancedObject)) {
                var renderer = rendererDictionary[instancedObject];
                // Out-of-range indices are ignored.
                if (renderer.instancedObjectDataList.Count > index) {
                    renderer.instancedObjectDataList.RemoveAt(index);
                    renderer.UpdateBuffersAndData();
                }

                //if instance is empty, remove the key from the dictionary
                if (renderer.instancedObjectDataList.Count == 0) {
                    // An empty renderer releases its buffers and leaves the map.
                    renderer.DiscardBuffers();
                    rendererDictionary.Remove(instancedObject);
                }
            }
        }

        /// <summary>
        /// Like AddInstance, this expects a world-space matrix and replaces the entry at index,
        /// ignoring out-of-range indices; the conversion is applied to data even when no renderer
        /// exists.
        /// </summary>
        public void UpdateInstanceData(InstancedObject instancedObject, int index, InstancedObjectData data)
        {
            data.transform = math.mul(data.parentTransform.worldToLocalMatrix, data.transform);
            if (rendererDictionary.ContainsKey(instancedObject)) {
                var renderer = rendererDictionary[instancedObject];
                if (renderer.instancedObjectDataList.Count > index) {
                    renderer.instancedObjectDataList[index] = data;
                    renderer.UpdateBuffersAndData();
                }
            }
        }

        /// <summary>
        /// newScale and newRotation are applied to the stored parent-relative matrix, while the
        /// getters below report world-space values. Only UpdateData runs, because the count is
        /// unchanged and the buffers can be reused.
        /// </summary>
        public void UpdateInstanceScaleRotation(InstancedObject instancedObject, int index, float3 newScale, quaternion newRotation)
        {
            if (rendererDictionary.ContainsKey(instancedObject)) {
                var renderer = rendererDictionary[instancedObject];
                if (renderer.instancedObjectDataList.Count > index) {
                    renderer.instancedObjectDataList[index].transform = renderer.instancedObjectDataList[index].transform.SetScale(newScale);
                    renderer.instancedObjectDataList[index].transform = renderer.instancedObjectDataList[index].transform.SetRotation(newRotation);
                    renderer.UpdateData();
                }
            }
        }

        /// <summary>
        /// Returns the world-space rotation, or identity when the asset or index is unknown.
        /// </summary>
        public quaternion GetInstanceRotation(InstancedObject instancedObject, int index)
        {
            if (rendererDictionary.ContainsKey(instancedObject)) {
                var renderer = rendererDictionary[instancedObject];
                if (renderer.instancedObjectDataList.Count > index) {
                    return math.mul(renderer.instancedObjectDataList[index].parentTransform.localToWorldMatrix, renderer.instancedObjectDataList[index].transform).GetRotation();
                }
                else {
                    return Unity.Mathematics.quaternion.identity;
                }
            }
            else {
                return Unity.Mathematics.quaternion.identity;
            }
        }

        public float3 GetInstanceScale(InstancedObject instancedObject, int index)
        {
            if (rendererDictionary.ContainsKey(instancedObject)) {
                var renderer = rendererDictionary[instancedObject];
                if (renderer.instancedObjectDataList.Count > index) {
                    return math.mul(renderer.instancedObjectDataList[index].parentTransform.localToWorldMatrix, renderer.instancedObjectDataList[index].transform).GetLossyScale();
                }
                else {
                    // The value 1 converts to (1, 1, 1).
                    return 1;
                }
            }
            else {
                return 1;
            }
        }

        /// <summary>
        /// Returns null when the asset has no renderer.
        /// </summary>
        public float3[] GetWorldSpaceInstancePositions(InstancedObject instancedObject)
        {
            if (rendererDictionary.ContainsKey(instancedObject)) {
                List<InstancedObjectData> dataList = rendererDictionary[instancedObject].instancedObjectDataList;
                float3[] positions = new float3[dataList.Count];
                for (int i = 0; i < dataList.Count; i++) {
                    InstancedObjectData data = dataList[i];
                    float4x4 localToWorld = math.mul(data.parentTransform.localToWorldMatrix, data.transform);
                    positions[i] = localToWorld.GetTranslation();
                }

                return positions;
            }
            return null;
        }

        /// <summary>
        /// Returns the renderer's live list; edits made through it are not uploaded until a refresh
        /// such as UpdateRendererData.
        /// </summary>
        public List<InstancedObjectData> GetInstancedObjectDataList(InstancedObject instancedObject)
        {
            if (rendererDictionary.ContainsKey(instancedObject)) {
                var renderer = rendererDictionary[instancedObject];
                return renderer.instancedObjectDataList;
            }

            return null;
        }

        public void ClearRenderer(InstancedObject instancedObject)
        {
            // Releases the renderer's GPU buffers and drops the renderer.
            if (rendererDictionary.ContainsKey(instancedObject)) {
                rendererDictionary[instancedObject].DiscardBuffers();
                rendererDictionary.Remove(instancedObject);
            }
        }

        /// <summary>
        /// Moves every instance of one asset to another. Equal assets return early: adding to the
        /// list being enumerated would throw, and the clear that follows would empty it.
        /// </summary>
        public void ReplaceInstances(InstancedObject sourceObject, InstancedObject targetObject)
        {
            //if objects are the same, return
            if (sourceObject == targetObject)
                return;

            if (rendererDictionary.ContainsKey(sourceObject)) {
                foreach (InstancedObjectData data in rendererDictionary[sourceObject].instancedObjectDataList) {
                    // AddInstance expects world space, so each stored matrix is converted back
                    // first; the same data objects then move to the target's list.
                    data.transform = math.mul(data.parentTransform.localToWorldMatrix, data.transform);
                    AddInstance(targetObject, data);
                }

                //now that instances have been added to target object, clear the renderer in the source object
                ClearRenderer(sourceObject);
            }
        }


        public void OnBeforeSerialize()
        {
            // Both lists are rebuilt from scratch each time, so they always mirror the dictionary.
            instancedObjects.Clear();
            instanceRenderers.Clear();
            foreach (KeyValuePair<InstancedObject, InstanceRenderer> pair in rendererDictionary) {
                instancedObjects.Add(pair.Key);
                instanceRenderers.Add(pair.Value);
            }
        }
        public void OnAfterDeserialize() {
            rendererDictionary = new System.Collections.Generic.Dictionary<InstancedObject, InstanceRenderer>();
            // Pairs up only as many entries as the shorter list holds, and skips null keys.
            for (int i = 0; i < Mathf.Min(instancedObjects.Count, instanceRenderers.Count); i++) {
                if(instancedObjects[i] != null)
                    rendererDictionary.Add(instancedObjects[i], instanceRenderers[i]);
            }
        }

        public void OnDrawGizmosSelected()
        {
            if (!showGizmos)
                return;

            // Iterates the serialized list rather than the map; each box is the world-space
            // currentBounds computed in UpdateData.
            foreach (InstanceRenderer renderer in instanceRenderers)
            {
                Gizmos.DrawWireCube(renderer.currentBounds.center, renderer.currentBounds.size);
            }
        }
        #endregion

    }
}
