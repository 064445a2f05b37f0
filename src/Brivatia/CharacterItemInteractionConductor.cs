/*
 * Acts as a blue-power conductor. It charges when its client holds the required input with blue
 * power, or when a charged power source has fed it through Charge. After timeToCharge of
 * continuous feeding it reaches Charged and then, each update, charges targets connected to its
 * bounding zone, skipping sources that are already charged. Its first update tags the zone's
 * shapes as conductive water and caches the box collider. Losing the feed at any point returns it
 * to Idle and drops both client and source.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(BoxCollider))]
    public class CharacterItemInteractionConductor : CharacterItemInteractionBase, IBluePowerTarget, IBluePowerSource
    {
        private enum eState
        {
            Initializing,
            Idle,
            Charging,
            Charged,
        }
        /// <summary>
        /// Added by CheckTag to every bounding shape that lacks it.
        /// </summary>
        public const string waterTag = "conductive_water";
        [SerializeField] private ParticleSystem[] FX;
        [SerializeField] private LayerMask mask;

        [Header("Conductor")] 
        [SerializeField] private float timeToCharge = 0.1f; 
        
        private int length;
        private bool connected = false;
        private BoxCollider myCollider;
        private IBluePowerSource powerSource = null;
        private eState currentState;
        private float stateTimer;

        public override bool IsAvailableForUse() => base.IsAvailableForUse();
        public override bool IsInUse => base.IsInUse;

        public override void OnUpdate(float elapsed)
        {
          base.OnUpdate(elapsed);
          UpdateState(elapsed);
        }
        
        /// <summary>
        /// Registers or unregisters this conductor with the manager under its bounding zone; it
        /// always reports success.
        /// </summary>
        public override bool DoRegister(bool register)
        {
          BluePowerTargetManager.Register(this, boundingZone, register);
          return true;
        }
        
        /// <summary>
        /// The source is stored even when already fed. If fed, the state is left alone.
        /// </summary>
        public void Charge(IBluePowerSource source)
        {
            powerSource = source;
            if (!IsCharged())
                SetState(eState.Charging);
        }
        
        /// <summary>
        /// This reports whether a feed is present right now, not whether the Charged state was
        /// reached.
        /// </summary>
        public bool IsCharged()
        {
            return IsBeingCharged();
        }
        
        public GameObject Owner()
        {
            return gameObject;
        }

        private void UpdateState(float deltaTime)
        {
            // The timer advances before the switch; SetState resets it on a real transition.
            stateTimer += deltaTime;
            switch (currentState)
            {
                case eState.Initializing:
                    CheckTag();
                    myCollider = GetComponent<BoxCollider>();
                    SetState(eState.Idle);
                    break;
                case eState.Idle:
                    if(IsBeingCharged())
                        SetState(eState.Charging);
                    break;
                case eState.Charging:
                    if (!IsBeingCharged())
                    {
                        StopCharging();
                    }
                    else if(stateTimer >= timeToCharge)
                    {
                        SetState(eState.Charged);
                    }
                    break;
                case eState.Charged:
                {
                    if (!IsBeingCharged())
                    {
                        StopCharging();
                        break;
                    }
                    // Targets that are already charged sources are skipped, so conductors that are
                    // already live are not fed again.
                    foreach (IBluePowerTarget target in BluePowerTargetManager.GetConnectedTargets(boundingZone))
                    {
                        if(target is IBluePowerSource && (target as IBluePowerSource).IsCharged())
                            continue;
                        target.Charge(this);
                    }

                    break;
                }
            }
        }
        
        /// <summary>
        /// Setting the same state does nothing and keeps the timer running, so repeated Charge
        /// calls do not restart the countdown.
        /// </summary>
        private void SetState(eState newState)
        {
            if(newState == currentState)
                return;
            currentState = newState;
            stateTimer = 0;
        }

        private void StopCharging()
        {
            currentClient = null;
            powerSource = null;
            SetState(eState.Idle);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a feed exists when the client holds input with
        /// blue power or when the stored source is charged.
        /// </summary>
        private bool IsBeingCharged()
        {
            return currentClient && HasRequiredInput(currentClient, false) && IsPowerBlue() || 
                powerSource != null && powerSource.IsCharged();
        }

        private bool IsPowerBlue()
        {
            EntityComponentChargePower charge_power = currentClient.GetEntityComponent<EntityComponentChargePower>();
            return charge_power && charge_power.currentPower == EntityComponentChargePower.Power.Blue; 
        }

        private void CheckTag()
        {
            foreach (var shape in boundingZone.GetShapes())
            {
                if(!shape.HasTag(waterTag))
                    shape.tags.Add(waterTag);
            }
        }
    }
}
