/*
 * Loadout that configures a spawned stalker in two steps: the pre-spawn hook passes the chosen
 * variant to the model initialiser, and the spawn hook copies attack, sight, beam, pose and speed
 * settings onto the stalker brain. Several fields act only under a flag or a positive value, so
 * defaults such as -1 or 0 leave the brain's own values in place.
 */
using AK.Wwise;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Configure a stalker upon spawn use this!
    /// </summary>
    public class SpawnerLoadoutStalker : SpawnerLoadout
    {
        /// <summary>
        /// Applied only when attackStyle is ShortDistanceJumpAttack.
        /// </summary>
        [ConditionalHide("attackStyle", (int)EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack)]
        [HeaderAttribute("How close we need to be perform a jump attack")]
        public float stalkerAttackRange = 14;
        
        [HeaderAttribute("Line of sight cone")]
        public float losAngle = 41.2f;
        [HeaderAttribute("How far away can we spot/chase/kill the player from?")]
        public float losDistance = 50;

        /// <summary>
        /// A value of zero or less keeps the spotlight's current angle, even when
        /// overrideBeamValues is on.
        /// </summary>
        [ConditionalHide("overrideBeamValues")]
        public float beamAngleOverride = -1f;

        [ConditionalHide("overrideBeamValues")]
        public float beamDistanceOverride = -1f;

        public float playerFreezeRange = 4;

        [HeaderAttribute("What type of hunter is this Stalker?")]
        public bool startToFollowPlayerIfYouSeeThem = false;
        public EntityComponentAIStalkerBrain.eAttackStyle attackStyle;

        /// <summary>
        /// Only values above zero are applied; 0 leaves the brain's own speed-up setting.
        /// </summary>
        [HeaderAttribute("Should we speed up when we see player?")]
        public float overrideSpeedUpWhenSpotPlayer = 0f;

        [HeaderAttribute("Variation to spawn")]
        public StalkerVariant stalkerVariant;

        [HeaderAttribute("Set this to ignore LOS blockers - lets stalker see through walls!")]
        public bool attackIgnoreGeoBlockers = false;

        public bool overrideBeamValues = false;

        [HeaderAttribute("Toggle beam")]
        public bool advancedBeamLight = false;

        [HeaderAttribute("Allow geometry to block the beam, high performance cost")]
        public bool beamRaycasts = false;

        [HeaderAttribute("Adjust this to set how far ahead of the target we pull the snaker controlling the stalker")]
        public bool overrideAimAheadOfTargetPositionScale = false;
        public float aimAheadOfTargetPositionScale;

        [HeaderAttribute("Pose")]
        public bool crouch;

        [HeaderAttribute("DEPRECATING - Please use EntityFreezeZone instead for better control")]
        public bool allowPlayerToFreezeWithRedBurst = false;

        /// <summary>
        /// When a variant is set, it is written to the model initialiser found in the owner's
        /// children.
        /// </summary>
        public override void OnPreSpawned(SpawnableItem owner)
        {
            if (stalkerVariant)
            {
                owner.GetComponentInChildren<EntityComponentInitStalkerModel>().stalkerVariant = stalkerVariant;
            }
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            var esc = GetEntityComponent<EntityComponentAIStalkerBrain>(owner);
            
            if (esc)
            {
                esc.SetAttackStyle(attackStyle, startToFollowPlayerIfYouSeeThem);

                if (overrideSpeedUpWhenSpotPlayer > 0)
                    esc.OverrideSpeedUpWhenSpotPlayer = overrideSpeedUpWhenSpotPlayer;

                // The deprecated red-burst freeze flag is copied as is, so leaving it false turns
                // that check off on the brain.
                esc.CheckForPlayerUsingRedCharge = allowPlayerToFreezeWithRedBurst;
                esc.playerFreezeRange = playerFreezeRange;

                // Beam overrides apply only while the brain still holds a spotlight; the light's
                // angle and range are changed first, and then the beam's reference to it is
                // cleared.
                if (esc.losDetector.beam.spotLight)
                {
                    if (overrideBeamValues)
                    {
                        // Example: beamAngleOverride 30 sets the angle to 30, while -1 keeps the
                        // current angle.
                        esc.losDetector.beam.spotLight.spotAngle = beamAngleOverride > 0 ? beamAngleOverride : esc.losDetector.beam.spotLight.spotAngle;
                        esc.losDetector.beam.spotLight.range = beamDistanceOverride > 0 ? beamDistanceOverride : esc.losDetector.beam.spotLight.range;
                    }
                    
                    esc.losDetector.beam.spotLight = null;
                }

                // The line-of-sight cone is always set from losAngle and losDistance, whether or
                // not a spotlight was present.
                esc.losDetector.beam.beamAngle = losAngle;
                esc.losDetector.beam.beamDistance = losDistance;

                esc.stalkerComponent.crouch = crouch;

                if (attackStyle == EntityComponentAIStalkerBrain.eAttackStyle.ShortDistanceJumpAttack)
                {
                    esc.attackTargetWhenInRange = stalkerAttackRange;
                }

                if (overrideAimAheadOfTargetPositionScale)
                {
                    esc.surfaceSnakerMover.surfaceHugger.aimAheadOfTargetPositionScale = aimAheadOfTargetPositionScale;
                }

                // With advancedBeamLight false, which is the default, the beam is disabled.
                esc.disableBeam = !advancedBeamLight;
                esc.beamRaycasts = beamRaycasts;
            }
        }
    }
}
