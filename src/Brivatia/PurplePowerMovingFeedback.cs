/*
 * Moves this object toward the current purple core at speed units per second, or snaps it to the
 * player's position tracker when no core is set.
 */
using UnityEngine;

namespace brivatia
{
    public class PurplePowerMovingFeedback : MonoBehaviour
    {
        [SerializeField] private float speed = 2f;

        void Update()
        {
            if (PurplePowerReceiver.currentCore != null)
            {
                transform.position = Vector3.MoveTowards(transform.position,
                    PurplePowerReceiver.currentCore.transform.position,
                    speed * Time.deltaTime);
            }
            else
            {
                transform.position = AppManagerSomerville.Helper_PlayerEntity.PositionTracker.position;
            }
        }
    }
}
