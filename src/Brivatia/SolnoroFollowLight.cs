/*
 * Turns this object toward a target while the target is inside a surveillance zone, and briefly
 * toward a rock when the rock enters that zone. The target is resolved once, after the game and
 * main player are ready, and falls back to the player's position tracker when none is set. A rock
 * entering the zone starts a look that lasts up to lookAtRockDuration seconds, or ends early if
 * the rock leaves. During that look the target is ignored.
 */
using brivatia;
using UnityEngine;
using Object = UnityEngine.Object;

namespace brivatia
{
    public class SolnoroFollowLight : MonoBehaviour
    {
        [SerializeField]
        private float lookAtSpeed = 2f;
        [SerializeField]
        private float lookAtRockDuration = 2f;

        [Header("Leave Null to use player")]
        [SerializeField]
        private Object targetEntity;

        [SerializeField]
        private Transform rock;
        [SerializeField]
        private ZoneBase surveillanceZone;

        /// <summary>
        /// Starts true, so a rock that is already inside the zone triggers no look until it leaves
        /// and enters again.
        /// </summary>
        private bool rockInside = true;
        
        private Transform target;

        private bool lookingAtRock;

        private bool initialised;
        
        private enum LookingAt
        {
            Nothing,
            Player,
            Rock
        }

        private LookingAt currentLookAt;

        private float elapsed;

        void Initialise()
        {
            target = targetEntity ? ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetEntity) : AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
            initialised = true;

        }
        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) 
                return;
            
            if (!initialised)
                Initialise();

            if (!target)
                enabled = false;
            
            float deltaTime = Time.deltaTime;
            
            if (rock && lookingAtRock)
            {
                if (surveillanceZone.IsInside(rock.position))
                {
                    transform.rotation = Quaternion.RotateTowards(transform.rotation,
                        Quaternion.LookRotation(rock.position - transform.position, transform.up),
                        lookAtSpeed * deltaTime);
                }
                else
                {
                    lookingAtRock = false;
                }

                // elapsed is added after this check, so the look ends on the first frame at or
                // past the duration, such as 2 seconds.
                if (elapsed >= lookAtRockDuration)
                {
                    lookingAtRock = false;
                }

                elapsed += deltaTime;

                // Returning here skips the entry check below, so rockInside stays unchanged until
                // the look ends.
                return;
            }
            
            
            
            bool lookAtPlayer = surveillanceZone.IsInside(target.position);
            if (lookAtPlayer)
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                    Quaternion.LookRotation(target.position - transform.position, transform.up),
                    lookAtSpeed * deltaTime);
            

            if (rock && surveillanceZone.IsInside(rock.position))
            {
                // Only a move from outside to inside starts a look and resets its timer.
                if (!rockInside)
                {
                    lookingAtRock = true;
                    elapsed = 0f;
                }

                rockInside = true;
                
            }
            else
            {
                rockInside = false;
            }
        }
    }
}
