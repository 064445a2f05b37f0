/*
 * Each frame reads purple light on its reception colliders and, in RigidbodyVelocity mode, adds a
 * velocity change toward the light's reported centre point scaled by intensity, pullForce and
 * frame time; any other mode does nothing.
 */
using UnityEngine;

// Object that is pulled by purple light.
namespace brivatia
{
    public class PurplePowerPullTarget : MonoBehaviour
    {
        [SerializeField] Collider[]         lightReceptionColliders = null;
        [SerializeField] float              pullForce = 1f;

        [Space]
        [SerializeField] MoveMode           moveMode;
        
        [SerializeField] Rigidbody          rb = null;

        public enum MoveMode : int
        {
            RigidbodyVelocity = 0,
            Translation     = 1,
        };

        new Transform transform;
        void Awake()
        {
            // The hiding transform field points at the rigidbody's transform, so the pull
            // direction is measured from the body.
            this.transform = this.rb.transform;
        }

        void Update()
        {
            var elapsed = Time.deltaTime;
            ChargeLightManager.GetLightValueAndPosition(this.lightReceptionColliders
                                                        , out ChargeLightValue chargeLightValue
                                                        , out Vector3 centrePoint);
            float chargeLightIntensity = chargeLightValue.purple;
            Vector3 pullDir = (centrePoint - this.transform.position).normalized;
            switch (this.moveMode)
            {
                case MoveMode.RigidbodyVelocity:
                    {
                        // VelocityChange ignores mass; e.g. intensity 0.5, pullForce 1 and 0.02 s
                        // add 0.01 to speed this frame.
                        this.rb.AddForce(chargeLightIntensity * pullForce * elapsed * pullDir, ForceMode.VelocityChange);
                    } break;

                default: return;
            }
        }
    }
}
