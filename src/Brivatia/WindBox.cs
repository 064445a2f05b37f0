/*
 * Keeps a wind particle effect upwind of the player and facing along the wind, using the
 * WindManager found when the item is spawned. Distance and particle speed scale with wind force:
 * with force 2, the box sits 20 units upwind and particles start at speed 40.
 */
using UnityEngine;

namespace brivatia
{
    public class WindBox : SpawnableItem
    {
        [SerializeField] private NamedReference windManagerRef;
        [SerializeField] private ParticleSystem ps;

        private WindManager windManager;
        private Transform johnTransform;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            windManager = windManagerRef.GetComponentOnInstance<WindManager>();
        }

        private void Update()
        {
            if (!johnTransform)
            {
                // The player's position tracker is looked up until it is found, then cached.
                johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
            }
            
            transform.position = johnTransform.position - windManager.currentDirection * 10 * windManager.currentForce;
            transform.LookAt(transform.position + windManager.currentDirection);
            
            ParticleSystem.MainModule main = ps.main;
            main.startSpeed = 20 * windManager.currentForce;
        }
    }
}
