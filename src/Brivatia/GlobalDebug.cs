/*
 * Looks up player values by enum for debugging. The component stores itself as the static instance
 * in Start, and GetAsFloat forwards each request to the player's state-driven character. Get
 * returns null until some instance has started, and the last instance to start replaces any
 * earlier one.
 */
using UnityEngine;


namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/GlobalDebug")]
    public class GlobalDebug:MonoBehaviour
    {
        /// <summary>
        /// By default C# numbering, TOTAL's value equals the number of entries before it, None
        /// included.
        /// </summary>
        public enum eVariable
        {
            None = 0,

            VerticalSpeed_FLOAT,
            HorizontalSpeed_FLOAT,
            ForwardAcceleration_FLOAT,
            DampedVerticalAcceleration_FLOAT,
            YawSpeed_FLOAT,
            FallCrouchAmount_FLOAT,
            FloorPitch_FLOAT,
            FluidWadeDepth_FLOAT,
            SwimTurnRate_FLOAT,
            SwimTwistRate_FLOAT,

            IsDoing180_BOOL,

            PrimaryInputRawHorizontal_FLOAT,
            PrimaryInputRawVertical_FLOAT,
            SecondaryInputRawHorizontal_FLOAT,
            SecondaryInputRawVertical_FLOAT,
            PrimaryActionHeld_BOOL,
            SecondaryActionHeld_BOOL,

            IsOnFoot_BOOL,
            IsSwimming_BOOL,
            IsClimbingLadder_BOOL,
            IsSidling_BOOL,
            IsFalling_BOOL,
            
            PrimaryInputScreenAlignedWorldX_FLOAT,
            PrimaryInputScreenAlignedWorldY_FLOAT,
            PrimaryInputScreenAlignedWorldZ_FLOAT,
            SecondaryInputScreenAlignedWorldX_FLOAT,
            SecondaryInputScreenAlignedWorldY_FLOAT,
            SecondaryInputScreenAlignedWorldZ_FLOAT,

            PrimaryInputPlayerFacingZ_FLOAT,
            SecondaryInputPlayerFacingZ_FLOAT,

            ForwardVelocity_FLOAT,
            InLandingRecoveryAfterFall_BOOL,

            DistanceFromSheerDrop_FLOAT,
            SheerDropDepth_FLOAT,
            DistanceFromBlocker_FLOAT,
            BlockerHeight_FLOAT,
            POIFacingYaw_FLOAT,
            POIFacingPitch_FLOAT,

            SideObstacle_FLOAT,
            IsDraggingOrPushingHeavyItem_BOOL,

            TOTAL
        }
        
        static GlobalDebug instance;
        public static GlobalDebug Get() { return instance; }

        void Start()
        {
            instance = this;
        }

        /// <summary>
        /// Value starts at 0 so it is defined when there is no player character. Once TryGetFloat
        /// runs, whatever it writes stands, whether or not it succeeds.
        /// </summary>
        public bool GetAsFloat(eVariable variable, out float value)
        {
            value = 0.0f;
            var playerCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            if (playerCharacter && playerCharacter.TryGetFloat(variable, out value))
            {
                return true;
            }
            return false;
        }
    }
}
