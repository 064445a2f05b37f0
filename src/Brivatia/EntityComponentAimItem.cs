/*
 * Points held items at a target and drives hand IK to match. PickupItem and AimTowardsTarget set
 * the right hand's item pivot and target. Each OnUpdate turns the hand's stored direction toward
 * the target, or toward the owner's forward when not aiming. It then puts the pivot that far from
 * a local aim centre and sets full-weight positional IK for that hand there.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityComponentAimItem")]
    public class EntityComponentAimItem : EntityComponent
    {

        [SerializeField]
        [ScenePoint(Space.Self, false)]
        private Vector3 aimCentre;

        /// <summary>
        /// Must be assigned in the inspector; HandleAiming uses it without a null check.
        /// </summary>
        [SerializeField]
        private EntityComponentIKManagerBiped ikManager;

        [SerializeField]
        private float aimDistance = 0.5f;

        [SerializeField]
        private float aimSpeed = 10.0f;

        /// <summary>
        /// Unit-length start direction, so on the first frames the item swings up from straight
        /// down.
        /// </summary>
        private Vector3 leftHandTarget = Vector3.down;
        private Vector3 rightHandTarget = Vector3.down;

        private Transform leftHandAimTarget;
        private Transform rightHandAimTarget;

        private Transform leftHandItemPivot;
        private Transform rightHandItemPivot;

        private bool isLeftHandAiming;
        private bool isRightHandAiming;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (leftHandItemPivot)
            {
                // A hand is processed only while it holds a pivot; an aim target with no item does
                // nothing.
                HandleAiming(isLeftHandAiming, leftHandAimTarget, leftHandItemPivot, ref leftHandTarget, BipedIKLerp.eIKPart.LeftHand);
            }

            if (rightHandItemPivot)
            {
                HandleAiming(isRightHandAiming, rightHandAimTarget, rightHandItemPivot, ref rightHandTarget, BipedIKLerp.eIKPart.RightHand);
            }
        }

        private void HandleAiming(bool isAiming, Transform aimTarget, Transform itemPivot, ref Vector3 targetDir, BipedIKLerp.eIKPart iKPart)
        {
            // aimCentre is a local point, so it is transformed into world space and turns with the
            // object.
            Vector3 centre = this.transform.TransformPoint(aimCentre);
            // Turns by at most aimSpeed * Time.deltaTime radians per frame, with no change in
            // length, so targetDir stays unit length. For example, 10 at 60 fps is about 0.167 rad
            // (roughly 9.5 degrees) per frame. When aiming, aimTarget must be set.
            targetDir = Vector3.RotateTowards(targetDir, isAiming ? (aimTarget.position - centre).normalized : owner.transform.forward, aimSpeed * Time.deltaTime, 0f);

            // Because targetDir is unit length, the pivot always sits exactly aimDistance from the
            // centre.
            Vector3 aimPoint = centre + targetDir * aimDistance;
            itemPivot.position = aimPoint;
            itemPivot.rotation = Quaternion.LookRotation(targetDir);

            ikManager.bipedIKManager.SetPositionalIK(iKPart, 1f, aimPoint, this.gameObject);
        }

        public void PickupItem(Transform itemPivot)
        {
            rightHandItemPivot = itemPivot;
        }

        public void DropItems()
        {
            rightHandItemPivot = leftHandItemPivot = null;
        }

        public void AimTowardsTarget(Transform aimTarget)
        {
            rightHandAimTarget = aimTarget;
            isRightHandAiming = true;
        }

        /// <summary>
        /// Only a hand whose target matches is cleared; its item stays held and swings back toward
        /// the owner's forward.
        /// </summary>
        public void RemoveAimTarget(Transform aimTarget)
        {
            if (leftHandAimTarget == aimTarget)
            {
                leftHandAimTarget = null;
                isLeftHandAiming = false;
            }

            if (rightHandAimTarget == aimTarget)
            {
                rightHandAimTarget = null;
                isRightHandAiming = false;
            }
        }

        /// <summary>
        /// Keeps the stored targets, so a later aim needs AimTowardsTarget again to set the flag.
        /// </summary>
        public void StopAiming()
        {
            isRightHandAiming = isLeftHandAiming = false;
        }
    }
}
