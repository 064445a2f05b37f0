/*
 * Marks a transform as the IK target for one body part and says how its transform reaches the IK
 * manager, which channels it drives and how its weight is shaped; IKPoseFullBody reads these
 * fields when applying a pose.
 */
using UnityEngine;

namespace brivatia
{
#region CharacterPartTransform
    public class IKPoseTarget : MonoBehaviour
    {
        #region Enums
        public enum eUpdateMode
        {
            [Tooltip("Default: Push transforms on update, this is for non moving objects in the world e.g. weapons holding  or items to be carried")]
            PushOnUpdate,

            [Tooltip("For moving objects in the world, we need to wait until the end of the frame to read their position, e.g. lifting heavy objects, grabbing door handles, shaking hands, holding onto objects")]
            PullOnLateUpdate
        }
        #endregion

        #region Variables
        [Header("What part to apply IK to")]
        public BipedIKLerp.eIKPart part = BipedIKLerp.eIKPart.RightHand;
        [Tooltip("Push On Update caches the position and rotation of the IK target during the Update. Use this for things that do not move in the world. Pull On Late Update caches the transform of the target and pulls position and rotation during Late Update, after animation has happened. Use this for things that move in the world.")]
        public eUpdateMode transformUpdateMode = eUpdateMode.PullOnLateUpdate;
        public enum eStyle
        {
            PositionAndRotation,
            PositionOnly,
            RotationOnly_NotSupportedInBipedIKManagerYet
        }
        public eStyle style;
        [Header("For more sophisticated animation control use an anim curve")]
        public bool useAnimtionCurve = false;
        public AnimationCurve animationCurve;
        [Range(0, 1)]
        public float targetWeight = 1;
        #endregion
    }
#endregion
} // namespace brivatia
