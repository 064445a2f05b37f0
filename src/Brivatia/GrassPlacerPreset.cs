/*
 * ScriptableObject asset that holds placement settings for instanced meshes: an inset amount,
 * normal alignment, mesh, material and a scale range.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace brivatia
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "Grass Placer Preset", menuName = "_Somerville/Grass Placer Preset", order = 1)]
    public class GrassPlacerPreset : ScriptableObject
    {
        public float insetAmount;
        public bool alignToSurfaceNormal;
        public Mesh instanceMesh;
        public Material instanceMaterial;
        public float maxScale;
        public float minScale;


    }
}
