using UnityEngine;
using Cinemachine;

namespace brivatia
{
    /// <summary>
    /// CinemachineHelperHiveMind is a class that ties cameras to HiveMind instances, useful for boss battles, or dynamic scripted actions against a village, or city scale hivemind
    /// </summary>
    /// <remarks>
    /// Will enable camera target group priority if there is a valid hivemind and target group reference, otherwise lowers the camera priority.  Also populates the target group with the members of the hivemind.
    /// </remarks>
    public class CinemachineHelperHiveMind : CinemachineHelperBase
    {
        public enum eMode
        {
            None = 0,
            OnlyActiveWhenHiveMindActive,
        }
        public eMode mode = eMode.OnlyActiveWhenHiveMindActive;

        [Header("Set this to make camera follow the members of a HiveMind")]
        public HiveMind lookAtHiveMind;
        [Header("Group to use for HiveMind members")]
        public CinemachineTargetGroup targetGroup;
        [Header("Rather than turn camera off we set priority low or high so we get nicer blends from active cameras")]
        public int disablePriority;

        [Header("How big should they be treated")]
        public float groupTargetRadius = 4.0f;

        public int enablePriority = 101;

        protected override void DoValidate()
        {
            base.DoValidate();

            if (targetGroup == null)
            {
                targetGroup = GetComponent<CinemachineTargetGroup>();
            }
        }

        /// <summary>
        /// Updates the target group by the specified elapsed time value
        /// </summary>
        /// <param name="elapsed"></param>
        protected override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // Runs every frame, so camera priority follows the hivemind's state continuously.
            OnUpdateTargetGroup(targetGroup);
        }


        /// <summary>
        /// Activates or deactivates the virtual camera depending on the hivemind state, priority given by EnablePriority or disablePriority
        /// </summary>
        /// <param name="group"></param>
        private void OnUpdateTargetGroup (CinemachineTargetGroup group)
        {
            // Priority is raised only when the hivemind is active, has members and a target group
            // is set; otherwise it drops to disablePriority.
            if (lookAtHiveMind && OnUpdateTargetGroup(this))
            {
                virtualCamera.Priority = enablePriority;
            }
            else
            {
                virtualCamera.Priority = disablePriority;
            }
        }

        /// <summary>
        /// Adds the camera look target for each active member to the target group
        /// </summary>
        /// <param name="helper"></param>
        /// <returns></returns>
        public bool OnUpdateTargetGroup(CinemachineHelperHiveMind helper)
        {
            if (lookAtHiveMind.IsActive && lookAtHiveMind.membership.CurrentMembers.Count > 0)
            {
                var group = helper.targetGroup;

                if (group)
                {
                    float weightTarget = 1.0f;
                    float radius = helper.groupTargetRadius;

                    // The loop starts at -1, so TryGetEntity is also asked for index -1 besides
                    // each member index.
                    for (int i = -1; i < lookAtHiveMind.membership.CurrentMembers.Count; ++i)
                    {
                        var entity = lookAtHiveMind.membership.TryGetEntity(i);
                        if (entity)
                        {
                            var point = entity.GetComponentInChildren<CameraTargetPoint>();
                            var member = point ? point.transform : entity.transform;
                            // Members already in the group are skipped, so repeated frames add
                            // nothing twice; members are never removed here.
                            if (group.FindMember(member) == -1)
                            {
                                group.AddMember(member, weightTarget, radius);
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }

}
