/*
 * Base behaviour for objects that react to the blue charge power. Each frame, once the game and
 * main player are ready, it measures how close this object's zone is to the power's conduction
 * zone and to the player, then calls overridable hooks for active, passive or idle effects. The
 * active effect fires only while ProtoChargePower.currentBlueChargePower is above zero. Through
 * player proximity, one target at a time claims ProtoChargePower.currentBlueChargeTarget, and
 * other targets get NoActiveEffect(false) while it is held. Every frame path after the zone null
 * check ends with OnEndUpdate.
 */
using UnityEngine;

namespace brivatia
{
    public abstract class BlueChargeTarget : MonoBehaviour
    {
        /// <summary>
        /// Zone whose closest point is measured against the conduction zone and the player. Update
        /// does nothing while it is null.
        /// </summary>
        public ZoneBase zone;
        [SerializeField]
        protected float maxDistance = 1;

        /// <summary>
        /// Set while the active effect is running, so that OnStopActiveEffect fires once when power
        /// or range is lost.
        /// </summary>
        protected bool isActive;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                float deltaTime = Time.deltaTime;
                if (zone == null || ProtoChargePower.conductionZone == null)
                {
                    return;
                }
                // Projects this object's position onto the conduction zone, then takes the squared
                // gap from that point to this zone's nearest point. For example, points 0.5 apart
                // give 0.25, which is inside a maxDistance of 1.
                float dist = (zone.GetClosestPoint(ProtoChargePower.conductionZone.GetClosestPoint(transform.position)) - ProtoChargePower.conductionZone.GetClosestPoint(transform.position)).sqrMagnitude;
                // The conduction zone path takes priority over the player claim. If it is in range
                // with no power and nothing active, control falls through to the player check
                // below.
                if (ProtoChargePower.conductionZone && dist < maxDistance * maxDistance)
                {
                    if (ProtoChargePower.currentBlueChargePower > 0)
                    {
                        TriggerActiveEffect(ProtoChargePower.currentBlueChargePower, deltaTime);
                        isActive = true;
                        OnEndUpdate(deltaTime);
                        return;
                    }
                    else if (isActive == true)
                    {
                        OnStopActiveEffect(true);
                        isActive = false;
                        OnEndUpdate(deltaTime);
                        return;
                    }
                }

                // Another target holds the claim, so this one only gets the idle hook and keeps
                // its isActive value.
                if (ProtoChargePower.currentBlueChargeTarget && ProtoChargePower.currentBlueChargeTarget != this)
                {
                    NoActiveEffect(false, deltaTime);
                    OnEndUpdate(deltaTime);
                    return;
                }

                Transform player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
                dist = (zone.GetClosestPoint(player.position) - player.position).sqrMagnitude;
                if (dist < maxDistance * maxDistance)
                {
                    // The claim stays until a frame where the player is out of range with isActive
                    // already false, or until this component is disabled.
                    ProtoChargePower.currentBlueChargeTarget = this;
                    if (ProtoChargePower.currentBlueChargePower > 0)
                    {
                        TriggerActiveEffect(ProtoChargePower.currentBlueChargePower, deltaTime);
                        isActive = true;
                    }
                    else 
                    {
                        if (isActive)
                        {
                            OnStopActiveEffect(true);
                            isActive = false;
                        }
                        // Proximity runs from 1 at the zone down to 0 at the edge of range. With
                        // maxDistance 2 and a squared distance of 1, it is 1 - 1/4 = 0.75.
                        float proximity = 1 - (dist / (maxDistance * maxDistance));
                        TriggerPassiveEffect(proximity, deltaTime);
                        NoActiveEffect(true, deltaTime);
                    }
                }
                else if (isActive)
                {
                    // Leaving range while active only stops the effect. The claim is released on
                    // the next out-of-range frame, once isActive is false.
                    OnStopActiveEffect(false);
                    isActive = false;
                }
                else
                {
                    // Releases the shared slot so another target in range can claim it.
                    RemoveTarget();
                    NoActiveEffect(false, deltaTime);
                }
                OnEndUpdate(deltaTime);
            }
        }

        private void OnDisable()
        {
            // Releases the claim so a disabled object does not keep other targets idle.
            RemoveTarget();
        }

        private void RemoveTarget()
        {
            if (ProtoChargePower.currentBlueChargeTarget == this)
            {
                ProtoChargePower.currentBlueChargeTarget = null;
            }
        }

        public virtual void InstantCharge()
        {
            // Fires one full-intensity active frame without setting isActive, so no stop hook
            // follows.
            TriggerActiveEffect(1, Time.deltaTime);
        }

        protected abstract void TriggerActiveEffect(float intensity, float deltaTime);
        /// <summary>
        /// Optional hooks. Only TriggerActiveEffect must be implemented, and the rest default to
        /// doing nothing.
        /// </summary>
        protected virtual void TriggerPassiveEffect(float proximity, float deltaTime) { }
        protected virtual void OnStopActiveEffect(bool stillInZone) { }
        protected virtual void NoActiveEffect(bool stillInZone, float deltaTime) { }
        protected virtual void OnEndUpdate(float deltaTime) { }
    }
}
