/*
 * Moves a look-at point around the player by cycling through groups of target transforms. A delay
 * phase, during which the point reports inactive, alternates with a staring phase that visits a
 * randomly chosen number of targets from the next group and sweeps the direction between
 * consecutive targets. GetNextTarget is the state-machine step that sets the timer, the sweep
 * period and the stage length. OnUpdate accumulates time, steps when a stage runs out and computes
 * localLocation, which GetPOILocation turns into a world point. Start runs one step first, and the
 * subclass reads delaying to see when a sequence has finished.
 */
using System;
using System.Collections.Generic;
using Cinemachine.Utility;
using Brivatia;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace brivatia
{
    public class POIAnimated : POIBase
    {
        [Header("Here we define target groups player will randomly look at")]
        public List<TargetGroup> groups;
        [Header("This is the centre of our targets - this is what the spherical lerping is centred on")]
        public Transform targetCentre;
        [Header("How fast head turns per second to look between targets")]
        public float headTurnRate = 90.0f;
        [Header("Curve to describe how we look from target to target")]
        public AnimationCurve lookCurve;

        [Header("Options for how long we spend staring at target - Randomly Chosen")]
        public float[] stareAtTargetPeriods = new float[] { 0.1f };
        [Header("Options for how long we spend not looking around - Randomly Chosen")]
        public float[] nonStaringPeriods = new float[] { 0.5f, 1.0f };
        [Header("How many targets shall we look at in one go - Randomly Chosen")]
        public int[] targetsToLookAtChoices = new int[] { 2, 2, 2, 3 };

        private Vector2 movementPeriodRange = new Vector2(0.2f, 0.2f);

        private Vector3 lastTargetPosition;
        private bool lastTargetValid;
        
        /// <summary>
        /// Starts true so the step run from Start opens a staring phase at once.
        /// </summary>
        protected bool delaying = true;
        private int nextTargetIndex = 0;
        private int groupIndex = 0;
        private float timer = 0.0f;
        private float currentAnimationPeriod;
        private float timeTillNextStage;
        private int targetsToView;

        private Vector3 localLocation;

        private List<Transform> targetPoints
        {
            get { return groups[groupIndex].points; }
        }

        public override Vector3 GetPOILocation()
        {
            return GetPositionRelativeToOwner(localLocation);
        }

        private void GetNextTarget()
        {
            timer = 0.0f;

            // The target just finished becomes the start of the next sweep; it is read before
            // nextTargetIndex advances below.
            lastTargetPosition = targetPoints[nextTargetIndex].localPosition;
            lastTargetValid = true;

            // Leaving a delay moves to the next group (wrapping, so a single group repeats) and
            // picks how many targets to view. The start is marked invalid so the first target
            // snaps in instead of sweeping.
            if (delaying)
            {
                delaying = false;
                
                groupIndex++;
                groupIndex %= groups.Count;
                
                targetsToView = targetsToLookAtChoices[Random.Range(0, targetsToLookAtChoices.Length)];
                lastTargetValid = false;
            }
            else
            {
                // The snapped-in first target also uses up a view, so a choice of 2 shows that
                // target and one more before a delay begins.
                targetsToView--;
                if (targetsToView <= 0)
                {
                    delaying = true;
                }
            }
            
            if(delaying)
            {
                // A zero period makes OnUpdate use a lerp value of 0, so the delay holds the last
                // direction.
                currentAnimationPeriod = 0.0f;
                timeTillNextStage = nonStaringPeriods[Random.Range(0, nonStaringPeriods.Length)];
                return;
            }
            
            nextTargetIndex = (nextTargetIndex + 1) % (targetPoints.Count);

            if (lastTargetValid)
            {
                float angle = Vector3.Angle(lastTargetPosition, targetPoints[nextTargetIndex].localPosition);

                // Sweep time scales with the angle between the two local position vectors: 60
                // degrees at 90 per second gives about 0.67 s, which is then added to the stare
                // time.
                currentAnimationPeriod = angle / (headTurnRate);
            }
            else
            {
                currentAnimationPeriod = 0.3f; //Snap In
            }

            timeTillNextStage = stareAtTargetPeriods[Random.Range(0, stareAtTargetPeriods.Length)];
            timeTillNextStage += currentAnimationPeriod;
        }

        private void Start()
        {
            GetNextTarget();
        }

        public override bool IsActive => !delaying;

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            
            timer += elapsed;

            // At most one step runs per frame, and GetNextTarget resets timer to 0, so any
            // overshoot past the stage end is dropped.
            if (timer >= timeTillNextStage)
            {
                GetNextTarget();
            }

            if (lastTargetValid)
            {
                float lerpValue = 0.0f;
                if (currentAnimationPeriod > 0.0f)
                {
                    // Progress is clamped at 1 so the point rests on the target for the stare
                    // time; 0.15 s into a 0.3 s sweep gives 0.5 before the curve reshapes it.
                    lerpValue = Mathf.Min(timer / currentAnimationPeriod, 1.0f);
                    lerpValue = lookCurve.Evaluate(lerpValue);
                }

                localLocation = Vector3.Slerp(lastTargetPosition.normalized,
                    targetPoints[nextTargetIndex].localPosition.normalized, lerpValue);

            }
            else
            {
                localLocation = targetPoints[nextTargetIndex].localPosition;
            }


            if (HelperEditorSettings.DebugShowLivePOI && IsActive)
            {
                if (lastTargetValid)
                {
                    DebugManager.DrawCross(GetPositionRelativeToOwner(lastTargetPosition), 0.05f, Color.yellow);
                }

                Color debugColour = groupIndex == 0 ? Color.red : Color.blue;
                DebugManager.DrawArrow(GetPositionRelativeToOwner(Vector3.zero),
                    GetPositionRelativeToOwner(localLocation), debugColour, 0f, true, false);
            }
        }

        private Vector3 LocalCentre
        {
            get { return targetCentre.position; }
        }

        /// <summary>
        /// Only direction counts. Non-zero input is normalised, offset by targetCentre's local
        /// position, then rotated and moved by the player's position tracker, or by this transform
        /// when there is no player entity.
        /// </summary>
        private Vector3 GetPositionRelativeToOwner(Vector3 local)
        {
            if (local != Vector3.zero)
            {
                local = local.normalized;
            }

            var playerPT = AppManagerSomerville.Helper_PlayerEntity
                ? AppManagerSomerville.Helper_PlayerEntity.PositionTracker
                : transform;

            Vector3 adjustPoint = playerPT.rotation * (local + targetCentre.localPosition) + playerPT.position;
            
            return adjustPoint;
        }

        [Serializable]
        public class TargetGroup
        {
            public List<Transform> points;
            public bool showDebug;
            public Color debugColor = Color.white;
        }
    }
}
