/*
 * Keeps a charge on this entity that the current player can pass on by coming close. Once the game
 * and main player are ready, each update caches the player's transform and its charge-power and
 * interaction components if needed. It then copies the player's non-None power into currentCharge
 * while the player is within minDistance of this owner and no item interaction is running. Each
 * copy restarts stateTime, so with limitDuration set the charge lasts duration seconds after the
 * last refresh, shrinking a debug renderer meanwhile, before ReleaseCharge clears it.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Entity component that stores the current charge of any player or NPC that
    /// has a <see cref="EntityComponentChargePower"/>.
    /// </summary>
    public class EntityComponentHoldCharge : EntityComponent
    {
        [Header("Activation condition")]
        [SerializeField] private float minDistance = 1f;

        [Header("If we want the charge to fade over time")]
        [SerializeField] private bool limitDuration = false;

        [SerializeField, ConditionalHide(nameof(limitDuration))]
        private float duration = 10f;

        [Header("Debug")]
        [SerializeField] private Renderer debugFeedback = null;

        [SerializeField] private Material debugMatBlue = null;
        [SerializeField] private Material debugMatRed = null;
        [SerializeField] private Material debugMatPurple = null;
        [SerializeField] private float debugMaxSize = 0.5f;

        private float stateTime = 0;
        private Transform johnTransform = null;
        private EntityComponentChargePower chargePower = null;
        private EntityComponentInteractionController interactionController = null;

        public EntityComponentChargePower.Power currentCharge { get; private set; }

        /// <summary>
        /// Reads the current player from the app settings; this must run before InRange or the
        /// checks in OnUpdate, which dereference these cached references.
        /// </summary>
        private void Initialise() {
            johnTransform = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
            chargePower = AppManagerSomerville
                .singleton
                .gameSettings
                .currentPlayerEntity
                .GetEntityComponent<EntityComponentChargePower>();
            interactionController = AppManagerSomerville
                .singleton
                .gameSettings
                .currentPlayerEntity
                .GetEntityComponent<EntityComponentInteractionController>();
        }

        public override void OnUpdate(float deltaTime) {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) {
                return;
            }

            //Assume main player is John if component is on the John.
            if (!johnTransform) {
                Initialise();
            }

            // stateTime counts seconds since the last SetCharge or ReleaseCharge, since both reset
            // it to zero.
            stateTime += deltaTime;
            // Because SetCharge resets stateTime, standing in range keeps refreshing the charge,
            // so it cannot time out while the player stays close.
            if (InRange() && !interactionController.IsItemInteractionInProgress &&
                chargePower.currentPower != EntityComponentChargePower.Power.None) {
                SetCharge(chargePower.currentPower);
            }

            if (limitDuration && currentCharge != EntityComponentChargePower.Power.None) {
                if (debugFeedback) {
                    // Scale shrinks linearly from debugMaxSize to zero; with duration 10,
                    // stateTime 2.5 and debugMaxSize 0.5 this gives (1 - 0.25) * 0.5 = 0.375.
                    float val = (1f - (stateTime / duration)) * debugMaxSize;
                    debugFeedback.transform.localScale = new Vector3(val, val, val);
                }

                if (stateTime >= duration) {
                    ReleaseCharge();
                }
            }
        }

        /// <summary>
        /// Replaces any existing charge, restarts the fade timer and shows the debug renderer with
        /// the material for that colour.
        /// </summary>
        public void SetCharge(EntityComponentChargePower.Power charge) {
            currentCharge = charge;
            stateTime = 0;

            if (debugFeedback) {
                debugFeedback.enabled = true;
                debugFeedback.sharedMaterial = GetDebugMaterial(currentCharge);
            }
        }

        public void ReleaseCharge() {
            currentCharge = EntityComponentChargePower.Power.None;
            stateTime = 0;

            if (debugFeedback) {
                debugFeedback.enabled = false;
            }
        }

        /// <summary>
        /// Maps each coloured power to its debug material; None or any other value gives null.
        /// </summary>
        private Material GetDebugMaterial(EntityComponentChargePower.Power power) {
            switch (power) {
                case EntityComponentChargePower.Power.Blue: {
                    return debugMatBlue;
                }

                case EntityComponentChargePower.Power.Red: {
                    return debugMatRed;
                }

                case EntityComponentChargePower.Power.Purple: {
                    return debugMatPurple;
                }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Compares squared lengths to avoid a square root; with minDistance 1, a player 0.9 units
        /// away gives 0.81 &lt;= 1, which is in range.
        /// </summary>
        private bool InRange() {
            return (johnTransform.position - OwnerPositionTracker.position).sqrMagnitude <= minDistance * minDistance;
        }
    }
}
