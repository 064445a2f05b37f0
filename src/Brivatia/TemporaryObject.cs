using UnityEngine;

namespace brivatia
{
    public class TemporaryObject : MonoBehaviour
    {
        public float lifetime = 1;
        float age;

        void Update()
        {
            // Age counts scaled time, so pausing or slowing the time scale delays the destroy.
            age += Time.deltaTime;
            // The check is repeated every frame once age passes lifetime, until the object goes.
            if (age >= lifetime)
            {
                // destroy after lifetime is up

                // GOTCHA: this will instantly disable the object, destroying it at the end of the frame,
                // so all other objects can interact with it first!!!
                SomervilleUtils.EnsureLegalDestroy(gameObject);
            }
        }

        public TemporaryObject Spawn(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            // Clones this component's GameObject; the clone starts with age zero.
            return Instantiate<TemporaryObject>(this, position, rotation, parent);
        }
    }
}
