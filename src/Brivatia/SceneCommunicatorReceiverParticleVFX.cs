/*
 * Plays or stops particle systems as the value enters or leaves activationRange, with the same
 * range, single-use and reverse rules as the activator. internalCheck remembers that the play set
 * has started. With useInternalCheck on, repeated in-range values do not restart it until a stop
 * clears the flag.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class SceneCommunicatorReceiverParticleVFX : SceneCommunicatorReceiver
    {
        [Header("When to enable the activator")]
        [MinMax(0, 1)]
        public Vector2 activationRange = new Vector2(1, 1);
		
		
	
	
        [Space]
        [Tooltip("If this should activate everytime trigger threshold is received set this false")]
        [FormerlySerializedAs("disableOnceActivated")]
        public bool singleUse;
        [Tooltip("If you want to disable, enabled items when not active set this to true")]
        public bool reverseActionsWhenNotActive = true;
		public bool useInternalCheck = true;

        [Header("ParticleSystems to play and stop")]
        public ParticleSystem[] particlesToPlay = new ParticleSystem[0];
        public ParticleSystem[] particlesToStop = new ParticleSystem[0];

		public bool internalCheck;

        public override bool OnReceive(float data)
        {
            if(!isActiveAndEnabled)
            {
                return false;
            }

            // Inclusive bounds; the default (1, 1) reacts only to exactly 1.
            if(data >= activationRange.x && data <= activationRange.y)
            {
                UpdateParticleSystem(true);
                if(singleUse && Application.isPlaying) enabled = false;
                return true;
            }
            else if(reverseActionsWhenNotActive)
            {
                UpdateParticleSystem(false);
                return true;
            }
            return false;
        }

        public void UpdateParticleSystem(bool isWanted)
        {

            // The stop pass touches only particlesToStop, never particlesToPlay.
            if(isWanted == false)
            {
                foreach (ParticleSystem item in particlesToStop)
                {
                    item.Stop();
                }
                internalCheck = false;
            }
            else
            {
                foreach (ParticleSystem item in particlesToPlay)
                {
					if(useInternalCheck == true)
					{
						// internalCheck is set after the loop, so every system in the array plays
						// on the same call. Example with range (1, 1): values 1, 1, 0, 1 play,
						// skip, stop, then play again. A serialized internalCheck of true blocks
						// the first play.
						if(internalCheck == false)
						{
							item.Play();
						}
					}
					else
					{
						item.Play();
					}
                }
                internalCheck = true;
            }
        }
    }
}
