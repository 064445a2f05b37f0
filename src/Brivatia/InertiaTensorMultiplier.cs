using UnityEngine;

namespace brivatia
{
    // once the inertia tensor 'magic' from Unity has been applied then use this to increase
    // tensor on particular axis independantly of total mass
    // https://docs.unity3d.com/ScriptReference/Rigidbody-inertiaTensor.html
    public class InertiaTensorMultiplier : MonoBehaviour
    {
        public Rigidbody body;

        [Min(0f)]
        public Vector3 multiplier = Vector3.one;

        // Use this for initialization
        void Start()
        {
            if(!body)
            {
                body = GetComponent<Rigidbody>();
            }

            // do only once
            if (body)
            {
                // A kinematic body is left as it is and Update keeps trying until it turns
                // dynamic; after one scaling the component disables itself, so the tensor is never
                // scaled twice.
                if (!body.isKinematic)
                {
                    body.inertiaTensor = Vector3.Scale(body.inertiaTensor, multiplier);
                    enabled = false;
                }
            }
        }

        private void Update()
        {
            // BAD HACK - for some reason we can't modify the body in start or Awake - so do it here instead until executation order
            // is sorted out!
            if (body)
            {
                if (!body.isKinematic)
                {
                    body.inertiaTensor = Vector3.Scale(body.inertiaTensor, multiplier);
                    enabled = false;
                }
            }
        }
    }
}
