/*
 * Each frame, once the game and main player are ready, this component gives an aim point to the
 * player's interaction controller (when includePlayer is set) and to the interaction controller of
 * every current member of the master hive mind group. A controller's aim is switched on only when
 * the control object allows it and the character faces the target within limitAimAngle; otherwise
 * it is switched off. Look targets are set alongside the aim, for NPCs only when
 * makeNPCsLookAtTargetToo is set. The member list is read through the membership property from
 * HiveMindGroupMonitor.GetMasterGroup.
 */
using UnityEngine;

namespace brivatia
{
    // ============================================================================================

    public class HiveMindGroupAim : MonoBehaviour
    {
        //-------------------------------------------------------------------------------------------------
        // Membership
        public HiveMindGroupMonitor membership
        {
            // Looked up again on every access, including each loop pass in Update; it is null
            // until the game is ready, which the early return in Update guards against.
            get { return HiveMindGroupMonitor.GetMasterGroup(); }
        }

        //-------------------------------------------------------------------------------------------------
        // Aiming behaviour
        public Transform                   targetToAimAt;
        [Header("Make player aim too?")]
        public bool                        includePlayer = true;
        [Header("Make the NPC user look at target too - note player uses the POI system for looking at things")]
        public bool                        makeNPCsLookAtTargetToo = true;
        /// <summary>
        /// Compared with the absolute flat facing angle, so 90 allows up to 90 degrees to either
        /// side; zero or less turns the check off.
        /// </summary>
        [Header("Don't aim/look if facing away from target - set to 0 to always aim/look")]
        public float                       limitAimAngle = 90f;
        /// <summary>
        /// Left null, aiming is always allowed; when set, aiming follows whether that object is
        /// active in the hierarchy.
        /// </summary>
        [Header("Add a control gameobject here to decide when the aiming is active")]
        public GameObject                  onOffControlObject = null;

        //-------------------------------------------------------------------------------------------------

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            // isOn is false when the control object or one of its parents is inactive.
            bool isOn = onOffControlObject == null || onOffControlObject.activeInHierarchy;
            // With no target the aim point falls back to the world origin, and the look calls
            // below are skipped.
            Vector3 target = targetToAimAt != null ? targetToAimAt.position : Vector3.zero;

            if (includePlayer)
            {
                // isOn short-circuits, so the facing test is skipped while aiming is off.
                bool facingTarget = isOn && AreWeFacing(AppManagerSomerville.Helper_PlayerInteractionController, target);
                EntityComponentInteractionController player = AppManagerSomerville.Helper_PlayerEntity.cached_EntityComponentInteractionController;
                // Called even when facingTarget is false, so the player's aim is switched off each
                // frame rather than left at its last state.
                TrySetAim(player, facingTarget, target);

                // The player's look target does not depend on makeNPCsLookAtTargetToo, and it is
                // only ever set here, never cleared.
                if (facingTarget && targetToAimAt != null)
                    player.SetLookTarget(targetToAimAt.gameObject);
            }

            for (int i = 0; i < membership.CurrentMembers.Count; i++)
            {
                EntityComponentHiveMindUser member = membership.CurrentMembers[i];
                // Members that are null or have no interaction controller are skipped, since both
                // the facing test and the aim call need the controller.
                if (member != null 
                 && member.NavigationInteractionBehaviour.interactionController != null)
                {
                    // Same rule as for the player: aim only while on and facing, and aim is turned
                    // off otherwise.
                    bool facingTarget = isOn && AreWeFacing(member.NavigationInteractionBehaviour.interactionController, target);
                    TrySetAim(member.NavigationInteractionBehaviour.interactionController, facingTarget, target);

                    if (facingTarget && makeNPCsLookAtTargetToo && targetToAimAt != null)
                        member.NavigationInteractionBehaviour.interactionController.SetLookTarget(targetToAimAt.gameObject);
                }  
            }
        }

        //-------------------------------------------------------------------------------------------------
        private bool AreWeFacing(EntityComponentInteractionController interactionController, Vector3 target)
        {
            // A limit of zero or below counts every direction as facing.
            if (limitAimAngle <= 0f)
                return true;

            // Example: with a limit of 90, an angle of -120 gives 120, which is over 90, so the
            // character is treated as facing away.
            return Mathf.Abs(interactionController.GetOwner().Helper_FlatFacingAngle(target)) <= limitAimAngle;
        }

        //-------------------------------------------------------------------------------------------------
        private void TrySetAim(EntityComponentInteractionController interactionController, bool isActive, Vector3 target)
        {
            // Passes isActive straight through, so a false value actively turns the aim off on
            // that controller.
            interactionController.SetAimTarget(isActive, target);
        }

        //-------------------------------------------------------------------------------------------------
    }
}
