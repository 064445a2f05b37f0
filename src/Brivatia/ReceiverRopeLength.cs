/*
 * Maps a received value onto the rope's length: 0 gives minLength, 1 gives maxLength, and 0.5 with
 * the defaults gives 14. Values outside 0–1 are not clamped and extend past that range. Always
 * reports the value as handled.
 */
namespace brivatia
{
    using UnityEngine;

    public class ReceiverRopeLength : SceneCommunicatorReceiver
    {
        [Space]
        public float minLength = 3;
        public float maxLength = 25;

        [SerializeField]
        private CharacterItemInteractionHangingRope rope;

        public override bool OnReceive(float data)
        {
            this.rope.ropeLength = (data * (this.maxLength - this.minLength)) + this.minLength;
            return true;
        }
    }
}
