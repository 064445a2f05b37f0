/*
 * Keeps this object on a circle of the given radius around a fixed world point, on the side away
 * from the player's tracked position. It updates every frame once the game and player are ready.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class OppositePoint : MonoBehaviour
    {
        [SerializeField, ScenePoint(Space.World,false)] private Vector3 moveAround;
        [SerializeField] private float distance = 3;

        private void Update() {
            if(AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // If the player stands exactly on moveAround, normalized gives zero and the object
                // sits on the centre point.
                Vector3 move = (moveAround-AppManagerSomerville.Helper_PlayerEntity.PositionTracker.position).normalized;
                transform.position = moveAround + move*distance;
            }
        }

        private void OnDrawGizmosSelected() {
            // Draws the circle the object moves along, in the horizontal plane.
            DebugManager.DrawCircle(Vector3.up, moveAround, distance, 60, Color.white, 0, true, false);
        }
    }
}
