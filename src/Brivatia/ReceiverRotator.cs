/*
 * Treats openness as a spin rate: each SetValue turns the object about axis by
 * angleSpeed*deltaTime*openness degrees.
 */
using UnityEngine;

namespace brivatia
{
    public class ReceiverRotator : BaseReceiver
    {
        [SerializeField]
        private Vector3 axis = Vector3.forward;
        [SerializeField]
        private float angleSpeed = 60f;

        public override void SetValue(float openness)
        {
            transform.Rotate(axis, angleSpeed * Time.deltaTime * openness);
        }
    }
}
