/*
 * Drives an animator layer on this entity that shows the player's charge power, but only while the
 * player holds this entity's left hand. OnOwnerInitialised finds the animator, the timeline user
 * and the layer index. Each OnUpdate then looks up the player and its charge and IK components
 * lazily and reads the charge state if the hand is held. It smooths the layer weight toward
 * chargeLayerMultiplier or zero and writes the time spent charging into an animator float.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentAIChargePower : EntityComponent {
        [Header("Animation feedback when charging")]
        public string animationChargeLayerName = "";
        public string animationChargeTimerParamName = "";
        public Vector2 blendTimeInOut = new Vector2(0.2f, 0.2f);
        [Range(0.0f, 1.0f)] public float chargeLayerMultiplier = 1.0f;
        
        private EntityComponentChargePower chargePowerComponent;
        private EntityComponentChargePower.State currentState;
        private EntityComponentChargePower.State activePower;
        private EntityComponentTimelineUser timelineUser;

        private float chargeTimer;
        /// <summary>
        /// Stays -1 until OnOwnerInitialised finds an animator; OnUpdate drives the layer only when
        /// this is above 0, so layer 0 is never driven.
        /// </summary>
        private int animLayerIndex = -1;
        protected Animator animator;
        private float smoothedLayerWeight;
        private float smoothedLayerWeightVelocity;
        private EntityComponentIKManagerBiped ikManagerComponent;
        private EntityPlayer player_entity;
        private EntityBase owner_entity;

        public override void OnOwnerComponentsInitialised() {
            base.OnOwnerComponentsInitialised();
        }

        public override void OnOwnerInitialised(EntityBase _owner) {
            base.OnOwnerInitialised(_owner);
            owner_entity = _owner;

            animator = _owner.GetComponentInChildren<Animator>();
            timelineUser = owner_entity.GetEntityComponent<EntityComponentTimelineUser>();

            if (animator) {
                animLayerIndex = SomervilleUtils.AnimatorGetLayerIndex(animator, animationChargeLayerName);
            }
        }

        public override void OnUpdate(float deltaTime) {
            // A paused frame changes nothing, so chargeTimer and the smoothed weight hold their
            // values.
            if (deltaTime == 0) return;

            //get player
            if (this.player_entity == null) {
                // Retried on every frame until the player exists; after that it stays cached.
                this.player_entity = AppManagerSomerville.Helper_PlayerEntity;
            }

            if (this.player_entity == null)
                return;

            if (this.chargePowerComponent == null) {
                this.chargePowerComponent = this.player_entity.GetEntityComponent<EntityComponentChargePower>();
            }

            if (this.ikManagerComponent == null) {
                this.ikManagerComponent = this.owner_entity.GetEntityComponent<EntityComponentIKManagerBiped>();
            }

            // Reset each frame, so the charge state only carries over while the hand is still
            // held.
            this.activePower = EntityComponentChargePower.State.None;

            if (this.ikManagerComponent != null && this.chargePowerComponent != null && this.ikManagerComponent.IsHoldingMyHand((int)BipedIKLerp.eIKPart.LeftHand, this.player_entity)) {
                this.activePower = this.chargePowerComponent.CurrentState;
            } 

            if (animLayerIndex > 0) {
                // HACK: Don't charge if we're in a timeline - timeline smoothins is already fucked up
                if (this.activePower != EntityComponentChargePower.State.None && (timelineUser == null || !timelineUser.IsInActiveTimeline)) {
                    float targetWeight = chargeLayerMultiplier;
                    // blendTimeInOut.x is used when blending in (last frame was charging) and .y
                    // when blending out.
                    float targetBlendTime = ChargeWanted ? blendTimeInOut.x : blendTimeInOut.y;

                    // SmoothDamp without a deltaTime argument uses Time.deltaTime, not the elapsed
                    // value passed in.
                    smoothedLayerWeight = Mathf.SmoothDamp(smoothedLayerWeight, targetWeight, ref smoothedLayerWeightVelocity, targetBlendTime);
                    animator.SetLayerWeight(animLayerIndex, smoothedLayerWeight);

                    chargeTimer += deltaTime;
                } else {
                    // Smooth down for aborting!
                    float targetWeight = ChargeWanted ? 1.0f * chargeLayerMultiplier : 0.0f;
                    float targetBlendTime = ChargeWanted ? blendTimeInOut.x : blendTimeInOut.y;

                    smoothedLayerWeight = Mathf.SmoothDamp(smoothedLayerWeight, targetWeight, ref smoothedLayerWeightVelocity, targetBlendTime);
                    animator.SetLayerWeight(animLayerIndex, smoothedLayerWeight);

                    // The timer counts only unbroken charging; any gap or active timeline restarts
                    // it from zero.
                    chargeTimer = 0.0f;
                }
            
                float param;

                // The value read is discarded; SetFloat runs only when the lookup succeeds.
                if (SomervilleUtils.AnimatorGetFloat(animator, animationChargeTimerParamName, out param)) {
                    animator.SetFloat(animationChargeTimerParamName, chargeTimer);
                }

                // Written only when the layer is valid, so with no layer ChargeWanted stays false.
                this.currentState = this.activePower;
            }
        }

        /// <summary>
        /// False during an active timeline, or when the state stored on the last driven frame was
        /// None.
        /// </summary>
        public bool ChargeWanted { get { return !(timelineUser != null && timelineUser.IsInActiveTimeline) && this.currentState != EntityComponentChargePower.State.None; } }

    }
}
