/*
 * Moves or teleports resolved targets to a destination transform over timeToReach seconds, shaped
 * by animCurve. Interpolation starts from positions captured on the first poll of a run. The
 * player entity goes through OnTeleport, while other targets have their transforms written
 * directly. DoneExecuting completes once accumulated time reaches timeToReach, then drops its
 * cache so the next run recaptures starting positions. Reset zeroes the timer, and EndState snaps
 * every resolved target to the curve's end point.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_MoveObject : LogicCommand_Action
    {
        public Object[] targets;
        public Transform destination;
        public float timeToReach = 0;

        [ConditionalHide("timeToReach", ConditionalHideAttribute.Comparer.NotEqual, 0)]
        public AnimationCurve animCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public bool useRotation;

        private Transform[] transforms;
        private Vector3[] start;
        /// <summary>
        /// Seconds accumulated from Time.deltaTime; only Reset sets it back to zero.
        /// </summary>
        float currentValue;

        public override bool DoneExecuting()
        {
            // Time advances before interpolation, so the first poll already shows one frame of
            // progress.
            currentValue += Time.deltaTime;
            
            int amount = targets.Length;

            if (transforms == null)
            {
                transforms = new Transform[amount];
                start = new Vector3[amount];

                for (int i = 0; i < amount; i++)
                {
                    transforms[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targets[i]);
                    if (transforms[i])
                    {
                        start[i] = transforms[i].position;
                    }
                }
            }

            for (int i = 0; i < amount; i++)
            {
                if (!transforms[i]) continue;
                bool player = false;
                if (AppManagerSomerville.Helper_PlayerEntity && transforms[i].gameObject == AppManagerSomerville.Helper_PlayerEntity.gameObject) player = true;

                // With timeToReach 2 and 1 second elapsed on the linear curve, t is 0.5 and the
                // target sits halfway; timeToReach 0 uses t = 1 and skips the division.
                // Vector3.Lerp clamps t to [0, 1], and the destination is read again on each poll.
                Vector3 position = Vector3.Lerp(start[i], destination.position, timeToReach == 0 ? 1 : animCurve.Evaluate(currentValue / timeToReach));
                Quaternion quaternion = destination.rotation;

                if (player)
                {
                    AppManagerSomerville.Helper_PlayerEntity.OnTeleport(position, quaternion, useRotation);
                }
                else
                {
                    transforms[i].position = position;

                    if (useRotation)
                    {
                        transforms[i].rotation = quaternion;
                    }
                }
            }

            // With timeToReach 0 the first poll completes.
            bool returnValue = (currentValue >= timeToReach);
            // Clearing the cache makes the next run resolve targets and capture fresh start
            // positions.
            if (returnValue) transforms = null;
            return returnValue;
        }

        public override void EndState()
        {
            int amount = targets.Length;

            if (transforms == null)
            {
                transforms = new Transform[amount];
                start = new Vector3[amount];
                for (int i = 0; i < amount; i++)
                {
                    transforms[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targets[i]);
                    if (transforms[i])
                    {
                        start[i] = transforms[i].position;
                    }
                }
            }

            for (int i = 0; i < amount; i++)
            {
                if (transforms[i])
                {
                    // Evaluate(1) is the curve's end value, which is 1 for the default linear
                    // curve and so lands on the destination.
                    transforms[i].position = Vector3.Lerp(start[i], destination.position, animCurve.Evaluate(1.0f));

                    if (useRotation)
                    {
                        transforms[i].rotation = destination.rotation;
                    }
                }
            }
        }

        public override string DebugTextInfo()
        {
            string description = "";

            if (timeToReach > 0)
            {
                description += "Move ";
            }
            else
            {
                description += "Teleport ";
            }

            if (targets != null && targets.Length > 0)
            {
                description += ListObjectNames(targets, " and ");
            }

            description += " to <color=yellow>" + destination.name + "</color>";

            if (timeToReach > 0f)
            {
                description += " in " + timeToReach.ToString() + " seconds";
            }

            return description;
        }

        public override void Reset()
        {
            currentValue = 0;
        }
    }
}
