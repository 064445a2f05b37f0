/*
 * Feeds up to maxSphereAmount displacement spheres to this object's renderer as two per-renderer
 * vector arrays. AddSphere creates a child sphere, links it back to this manager and registers it,
 * while the spheres remove and re-add themselves from their enable callbacks. UpdateShaderData
 * packs each sphere's position and scaled radius, plus its hardness and strength, and fills unused
 * slots with fixed placeholder values. It runs on enable and on every frame in edit mode; in play
 * mode it runs only when called.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    [RequireComponent(typeof(MeshRenderer))]
    public class QuickSedimentDisplacementManager : MonoBehaviour
    {
        public const int maxSphereAmount = 10;

        [HideInInspector]
        public List<QuickSedimentDisplacementSphere> sphereList = new List<QuickSedimentDisplacementSphere>();
        /// <summary>
        /// Both arrays always hold exactly maxSphereAmount entries, so each write sends the same
        /// array length to the shader.
        /// </summary>
        Vector4[] sphereArray = new Vector4[maxSphereAmount];
        Vector4[] sphereDataArray = new Vector4[maxSphereAmount];

        Renderer quickSedimentRenderer;
        Renderer QuickSedimentRenderer
        {
            get
            {
                if (quickSedimentRenderer == null)
                {
                    quickSedimentRenderer = GetComponent<Renderer>();
                }
                return quickSedimentRenderer;
            }
        }

        public void AddSphere()
        {
            GameObject sphereObject = new GameObject("DisplacementSphere");
            QuickSedimentDisplacementSphere sphere = sphereObject.AddComponent<QuickSedimentDisplacementSphere>();
            sphereObject.transform.SetParent(transform);
            sphereObject.transform.localPosition = Vector3.zero;
            // The sphere's OnEnable ran during AddComponent before this link existed, so the
            // manager adds the sphere to the list itself.
            sphere.Initialize(this);
            sphereList.Add(sphere);
        }

        public void UpdateShaderData()
        {
            for (int i = 0; i < maxSphereAmount; i++)
            {
                // Spheres beyond index maxSphereAmount - 1 are not sent.
                if (sphereList.Count > i)
                {
                    // The radius is scaled by the length of localScale. For example, radius 1 with
                    // scale (1,1,1) sends about 1.73, which matches the gizmo.
                    sphereArray[i] = new float4(sphereList[i].transform.position, sphereList[i].radius * sphereList[i].transform.localScale.magnitude);
                    sphereDataArray[i] = new float4(sphereList[i].hardness, sphereList[i].strengthFactor, 0f, 0f);
                }
                else // add 'empty'
                {
                    // Empty slots use origin position, radius 1, hardness 0.5 and strength 0.
                    sphereArray[i] = new float4(0f, 0f, 0f, 1f);
                    sphereDataArray[i] = new float4(0.5f, 0f, 0f, 0f);
                }
            }

            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            // Reading the existing block first keeps any other per-renderer properties already set
            // on this renderer.
            QuickSedimentRenderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetVectorArray("_DisplacementSpheres", sphereArray);
            materialPropertyBlock.SetVectorArray("_DisplacementSphereData", sphereDataArray);
            QuickSedimentRenderer.SetPropertyBlock(materialPropertyBlock);
        }

        void OnEnable()
        {
            UpdateShaderData();
        }

        void Update()
        {
            if (!Application.isPlaying)
            {
                UpdateShaderData();
            }
        }
    }
}
