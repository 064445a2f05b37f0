/*
 * A single hinged door that swings up to 90 degrees either way about its Y axis. It picks the
 * dummy's poses and the player's locked spot from the side of the door the player stands on along
 * world x.
 */
using UnityEngine;

namespace brivatia
{
    public class OpenableDoor : OpenableBase
    {
        [SerializeField] private Transform doorHinge;
        [SerializeField] private bool clockwise;

        protected override void AnimateOpenable()
        {
            doorHinge.localEulerAngles = Vector3.up * animCurve.Evaluate(openness) * (clockwise ? 90 : -90);
        }

        protected override void AnimateJohnDummy()
        {
            Transform john = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
            // Pose pair 0 to 1 is used when the player's x offset from the door has the same sign
            // as the door's forward x, otherwise pair 2 to 3.
            if (Mathf.Sign(transform.position.x - john.position.x) == Mathf.Sign(transform.forward.x))
            {
                johnDummy.LerpPose(0, 1, animCurve.Evaluate(openness));
            }
            else
            {
                johnDummy.LerpPose(2, 3, animCurve.Evaluate(openness));
            }
        }
        protected override void LockPlayer(Transform johnTransform)
        {
            // Keeps the player 0.3 units from the dummy along world x, on the side where the
            // player stands.
            if (transform.position.x - johnTransform.position.x > 0)
            {
                AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position = johnDummy.transform.position - Vector3.right * 0.3f;
            }
            else
            {
                AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position = johnDummy.transform.position + Vector3.right * 0.3f;
            }
            AnimateJohnDummy();
        }
    }
}
