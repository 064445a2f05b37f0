/*
 * Each update, once the game and main player are ready, checks which named shape zones contain the
 * owner's position and writes the results into the shared player status and into the linked
 * state-driven character's permission flags. It then forwards the update to that character. Late
 * update, debug update, teleport and camera pre-render callbacks are passed on to the same
 * character. The character must be assigned before the owner is initialised, because
 * initialisation calls into it without a null check.
 */
using UnityEngine;
using Obi;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityComponentMasterPlayerController")]
    public class EntityComponentMasterPlayerController : EntityComponent
    {
        public StateDrivenCharacterBase stateDrivenCharacter;

        /// <summary>
        /// Base initialisation runs first, then the character initialises itself. The character has
        /// no null check here, so the field has to be set in the inspector.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            stateDrivenCharacter.OnInitialise();
        }

        public override void OnUpdate(float elapsed)
        {
            // Until the game and main player are ready, no zone is sampled and the character is
            // not updated, so every permission flag keeps its last value.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) {
                return;
            }

            // Inside and outside come from two separate trigger zones and are never cleared here,
            // so the environment latches. Leaving a set_env_inside shape keeps Inside until a
            // set_env_outside shape is entered. If both shapes contain the position, the outside
            // check runs second and Outside wins.
            if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerEnvironment != PlayerStatus.ePlayerEnvironment.Inside &&
                ShapeManager.IsInside("set_env_inside", OwnerPositionTracker.position)) {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerEnvironment = PlayerStatus.ePlayerEnvironment.Inside;
            }

            if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerEnvironment != PlayerStatus.ePlayerEnvironment.Outside &&
                ShapeManager.IsInside("set_env_outside", OwnerPositionTracker.position)) {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerEnvironment = PlayerStatus.ePlayerEnvironment.Outside;
            }

            // The zone reference is cleared every frame, so it only survives while the player
            // stays in a no_backtracking_zone shape that has an owning zone. If that zone lacks a
            // BackTrackingPreventionZone component, the lookup leaves it null.
            stateDrivenCharacter.ActiveBackTrackingPreventionZone = null;
            if (ShapeManager.IsInside("no_backtracking_zone", OwnerPositionTracker.position, out var shapePrimitive) && shapePrimitive.ownedByZone)
            {
                stateDrivenCharacter.ActiveBackTrackingPreventionZone = shapePrimitive.ownedByZone.GetComponent<BackTrackingPreventionZone>();
            }

            // Crawl-only zones imply crawling is allowed. Outside them, permission comes from
            // allow_player_crawl, so being only in crawl_only_zone gives crawlingOnlyAllowed true
            // and crawlingAllowed true.
            stateDrivenCharacter.crawlingOnlyAllowed = ShapeManager.IsInside("crawl_only_zone", OwnerPositionTracker.position);
            if (stateDrivenCharacter.crawlingOnlyAllowed) {
                stateDrivenCharacter.crawlingAllowed = true;
            }
            else {
                stateDrivenCharacter.crawlingAllowed = ShapeManager.IsInside("allow_player_crawl", OwnerPositionTracker.position);
            }

            // Unlike crawling, there is no general allow zone for crouching, so outside a
            // crouch_only_zone crouching is always disallowed.
            stateDrivenCharacter.crouchingOnlyAllowed = ShapeManager.IsInside("crouch_only_zone", OwnerPositionTracker.position);
            if (stateDrivenCharacter.crouchingOnlyAllowed) {
                stateDrivenCharacter.crouchingAllowed = true;
            }
            else {
                stateDrivenCharacter.crouchingAllowed = false;
            }
            
            stateDrivenCharacter.slideAllowed = ShapeManager.IsInside("allow_player_slide", OwnerPositionTracker.position);

            stateDrivenCharacter.InNoRunningZone = ShapeManager.IsInside("no_running_zone", OwnerPositionTracker.position);

            // Call OnUpdate for the PlayerCharacterBase only after setting appropriate values from zones
            stateDrivenCharacter.OnUpdate(elapsed);
        }

        public override void OnLateUpdate(float elapsed)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) {
                return;
            }

            stateDrivenCharacter.OnLateUpdate(elapsed);
        }

        public override void OnDebugUpdate(float elapsed)
        {
            stateDrivenCharacter.OnDebugUpdate(elapsed);
        }

        /// <summary>
        /// The character always receives true, whatever isNavLinkTeleport value arrives here.
        /// </summary>
        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            stateDrivenCharacter.OnOwnerTeleported(true);
        }

        /// <summary>
        /// Hands control back to the player by turning off NPC mode on the character. If the owner
        /// has an AI navigation interaction-behaviours component, its follow target is also
        /// cleared.
        /// </summary>
        public void OnResumePlayerControllable()
        {
            stateDrivenCharacter.SetNPCMode(false);
            var interactionBehaviours = owner.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
            if (interactionBehaviours)
            {
                interactionBehaviours.SetFollowTarget(null, false);
            }
        }
        
        public override void OnCameraPreRender()
        {
            base.OnCameraPreRender();
            
            stateDrivenCharacter.OnCameraPreRender();
        }

        /// <summary>
        /// Debug text comes from the character when one is linked. Otherwise an empty string is
        /// returned with false.
        /// </summary>
        public override bool GetDebug(out string text)
        {
            if (stateDrivenCharacter) {
                return stateDrivenCharacter.GetDebug(out text);
            }

            text = "";
            return false;
        }

        /// <summary>
        /// Draws a one-unit yellow arrow from the owner along the yaw taken from historic input
        /// sample 0, and draws nothing when that sample has no primary movement direction. For
        /// example, yaw 90 rotates forward about up to point along +X.
        /// </summary>
        public override void DoEditorOnlyDebugRender()
        {
            if (!HelperEditorSettings.DebugShowEntityDebug)
                return;

            if (stateDrivenCharacter.GetHistoricInput(0).GetYawPrimaryMovementDirection(out float yaw))
            {
                DebugManager.DrawArrow(owner.WorldPosition, Quaternion.AngleAxis(yaw, Vector3.up) * Vector3.forward + owner.WorldPosition, Color.yellow, 0.0f, true, false);
            }
        }
    }
}
