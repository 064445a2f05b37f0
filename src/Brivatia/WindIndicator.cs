/*
 * Lays out tube segments each frame to show the WindManager's wind. Stronger wind stretches them
 * sideways along the sign of the wind's x and tilts them toward fullStrengthOrientation, while
 * weaker wind lets them hang down.
 */
using UnityEngine;

namespace brivatia
{
    public class WindIndicator : SpawnableItem
    {
        [SerializeField] private NamedReference windManagerRef;
        [SerializeField] private Transform[] tubeParts;

        [SerializeField] private float tubePartsInterval = 1;

        [SerializeField] private float tubeHeight = 4;

        [SerializeField] private Vector3 fullStrengthOrientation = new Vector3(90, 0, 0);
        [SerializeField] private Vector3 noStrengthOrientation = new Vector3(180, 0, 0);
        private WindManager windManager;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            
            windManager = windManagerRef.GetComponentOnInstance<WindManager>();
        }

        private void Update()
        {
            float strength = Mathf.Clamp01(windManager.currentForce);

            float orientation = Mathf.Abs(Vector3.Dot(windManager.currentDirection, Vector3.right));

            for (int i = 0; i < tubeParts.Length; i++)
            {
                Vector3 localPos = Vector3.zero;

                float t = i * tubePartsInterval;
                
                // Random.Range with int arguments excludes the maximum, so this jitter is either
                // -0.1 times the force or nothing. For strength 0.5, interval 1 and part 2, t = 2
                // and the height is 4 - 0.5 * 2 = 3 before jitter.
                localPos.y = tubeHeight - ((1 - strength) * t) + Random.Range(-1, 1) * windManager.currentForce * 0.1f;
                localPos.z = t * strength * windManager.currentDirection.x + Random.value * windManager.currentForce * windManager.currentDirection.x * 0.5f;

                // Weak wind uses noStrengthOrientation, negated for leftward wind.
                Vector3 euler = Vector3.Slerp(noStrengthOrientation * Mathf.Sign(windManager.currentDirection.x),
                    fullStrengthOrientation, strength);

                tubeParts[i].localPosition = localPos;
                tubeParts[i].localEulerAngles = euler;
            }
        }
    }
}
