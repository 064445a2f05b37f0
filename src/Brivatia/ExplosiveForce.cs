/*
 * Waits delay seconds, then asks the rigidbody manager for one explosion at this position and
 * disables itself so it never fires again.
 */
namespace brivatia
{
    using UnityEngine;

    public class ExplosiveForce : MonoBehaviour
    {
        public float explosionForce = 1000.0f;
        public float explosionRadius = 1.0f;
        public int delay;
        private float counter;

        private void Update()
        {
            // With delay 0 this fires on the first Update.
            if (counter >= delay)
            {
                this.enabled = false;
                AppManagerSomerville.singleton.gameStatus.rigidBodyManager.AddExplosionForce(explosionForce, transform.position, explosionRadius);
            }

            counter += Time.deltaTime;
        }
    }
}
