/*
 * Draws one leg procedurally, with no mesh, for every camera the scriptable render pipeline
 * begins. LateUpdate caches the hip, knee, foot and optional spine joints in this transform's
 * local space and rebuilds a culling box around them. Draw then passes those values through a
 * MaterialPropertyBlock to the material, which is expected to build the geometry from the vertex
 * index. Nothing is drawn until the material and the three leg joints are assigned.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia
{
    [DefaultExecutionOrder(15130)]
    [ExecuteAlways]
    public class StalkerLegRenderer : MonoBehaviour
    {
        public Material material;
        private bool isValid => material != null && hipJoint != null && kneeJoint != null && footJoint != null;

        public Transform hipJoint;
        public Transform kneeJoint;
        public Transform footJoint;
        public Transform spineJoint;
        public Transform chestBone;

        public bool isLeftLeg;
        
        private Vector3 hipJointLocal;
        private Vector3 kneeJointLocal;
        private Vector3 footJointLocal;
        private Vector3 spineJointLocal;
        private Vector3 hipUpLocal;
        private Vector3 spineForwardLocal;
        private Vector3 spineUpLocal;

        private MaterialPropertyBlock materialProps;
        private Bounds bounds;

        private void OnEnable()
        {
            // Unsubscribes first so that enabling twice never registers the handler twice.
            RenderPipelineManager.beginCameraRendering -= DrawWithCamera;
            RenderPipelineManager.beginCameraRendering += DrawWithCamera;

            materialProps = new MaterialPropertyBlock();
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= DrawWithCamera;
        }

        private void DrawWithCamera(ScriptableRenderContext context, Camera camera)
        {
            Draw(camera);
        }

        private void LateUpdate()
        {
            if (!isValid) return;

            // The culling box wraps the three joints, and its size grows by half the lossy scale
            // to leave room for the leg's thickness.
            bounds = new Bounds(hipJoint.position, Vector3.zero);
            bounds.Encapsulate(kneeJoint.position);
            bounds.Encapsulate(footJoint.position);
            bounds.Expand(transform.lossyScale * 0.5f);

            var worldToLocal = transform.worldToLocalMatrix;

            // Joint positions and directions are stored in this transform's local space, matching
            // the _WorldToLocal and _LocalToWorld matrices passed to the shader.
            hipJointLocal = worldToLocal.MultiplyPoint(hipJoint.position);
            kneeJointLocal = worldToLocal.MultiplyPoint(kneeJoint.position);
            footJointLocal = worldToLocal.MultiplyPoint(footJoint.position);
            hipUpLocal = worldToLocal.MultiplyVector(hipJoint.up).normalized;

            if (spineJoint != null)
            {
                spineJointLocal = worldToLocal.MultiplyPoint(spineJoint.position);
                spineForwardLocal = worldToLocal.MultiplyVector(spineJoint.forward).normalized;
                spineUpLocal = worldToLocal.MultiplyVector(spineJoint.up).normalized;
            }
        }

        private void Draw(Camera camera)
        {
            if (!isValid) return;

            // Runs per camera, using the joint values cached in the last LateUpdate.
            materialProps.SetMatrix("_WorldToLocal", transform.worldToLocalMatrix);
            materialProps.SetMatrix("_LocalToWorld", transform.localToWorldMatrix);

            materialProps.SetVector("_HipJoint", hipJointLocal);
            materialProps.SetVector("_HipUp", hipUpLocal);
            materialProps.SetFloat("_HipScale", hipJoint.transform.localScale.x);
            materialProps.SetVector("_KneeJoint", kneeJointLocal);
            materialProps.SetFloat("_KneeScale", kneeJoint.transform.localScale.x);
            materialProps.SetVector("_FootJoint", footJointLocal);
            materialProps.SetFloat("_FootScale", footJoint.transform.localScale.x);
            materialProps.SetVector("_KneeTangent", kneeJoint.localRotation * Vector3.left);
            materialProps.SetFloat("_Scaler", 1);
            // The side is passed as -1 for a left leg and 1 otherwise.
            materialProps.SetInt("_Side", isLeftLeg ? -1 : 1);

            // Two segments by default, for hip to knee and knee to foot; a spine joint adds a
            // third.
            int lines = 2;

            if (spineJoint != null)
            {
                materialProps.SetVector("_SpineJoint", spineJointLocal);
                materialProps.SetVector("_SpineForward", spineForwardLocal);
                materialProps.SetVector("_SpineUp", spineUpLocal);
                materialProps.SetFloat("_SpineScale", spineJoint.localScale.x);

                lines += 1;
            }

            if (chestBone != null)
            {
                // Breathing amount from the chest scale. Example: a local X scale of 1.02 gives
                // 0.2.
                float f = chestBone == null ? 0 : (chestBone.localScale.x - 1f) * 10;
                materialProps.SetFloat("_Breathe", f);
            }
 
            int nLines = 12;
            // Twelve units per segment, each drawn as three vertices. Two segments give 24
            // triangles (72 vertices) and three give 108 vertices.
            int vertices = lines * nLines;
            Graphics.DrawProcedural(material, bounds, MeshTopology.Triangles, vertices * 3, 1, camera, materialProps, ShadowCastingMode.TwoSided);
        }
    }
}
