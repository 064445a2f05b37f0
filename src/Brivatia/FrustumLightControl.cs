/*
 * Turns its Light off while the light's sphere of influence lies wholly outside the frustum planes
 * that FrustumLightManager publishes. Spot, point and area lights are tested with a sphere at the
 * light's position. The sphere's radius is the FrustumLightSphereOverride radius when that
 * component is present, otherwise the light's range. Other light types stay enabled, and a null
 * plane array counts as visible.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(Light))]
    public class FrustumLightControl : MonoBehaviour
    {
        protected Light _targetLight;
        protected FrustumLightSphereOverride _sphereOverride;

        void Start()
        {
            _targetLight = GetComponent<Light>();
            // GetComponent returns null when no override is attached, and GetLightEnabled then
            // falls back to the light's range.
            _sphereOverride = GetComponent<FrustumLightSphereOverride>();
        }

        void Update()
        {
            // This is assigned on every frame, so it overrides any other script that toggles the
            // light.
            _targetLight.enabled = GetLightEnabled();
        }

        private bool GetLightEnabled()
        {
            var type = _targetLight.type;
            // Spot, Point, Area
            if (type == LightType.Spot || type == LightType.Point || type == LightType.Area)
            {
                // Use light position and range
                return CheckSphere(FrustumLightManager.GetFrustumPlanes(), _targetLight.transform.position, _sphereOverride != null ? _sphereOverride._radius : _targetLight.range);
            }
            return true;
        }

        protected Vector3 wv_planeNormal; // weird anti-gc code from what version of Unity?
        /// <summary>
        /// A plane's normal dot center plus its distance gives the signed distance of the center
        /// from the plane. Example: normal (0,0,1), distance 0, center z = -5 and radius 3 gives -5
        /// &lt; -3, so the sphere is outside and the light is culled.
        /// </summary>
        bool CheckSphere(Plane[] planes, Vector3 center, float radius)
        {
            if (planes != null)
            {
                for (int i = 0; i < planes.Length; i++)
                {
                    wv_planeNormal = planes[i].normal;
                    if ((wv_planeNormal.x * center.x +
                         wv_planeNormal.y * center.y +
                         wv_planeNormal.z * center.z +
                         planes[i].distance) < -radius) return false;
                }
            }
            return true;
        }
    }
}
