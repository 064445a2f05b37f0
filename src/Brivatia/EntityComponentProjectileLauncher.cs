/*
 * Fires trajectile entities from spawnPoint toward targetPoint, either on a random AI timer or
 * when the player presses fireControl. OnUpdate decides whether to fire this frame and calls
 * OnFire. OnFire spawns the prefab, hands it the target position and re-rolls the AI reload
 * period. SetEnabled only gates OnUpdate, so OnFire can still be called directly.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentProjectileLauncher : EntityComponent
    {
        public bool isAIControlled;
        public InputControllerSomerville.eControlType fireControl = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;        
        public Transform spawnPoint;
        public Transform targetPoint;
        public EntityTrajectileBase trajectilePrefab;

        public Vector2 aiReloadPeriodRange = new Vector2(3.0f, 4.0f);        
        private bool isEnabled = true; 

        private float reloadPeriod;
        private float fireTimer;

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if(isEnabled)
            {
                bool input=false;
                if(isAIControlled)
                {                    
                    fireTimer+=elapsed;
                    // reloadPeriod starts at zero, so an AI launcher fires on its first enabled
                    // update. Each shot then re-rolls the period, which with the default range
                    // lands somewhere from 3 to 4 seconds.
                    if(fireTimer>=reloadPeriod)
                    {
                        fireTimer = 0.0f;
                        input=true;
                    } 
                }
                else if(AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(fireControl, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                {
                    // Input only counts on the frame the button goes down, so holding it fires
                    // once.
                    input=true;
                }
                
                if(input)
                {
                    OnFire();
                }
            }
        }

        public void OnFire()
        {
            if(trajectilePrefab)
            {
                var trajectile = AppManagerSomerville.Helper_SpawnEntity(trajectilePrefab, spawnPoint.position, spawnPoint.rotation);
                if(trajectile)
                {
                    EntityTrajectileBase t = trajectile as EntityTrajectileBase;
                    t.SetTarget(targetPoint.position, null);
                }
            }

            reloadPeriod = Random.Range(aiReloadPeriodRange.x, aiReloadPeriodRange.y);
        }

        public void SetEnabled(bool enabled)
        {
            isEnabled = enabled;
        }


    }
}
