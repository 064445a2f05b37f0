/*
 * Turns vertical aim input into a pitch angle for a look target. Each update the input picks a
 * target angle around centreAngle, and Utils.ApproachPerFrame moves aimAngle toward it. aimTarget
 * is then placed off visualParent along the owner's forward, rotated by aimAngle about
 * visualParent's right axis. The POIBase on aimTarget, cached in OnInitialise, is enabled only
 * while there is input or the angle is not zero.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemLampHelmet : CharacterItemBase
    {
        [Header("Aiming")]
        [SerializeField]
        private Transform aimTarget;
        [SerializeField]
        private float centreAngle;
        [Space]
        [SerializeField]
        private float maxInput = 1;
        [SerializeField]
        private float minInput = -1;
        [Space]
        [SerializeField]
        private float maxAngle = 90;
        [SerializeField]
        private float minAngle = -90;
        [Space]
        [SerializeField]
        private float aimSpeed = 360;
        /// <summary>
        /// Kept between frames, so the angle travels back toward centreAngle gradually once input
        /// stops.
        /// </summary>
        private float aimAngle = 0;
        private Vector2 user_input_aim_2d;

        private POIBase pointOfInterest;

        public override void OnInitialise(EntityComponentItemController _owner)
        {
            base.OnInitialise(_owner);
            pointOfInterest = aimTarget.GetComponent<POIBase>();
        }

        public override void OnUpdate(float elapsed)
        {
            // early out for unequipped items
            if (visualStatus == eVisualStatus.None)
            {
                return;
            }
            user_input_aim_2d = Vector2.zero;
            owner.OnGetUserInputs(out user_input_aim_2d.x, out user_input_aim_2d.y);

            // we will start looking wherever you last told us
            bool shouldLook = (aimAngle != 0 || user_input_aim_2d.sqrMagnitude!=0);
            // Keeps the point of interest active while aimAngle is nonzero after input stops, and
            // turns it off only once both the angle and the input are zero.
            pointOfInterest.enabled = shouldLook;

            // check inputs
            float target_angle = centreAngle;
            // Up and down input use separate ranges: 0..maxInput onto 0..maxAngle and minInput..0
            // onto minAngle..0. Zero input leaves the target at centreAngle.
            if (user_input_aim_2d.y > 0) // look up
            {
                target_angle += Utils.RangeToRange(user_input_aim_2d.y, 0, maxInput, 0, maxAngle);
            }
            else if (user_input_aim_2d.y < 0)
            {
                target_angle += Utils.RangeToRange(user_input_aim_2d.y, minInput, 0, minAngle, 0);
            }
            
            // rotate towards the target
            aimAngle = Utils.ApproachPerFrame(aimAngle, target_angle, aimSpeed * elapsed, aimSpeed * elapsed);

            // set point of interest
            aimTarget.position = visualParent.position + (Quaternion.AngleAxis(aimAngle, visualParent.right) * owner.transform.forward);
        }


    }
}
