/*
 * Each Update, recalculates the six frustum planes of AppManager.MainCamera into a static array
 * that every FrustumLightControl reads. The array is null until the first Update. Controls whose
 * Update runs earlier in a frame use the previous frame's planes.
 */
using UnityEngine;

namespace brivatia
{
    public class FrustumLightManager : MonoBehaviour
    {
        // there can only be one!
        static Plane[] m_frustumPlanes;

        void Start()
        {

        }

        void Update()
        {
            m_frustumPlanes = GeometryUtility.CalculateFrustumPlanes(AppManager.MainCamera);
        }

        public static Plane[] GetFrustumPlanes()
        {
            return m_frustumPlanes;
        }
    }
}
