/*
 * Once the game and main player are ready, moves this object toward the player's position plus an
 * offset, at a capped speed each frame. When a zone is assigned, it moves only while the player is
 * inside that zone.
 */
using UnityEngine;

namespace brivatia
{
    public class FollowPlayerWithOffset : MonoBehaviour
    {
        public ZoneBase zone;

        [SerializeField]
        private float speed = 1000.0f;

        public Vector3 offset;

        Transform my;

        void Start()
        {
            this.my = this.transform;
        }

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;

                if (!zone || zone.IsInside(playerTransform.position))
                {
                    // MoveTowards caps each step at speed × deltaTime. For example, 1000 × 0.016
                    // gives 16 units per frame, so nearby goals are reached in a single step.
                    my.position = Vector3.MoveTowards(my.position, playerTransform.position + this.offset, this.speed * Time.deltaTime);
                }
            }
        }
    }
}
