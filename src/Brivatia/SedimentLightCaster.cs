/*
 * Casts a sediment-system spotlight from this object's position along its forward axis with the
 * set radius, cone angle and action, either once each time the component is enabled or every
 * frame, depending on mode.
 */
using UnityEngine;

namespace Brivatia
{
    public class SedimentLightCaster : MonoBehaviour
    {
        [Tooltip("Currently only supports Point or Spot")]
        public LightType lightType = LightType.Point;
        public float radius = 1f;
        [Range(0f, 180f)]
        [ConditionalHide(nameof(lightType), (int)LightType.Spot)]
        public float coneAngle = 30f;
        public EnvironmentalSedimentSystem.Action action = EnvironmentalSedimentSystem.Action.MeltOnlyNo3rdPhase;

        public enum Mode
        {
            OnEnable,
            Continuous
        }
        public Mode mode;

        public float effectiveConeAngle 
        {
            get
            {
                // A point light is passed as a 360 degree cone; for a spot the inspector angle is
                // used.
                if (lightType == LightType.Point)
                {
                    return 360f;
                }
                return coneAngle;
            }
        }

        /// <summary>
        /// Any light type other than Point or Spot is reset to Point when edited in the inspector.
        /// </summary>
        void OnValidate()
        {
            if (lightType != LightType.Point
                && lightType != LightType.Spot)
            {
                lightType = LightType.Point;
            }
        }

        void OnEnable()
        {
            if (mode == Mode.OnEnable)
            {
                EnvironmentalSedimentSystem.CastSpotlight(
                    transform.position,
                    transform.forward,
                    radius,
                    effectiveConeAngle,
                    action);
            }
        }

        void Update()
        {
            if (mode == Mode.Continuous)
            {
                EnvironmentalSedimentSystem.CastSpotlight(
                    transform.position,
                    transform.forward,
                    radius,
                    effectiveConeAngle,
                    action);
            }
        }

        void OnDrawGizmosSelected()
        {
            // Multiplying the colour by 0.25 also scales its alpha, so the sphere is drawn faint.
            Gizmos.color = (action == EnvironmentalSedimentSystem.Action.FreezeBeamNo3rdPhase 
                ? Color.cyan : Color.red) * 0.25f;
            // Using the transform's matrix makes the sphere follow the object's scale as well as
            // its position.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireSphere(Vector3.zero, radius);
        }
    }
}
