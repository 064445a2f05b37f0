/*
 * Sets the WindManager's wind while the main player stands inside a zone. The entered flag makes
 * the trigger fire once per entry. On exit the flag is cleared, and with stopWhenExit the wind is
 * blended to zero and the manager reference dropped, so the stop also happens once.
 */
using UnityEngine;

namespace brivatia
{
    public class WindTriggerZone : MonoBehaviour
    {
        [SerializeField] private Vector3 windDirection = Vector3.right;
        [SerializeField] private float windForce = 1;
        [SerializeField] private float changeDuration = 1;
        
        [SerializeField] private ZoneBase triggerZone;
        [SerializeField] private NamedReference windManagerRef;
        
        [SerializeField] private bool allowRandomWind = false;
        [SerializeField] private bool stopWhenExit;
        
        private WindManager windManager;


        private bool entered;
        
        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                var playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;

                if (triggerZone.IsInside(playerTransform.position))
                {
                    if (!entered)
                    {
                        windManager = windManagerRef.GetComponentOnInstance<WindManager>();
                        windManager.TriggerWind(windDirection, windForce, changeDuration);
                        // Random mode is set after the trigger, so with it on, a later random pick
                        // replaces this zone's wind when the manager's interval runs out.
                        windManager.randomMode = allowRandomWind;
                        entered = true;
                    }
                }
                else
                {
                    entered = false;
                    if (stopWhenExit)
                    {
                        if (windManager)
                        {
                            windManager.TriggerWind(Vector3.zero, 0, changeDuration);
                            windManager = null;
                        }
                    }
                }
            }
        }
    }
}
