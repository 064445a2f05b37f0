/*
 * Tracks how far a target has moved along the line from startPoint to endPoint, eases a 0..1
 * progress value toward that point, and pushes each change to a list of receivers. The target is
 * the player's position tracker unless user is set, and it is resolved lazily once the game and
 * player are ready. A direction mode can make progress only rise or only fall. The IHave01Control
 * members expose the progress field to inspector tools.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace brivatia
{
    public class PositionProgress : MonoBehaviour, IHave01Control
    {
        [SerializeField, Header("Leave null to use Player")] private UnityEngine.Object user;
        [Space]
        public Transform startPoint;
        public Transform endPoint;
        [Space]
        [SerializeField, Range(0, 1)] private float progress;
        public float timeToReach;
        public eMovementDirection MovementDirection;
        [Space]
        public List<SceneCommunicatorReceiver> receivers = new List<SceneCommunicatorReceiver>();

        Transform target;
        /// <summary>
        /// The furthest progress the target has earned so far. In the one-way modes it only
        /// ratchets, so moving back does not lower it.
        /// </summary>
        float targetprogress;
        
        void Start()
        {
            // Starting at the end that matches the mode lets the ratchet work: decreasing starts
            // at 1 so Min can lower it. Receivers get the starting value once.
            progress = MovementDirection == eMovementDirection.ValueCanOnlyDecrease ? 1 : 0;
            targetprogress = progress;
            UpdateReceivers();
        }

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (!target)
                {
                    if (!user)
                    {
                        target = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                    }
                    else
                    {
                        target = user.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
                    }
                }
                
                if (!target)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // PositionOnLine gives the target's place between the two points and is recomputed
            // every frame.
            var playerProgress = startPoint.position.PositionOnLine(endPoint.position, target.position);
            switch (MovementDirection)
            {
                case eMovementDirection.Either:
                    targetprogress = playerProgress;
                    break;
                case eMovementDirection.ValueCanOnlyIncrease:
                    // In the one-way modes targetprogress starts at 0 when increasing and at 1
                    // when decreasing.
                    targetprogress = Mathf.Max(targetprogress, playerProgress);
                    break;
                case eMovementDirection.ValueCanOnlyDecrease:
                    targetprogress = Mathf.Min(targetprogress, playerProgress);
                    break;
            }

            if (progress != targetprogress)
            {
                // Progress moves 1 / timeToReach per second, so it moves 0.5 per second when
                // timeToReach is 2; a value of 0 jumps straight to the target. Receivers are
                // notified only when progress changed.
                progress = Mathf.MoveTowards(progress, targetprogress,
                    timeToReach == 0 ? 1 : Time.deltaTime * 1 / timeToReach);
            
                UpdateReceivers();    
            }
        }

        void UpdateReceivers()
        {
            var count = receivers.Count;
            for (int i = 0; i < count; i++)
            {
                receivers[i].OnReceive(progress);
            }
        }

        public float Get01Value()
        {
            return progress;
        }

        public bool Contains(SceneCommunicatorReceiver receiver)
        {
            return receivers.Contains(receiver);
        }

        public string Get01FieldSerialName()
        {
            // Must match the serialized field name progress, so renaming that field means changing
            // this string too.
            return "progress";
        }

        public string Get01FieldDisplayName()
        {
            return "Position progress";
        }

        public Color Get01OutlineColour()
        {
            return Color.cyan;
        }

        private void OnValidate()
        {
            // Changes in the editor push the current progress to receivers. On finding an empty
            // entry it removes it and stops, leaving later entries for the next validation.
            var count = receivers.Count;

            for (int i = 0; i < count; i++)
            {
                if (!receivers[i])
                {
                    receivers.RemoveAt(i);
                    return;
                }

                receivers[i].OnReceive(progress);
            }
        }

        public enum eMovementDirection
        {
            Either,
            ValueCanOnlyIncrease,
            ValueCanOnlyDecrease
        }
    }
}
