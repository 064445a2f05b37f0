/*
 * Holds a rigidbody kinematic until the player pushes against it, then lets physics move it. With
 * a zone, it keeps pushing while both the player and the body's closest point are inside, and ends
 * when that point leaves. Without a zone, it takes one impulse and ends once the body sleeps.
 * Ending changes the layer, destroys the object or deactivates it, and the optional transmitters
 * are switched on at the first hit and at the end.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// What to do when physics are done
    /// </summary>
    public class SimplePhysicsItem : MonoBehaviour
    {
        public Rigidbody rigidbodyItem;

        [Space]
        [Tooltip("The zone in which physics are active, leave empty for a one-time collision")]
        public ZoneBase activePhysicsZone;
        public float collisionDistance = 0.1f;
        public float collisionForce = 10f;
        
        [Tooltip("What to do with the rigidbody when physics stop being active")]
        public EndPhysics behaviourWhenDone = EndPhysics.ChangeCollisionLayer;

        [Tooltip("Refer to the Layer dropdown at the top of the gameObject for the corresponding IDs")]
        [ConditionalHide(nameof(behaviourWhenDone), (int)EndPhysics.ChangeCollisionLayer)]
        public int layerWhenOver;

        [Header("Optional transmitters")]
        [AddButton( AddTo.NewChild )]
        public ValueTransmitter transmitOnFirstCollision;
        [AddButton( AddTo.NewChild )]
        public ValueTransmitter transmitWhenOver;

        /// <summary>
        /// Passed to Physics.Raycast as the layer mask.
        /// </summary>
        const int PLAYER_LAYER = 0x200;
		
        bool active = true;

        void Awake()
        {
			rigidbodyItem.isKinematic = true;
			if(transmitOnFirstCollision) transmitOnFirstCollision.enabled = false;
			if(transmitWhenOver) transmitWhenOver.enabled = false;
        }

        void Update()
        {
            if(AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if(active)
                {
                    bool waitForWithinZone = activePhysicsZone;
                    Vector3 playerPos = AppManagerSomerville.Helper_PlayerEntity.PositionTracker.position;
                    playerPos.y += 0.5f;                                    // why wouldn't the helpers put this on the tracker?

                    bool playerInsideZone = activePhysicsZone && activePhysicsZone.IsInside(playerPos);

                    // The zone and contact tests use the body's bounds point nearest the lifted
                    // player position, not the body's centre.
                    Vector3 topOfBoat = rigidbodyItem.ClosestPointOnBounds(playerPos);
                    bool realPointInside = activePhysicsZone && activePhysicsZone.IsInside(topOfBoat);

                    if(!waitForWithinZone || (realPointInside && playerInsideZone))
                    {             
                        Vector3 toPlayer = playerPos - topOfBoat;      
                        // A hit needs the player within 5 units (25 squared) and a collider on the
                        // mask within collisionDistance of that point along the line to the
                        // player. Example: player lifted to (0, 0.5, 0) and closest point (1, 0.5,
                        // 0) give toPlayer (-1, 0, 0) with squared length 1. behindPlayer is then
                        // (1, 0, 0), which pushes the body away from the player with
                        // collisionForce.
                        if(toPlayer.sqrMagnitude < 25 && Physics.Raycast(topOfBoat, toPlayer, collisionDistance, PLAYER_LAYER))
                        {
							// no need for ground check, it wouldn't be part of an interaction
                            rigidbodyItem.isKinematic = false;

                            Vector3 behindPlayer = new Vector3(-toPlayer.x, 0, -toPlayer.z).normalized;
                            if(transmitOnFirstCollision) transmitOnFirstCollision.enabled = true;

                            // if zone, leave it, otherwise, terminate the item at that point
                            if(activePhysicsZone)
                                rigidbodyItem.AddForce(behindPlayer * collisionForce);
                            else
                            {
                                rigidbodyItem.AddForce(behindPlayer * collisionForce, ForceMode.Impulse);
                                active = false;
                            }
                        }
                    }
                    else if(waitForWithinZone && !realPointInside)
                    {
                        EndBehaviour();	// we left the zone
                    }
                }
				else if(rigidbodyItem.IsSleeping())
				{
					// Reached only once active is false after the impulse; the body ends when the
					// physics engine puts it to sleep.
					EndBehaviour();		// our physics are over
				}
            }
        }

		void EndBehaviour()
		{
			active = false;
			rigidbodyItem.isKinematic = true;
			// Disabling the component stops further Update calls, so the end logic does not repeat
			// each frame.
			enabled = false;

			if(transmitWhenOver) transmitWhenOver.enabled = true;


			switch(behaviourWhenDone)
			{
				case EndPhysics.ChangeCollisionLayer:
					rigidbodyItem.gameObject.layer = layerWhenOver;
					break;

				case EndPhysics.DestroySelf:
					Destroy(gameObject);
					break;

				case EndPhysics.DisableSelf:
				default:
					gameObject.SetActive(false);
					break;
			}	       
		}

        public enum EndPhysics
        {
            DisableSelf,
            DestroySelf,
            ChangeCollisionLayer,
        }
    }    
}
