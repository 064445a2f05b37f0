/*
 * Animator state behaviour that reports state entry and exit to the drone brain owning the
 * animated object, passing itself with true on entry and false on exit. The brain is found through
 * an EntityOwner component on the animator's object and cached after the first successful lookup.
 * Its fields carry a look style and a special move with radius, period and angle for the state.
 */
using UnityEngine;

namespace brivatia
{
    public class DroneAnimatorData : StateMachineBehaviour
    {
        [Header("Give this a name for easier debugging")]
        public string debugName = "NoName";


        // Set data to override standard AI behaviours during this state such as look and loco
        //
        [Header("Set data to override standard AI behaviours during this state such as look and loco")]
        public eLookStyle lookStyle = eLookStyle.None;
        public enum eLookStyle
        {
            None,
            LookUpAtPlayer,
            LookDownAtFloor
        }

        // Special Move Data
        //
        public eSpecialMove specialMove = eSpecialMove.None;
        public float SpecialMoveRadius = 1.0f;
        public float SpecialMovePeriod = 2.0f;
        public float SpecialMoveAngle = 180.0f;
        public enum eSpecialMove
        {
            None,
            MainTalkerRollAroundInCircle,
            MainTalkerHeadShake,
            EverybodyHeadShake,
            MainTalkerHeadNod,
            EverybodyHeadNod,
        }

        private EntityComponentAICleanerDroneBrain cachedOwner;
        /// <summary>
        /// Looks up only while nothing is cached, so a missing EntityOwner or brain is retried on
        /// every call. Returns null when none is found.
        /// </summary>
        private EntityComponentAICleanerDroneBrain GetOwner(Animator animator)
        {
            if (!cachedOwner)
            {
                var kid = animator.gameObject.GetComponent<EntityOwner>();
                if (kid)
                {
                    cachedOwner = kid.owner.GetEntityComponent<EntityComponentAICleanerDroneBrain>();
                }
            }
            return cachedOwner;
        }


        // Use as little as possible. Entry and Exit should be used instead
        //
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);

        }


        /// <summary>
        /// Registers this state's data with the brain; does nothing if no brain is found.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            var kidOwner = GetOwner(animator);
            if (kidOwner)
            {
                kidOwner.SetDroneAnimatorData(this, true);
            }
        }


        /// <summary>
        /// Withdraws this state's data from the brain by passing false.
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            var kidOwner = GetOwner(animator);
            if (kidOwner)
            {
                kidOwner.SetDroneAnimatorData(this, false);
            }
        }
    }
}
