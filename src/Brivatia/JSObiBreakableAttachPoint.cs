/*
 * Breaks a rope attachment after a sustained pull. Each frame, Update first checks the gates: the
 * owning interaction must be in use, a prerequisite break must have happened, and sediment must
 * not exceed the release threshold. It then decides whether the node is being pulled and builds up
 * time while it is. When that time reaches the node's pull period, DoBreakage disables this
 * component and the listed components and turns on the break object. NodeDetails must be assigned
 * before anything runs, and chained breaks are ordered by reading another point's HasBroken.
 */
using Obi;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Obi/JSObiBreakableAttachPoint")]
    public class JSObiBreakableAttachPoint : MonoBehaviour
    {
        [Header("With an obiRope the ropes live length will be used for breakage control")]
        public ObiRope obiRope;
        [Header("If this can only be broken when an interaction is in use - set the interaction here")]
        public CharacterItemInteractionBase owningInteraction;
        [Header("Want an effect when the break occurs etc - add something to turn on here")]
        public GameObject enableOnBreak;
        [Header("Here you should add the ObiParticleAttachment component that will break")]
        public MonoBehaviour[] componentsToDisableOnBreak;
        [Header("If this needs to be pulled in a certain direction to cause break set that here")]
        public bool canOnlyBreakFromCertainAngles;
        [Range(0,360)]
        public float breakingYawAngle = 180;
        [Range(0,170)]
        public float breakingYawRange = 90;
        [Header("Is there another break before we should break - if so set that here")]
        public JSObiBreakableAttachPoint preventBreakingUntilThisHasBrokenFirst;
        public JSObiNodeDetails NodeDetails { get; set; }

        /// <summary>
        /// Seconds the break condition has held without a gap; any frame where it fails resets this
        /// to zero, so the pull must be continuous.
        /// </summary>
        protected float pullingTimer = 0;
        
        protected bool weAreBroken = false;

        public bool HasBroken()
        {
            return weAreBroken;
        }

        private void Update()
        {
            bool abort = false;
            bool shouldBreak = false;
            // Without node details there is no period, threshold or feedback target, so the whole
            // update is skipped.
            if (!NodeDetails)
            {
                return;
            }
            //are we holding on to the item
            if (owningInteraction && !owningInteraction.IsInUse)
            {
                abort = true;
            }

            if (!abort && preventBreakingUntilThisHasBrokenFirst && !preventBreakingUntilThisHasBrokenFirst.HasBroken())
            {
                abort = true;
            }

            brivatia.SedimentChunk.QueryResult sedimentChunkQueryResult = default;
            // Sediment only blocks breaking when a query result is ready this frame and its count
            // of nodes with any fill is above the release threshold; if no result is ready, this
            // gate lets the pull through.
            if (!abort && NodeDetails.queryVolume && NodeDetails.queryVolume.TryGetAsyncQueryResult(out sedimentChunkQueryResult) && sedimentChunkQueryResult.nodesWithAnyFillProportion > NodeDetails.sedimentReleaseThreshold)
            {
                abort = true;
            }

            float stretch = 0;
            if (!abort)
            {
                // Reached only after the sediment gate passes, so a sediment-locked node then
                // breaks on time alone, and stretch stays 0 for feedback.
                if (NodeDetails.queryVolume && NodeDetails.nodeType == JSObiNodeDetails.eType.LockedInPlaceBySediment)
                {
                    shouldBreak = true;
                } 
                else if (obiRope && ObiUtils.IsRopeStretched(obiRope, 1.0f, out stretch))
                {
                    shouldBreak = IsPullAngleOkay();
                }
            }

            if (shouldBreak)
            {
                pullingTimer += Time.deltaTime;
                // With a pull period of 2 seconds at 60 frames per second, about 120 pulling
                // frames in a row trigger the break.
                if (pullingTimer >= NodeDetails.pullPeriod)
                {
                    DoBreakage();
                }
            }
            else
            {
                pullingTimer = 0;
            }

            if (NodeDetails.pullingFeedbackTransmitter)
            {
                // Feedback comes from pullingTimer measured against pullPeriod, so it drops back
                // as soon as the timer resets after the pull stops.
                float value = Utils.RangeToRange(pullingTimer, 0, NodeDetails.pullPeriod, NodeDetails.pullingFeedbackRange.x, NodeDetails.pullingFeedbackRange.y);
                NodeDetails.pullingFeedbackTransmitter.OnTransmit(value);
            }

            if (NodeDetails.stretchFeedbackTransmitter)
            {
                // stretch stays 0 on frames that aborted, on sediment-locked nodes and when no
                // rope is set.
                NodeDetails.stretchFeedbackTransmitter.OnTransmit(stretch);
            }
        }

        bool IsPullAngleOkay()
        {
            return true;
        }

        void DoBreakage()
        {
            // Turning the component off stops Update, so the break runs once; weAreBroken then
            // lets dependent points start their own checks.
            enabled = false;
            weAreBroken = true;
            Utils.EnsureActive(enableOnBreak, true);
            for (int i = 0; i < componentsToDisableOnBreak.Length; i++)
            {
                componentsToDisableOnBreak[i].enabled = false;
            }
        }
    }
}
