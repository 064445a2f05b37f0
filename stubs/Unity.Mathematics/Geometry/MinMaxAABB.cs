// Stands in for the Unity.Mathematics package (Unity.Mathematics.Geometry.MinMaxAABB): a box as min and max corners.
// The scripts only import the namespace, which needs one public type to exist.
namespace Unity.Mathematics.Geometry
{
    [System.Serializable]
    public struct MinMaxAABB
    {
        public float3 Min;
        public float3 Max;
    }
}
