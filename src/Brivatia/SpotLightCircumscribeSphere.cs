/*
 * When selected, draws two gizmos: a sphere through the spot light's apex and the rim of its cone
 * at full range, and the range sphere. The smaller of the two is drawn cyan.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(Light))]
    public class SpotLightCircumSphere : MonoBehaviour
    {
        [SerializeField] Light myLight;

        void Reset()
        {
            myLight = GetComponent<Light>();
        }

        void OnDrawGizmosSelected()
        {
            float spotAngle = myLight.spotAngle * Mathf.Deg2Rad,
                range = myLight.range;
            float width = range * Mathf.Tan(spotAngle * .5f),
                height = Mathf.Sqrt(width * width + range * range),
                sphereRadius = height * height / (2f * range);
            Gizmos.color = sphereRadius < range ? Color.cyan : Color.gray; //drawing circumscribed sphere first
            Gizmos.DrawWireSphere(transform.position + transform.forward * sphereRadius, sphereRadius);
            Gizmos.color = sphereRadius > range ? Color.cyan : Color.gray; //drawing range sphere second
            Gizmos.DrawWireSphere(transform.position, range);
        }
    }
}
