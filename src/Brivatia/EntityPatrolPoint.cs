/*
 * Defines one patrol point: the zone that activates it, where the owner should go, an optional
 * start delay and how the owner should look. The patrol base calls OnStartPatrolHere when the
 * player enters the zone, which resets the timer and caches the owner's AI components. It then
 * calls OnActiveUpdate every frame while the point is active. That call sends the owner to
 * patrolCentre or to this point once the delay has passed, updates the look and advances the
 * timer. OnStopPatrolHere does nothing here and is left for subclasses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityPatrolPoint : MonoBehaviour
    {
        public enum eStyle
        {
            None,
            ActivateOnZoneEnter,
            ActiveOnlyWhilstInZone
        }

        public enum eAIType
        {
            None,
            Biped,
            Stalker
        }

        /// <summary>
        /// Seconds accumulated in OnActiveUpdate since this point last started; it drives both the
        /// delay and the look curve.
        /// </summary>
        protected float activeTimer = 0;

        protected EntityComponentAINavigationInteractionBehaviours ai;
        protected EntityComponentAIStalkerBrain stalkerAI;
        public enum eLookStyle
        {
            None,
            LookAtPlayer,
            LookAtSecondaryTarget,
            UseCurveToControlLook 
        }


        [Header("If our target enters here we will go to this patrol point")]
        public ZoneBase activeWhenInZone;
        public eStyle style = eStyle.ActivateOnZoneEnter;

        [Header("Optional centre or path to use for this patrol")]
        public GameObject patrolCentre;

        [Header("Delay Movement?")]
        public float delayBeforeStart;

        [Header("Control look?")]
        public eLookStyle lookStyle = eLookStyle.None;
        [ConditionalHide("lookStyle", ConditionalHideAttribute.Comparer.Equals, (int)eLookStyle.UseCurveToControlLook)]
        public AnimationCurve lookAtTargetsCurve;

        [ConditionalHide("lookStyle", (int)eLookStyle.LookAtSecondaryTarget, (int)eLookStyle.UseCurveToControlLook)]
        public Object secondaryLookTarget;


        [Header("Bespoke options for specific AI required?")]
        public eAIType setOptionsForSpecificAI = eAIType.None;
        [ConditionalHide("setOptionsForSpecificAI", ConditionalHideAttribute.Comparer.Equals, (int)eAIType.Stalker)]
        public bool stalkerEnableKillPlayer = false;
        [ConditionalHide("setOptionsForSpecificAI", ConditionalHideAttribute.Comparer.Equals, (int)eAIType.Stalker)]
        public EntityComponentAIStalkerBrain.eGeneralBehaviourStyle stalkerStyle;



        /// <summary>
        /// Compared before the timer advances, so with delayBeforeStart at 0 the owner is sent on
        /// the first update, and with 1.5 it waits until 1.5 s have accumulated.
        /// </summary>
        public virtual bool SetNavigationNow
        {
            get
            {
                return activeTimer >= delayBeforeStart;
            }
        }

        /// <summary>
        /// Inside the zone every style updates; outside it only ActivateOnZoneEnter keeps going, so
        /// ActiveOnlyWhilstInZone and None stop.
        /// </summary>
        public bool ShouldUpdate(bool inZone)
        {
            if (inZone || style == eStyle.ActivateOnZoneEnter)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Must run before OnActiveUpdate, since ai and stalkerAI are only set here; either one may
        /// be absent.
        /// </summary>
        public virtual void OnStartPatrolHere(EntityPatrolBase patrolBase)
        {
            activeTimer = 0;
            ai = patrolBase.Owner.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
            stalkerAI = patrolBase.Owner.GetEntityComponent<EntityComponentAIStalkerBrain>();
        }
        public virtual void OnActiveUpdate(float elapsed, EntityPatrolBase patrolBase)
        {
            if (SetNavigationNow)
            {
                // Re-issued every frame once the delay is met, not just once.
                Transform target_transform = patrolCentre ? patrolCentre.transform : this.transform;
                patrolBase.DirectOwnerToLocation(target_transform);
            }
            UpdateLook(elapsed, patrolBase);

            activeTimer += elapsed;
        }
        public virtual void OnStopPatrolHere(EntityPatrolBase patrolBase)
        {

        }

        /// <summary>
        /// Resolves a look target from lookStyle and passes it on; a null result cancels looking,
        /// so None always cancels.
        /// </summary>
        protected void UpdateLook(float elapsed, EntityPatrolBase patrolBase)
        {
            Object look_target = null;

            switch (lookStyle)
            {
                case eLookStyle.LookAtPlayer:
                    look_target = AppManagerSomerville.Helper_PlayerEntity;
                    break;
                case eLookStyle.LookAtSecondaryTarget:
                    look_target = secondaryLookTarget;
                    break;
                // The curve value at this point's elapsed time picks the target: 2 or more gives
                // the secondary target, 1 up to 2 the player, and below 1 nothing. Example: 1.5
                // looks at the player.
                case eLookStyle.UseCurveToControlLook:
                    {
                        float val = lookAtTargetsCurve.Evaluate(activeTimer);
                        if (val >= 2)
                        {
                            look_target = secondaryLookTarget;
                        }
                        else if (val >= 1)
                        {
                            look_target = AppManagerSomerville.Helper_PlayerEntity;
                        }
                        break;

                    }
            }
            DoSetLook(look_target);
        }
        /// <summary>
        /// The stalker brain takes priority over the general navigation behaviours when both exist;
        /// with neither, nothing happens.
        /// </summary>
        protected virtual void DoSetLook(Object target)
        {

            bool wantDisableLook = target == null;
            if (stalkerAI)
            {
                stalkerAI.HelperSetLook(wantDisableLook ? EntityAICommandSetLook.eAction.CancelLookAt : EntityAICommandSetLook.eAction.SetLookAt, target);
            }
            else if (ai)
            {
                ai.HelperSetLook(wantDisableLook ? EntityAICommandSetLook.eAction.CancelLookAt : EntityAICommandSetLook.eAction.SetLookAt, target);
            }
        }
    }
}
