/*
 * Moves an entity toward a beam destination when a beam emitter asks, and can destroy it on
 * arrival. RequestBeamUp resolves the destination, records the start and end points, switches on
 * the start visuals and sets IsBeingBeamedUp. OnUpdate then eases the owner from start to end over
 * beamPeriod and clears the flag at the end. AmIDetected returns false here, so the emitter's
 * search finds only subclasses that override it.
 */
using UnityEngine;

namespace brivatia
{
    // the logic to actually beam us up
    public class EntityComponentBeamUpTarget : EntityComponent
    {
        public bool destroyEntityOnceBeamedUp = true;


        public GameObject enableWhenBeamUpStarts;


        /// <summary>
        /// Set only by a successful RequestBeamUp and cleared when the move finishes. Emitters read
        /// it to avoid restarting a beam-up.
        /// </summary>
        public bool IsBeingBeamedUp { get; protected set; } = false;

        public virtual bool AmIDetected(LOSDetector detector)
        {
            return false;
        }

        // callback from the beam emitter
        public virtual void RequestBeamUp(Object beamUpTargetLocation)
        {
            // Requests that arrive while a move is in progress are ignored, so the start point and
            // timer are not reset.
            if (!IsBeingBeamedUp)
            {
                Transform target = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(beamUpTargetLocation, false);
                if (target)
                {
                    // turn stuff on
                    Utils.EnsureActive(enableWhenBeamUpStarts, true);

                    modeTimer = 0;
                    beamStart = OwnerPositionTracker.position;
                    beamEnd = target.position;

                    IsBeingBeamedUp = true;
                }
                else
                {
                    // error dialog
                    DebugManager.PostErrorDialog("RequestBeamUp Failed", string.Format("Failed to resolve BeamMeUp target for {0}", owner.name), "ok", true);
                }
                
            }
        }

        #region Overrides
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // should we perform re-target movement?
            if (IsBeingBeamedUp)
            {
                modeTimer += elapsed;

                // On the frame the period is reached, the percent is forced to exactly 1, so the
                // owner lands on beamEnd.
                bool end_move = modeTimer >= beamPeriod;

                // For example, 1 s into the 4 s period gives 0.25 before easing.
                float percent = end_move ? 1.0f : modeTimer / beamPeriod;

                Vector3 new_pos = Vector3.Lerp(beamStart, beamEnd, Brivatia.Ease.GetValue(beamEaseCurve, percent));

                owner.MoveToNewPosition(new_pos, false);

                if (end_move)
                {
                    // The flag clears before any destruction. If the entity is kept, it remains at
                    // beamEnd and can be beamed up again.
                    IsBeingBeamedUp = false;

                    if (destroyEntityOnceBeamedUp)
                    {
                        AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(owner);
                    }
                }
            }
        }
        #endregion

        float modeTimer = 0f;

        private float beamPeriod = 4f;
        private Brivatia.EaseTypes beamEaseCurve = Brivatia.EaseTypes.EaseOutCubic;

        Vector3 beamStart;
        Vector3 beamEnd;
    }

}
