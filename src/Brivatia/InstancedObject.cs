/*
 * Asset describing one kind of painted instance: the mesh and material drawn, a scale factor
 * applied to uploaded matrices and bounds, shadow casting, whether to cull, and the draw distance
 * sent to the culling shader.
 */
using UnityEngine;

namespace brivatia
{
    [CreateAssetMenu(fileName = "Instanced Object", menuName = "_Somerville/Instance Painter/Instanced Object", order = 1)]
    public class InstancedObject : ScriptableObject
    {
        #region Members
        public Mesh instanceMesh;
        public Material instanceMaterial;
        public float scaleFactor = 1;
        public bool castShadows = false;
        public bool performFrustumCulling;
        public float maxDrawDistance = 100;
        [HeaderAttribute("Editor preview")]
        public Texture2D customIcon;
        #endregion
    }
}
