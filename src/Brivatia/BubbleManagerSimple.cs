/*
 * Drives particle-system bubbles for the player instead of drawn instances. Each frame it finds
 * the player's state-driven character through the master player controller, trying again until one
 * exists. While the character swims under the surface, the mouth emitter follows the head bone.
 * After the minimum time in the water, the mouth emitter replays every few seconds with a new
 * emission rate. The trail effect plays underwater and stops otherwise.
 */
using UnityEngine;

namespace brivatia
{
    public class BubbleManagerSimple : MonoBehaviour
    {
        public BubbleData bubbleData;
        StateDrivenCharacterBase stateDrivenCharacter;

        float nextMouthPeriod = 1.0f;
        float mouthTimer;

        public ParticleSystem mouthBubblesVFX;
        ParticleSystem.EmissionModule mouthEmissionModule;
        float rate;
        public ParticleSystem swimmingTrailsVFX;

        public void Start()
        {
            // EmissionModule is a struct handle onto the particle system's emission settings, so
            // writes through it change the live system. Start assumes mouthBubblesVFX is assigned.
            mouthEmissionModule = mouthBubblesVFX.emission;
        }

        private void Update()
        {
            if (bubbleData == null)
                return;

            // The character is looked up lazily and cached, because the player entity may not
            // exist yet when the component starts.
            if (stateDrivenCharacter == null)
            {
                EntityBase player = AppManagerSomerville.Helper_PlayerEntity;

                if (player != null)
                {
                    EntityComponentMasterPlayerController master = player.GetEntityComponent<EntityComponentMasterPlayerController>();
                    if (master)
                        stateDrivenCharacter = master.stateDrivenCharacter;
                }
            }
            
            if (stateDrivenCharacter == null || mouthBubblesVFX == null)
                return;

            TestIfSubmerged();

        }

        void TestIfSubmerged()
        {
            if (stateDrivenCharacter.fluidSwimmer == null)
                return;

            if (stateDrivenCharacter.fluidSwimmer.IsSwimmingUnderSurface)
            {
                // The head bone is read through the global player helper, not the cached
                // character.
                mouthBubblesVFX.transform.position = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head, false).transform.position;

                if (bubbleData.mouthBreatherEnabled && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer.TimeSwimming > bubbleData.mouthBreatherMinimumWaterPeriod)
                {
                    mouthTimer += Time.deltaTime;
                    if (mouthTimer >= nextMouthPeriod)
                    {
                        mouthTimer = 0;
                        nextMouthPeriod = UnityEngine.Random.Range(bubbleData.mouthBreatherPeriodRange.x, bubbleData.mouthBreatherPeriodRange.y);
                        // The integer Range is exclusive at the top. The drawn count becomes a
                        // per-second emission rate, such as 3 to 15 with the defaults.
                        rate = UnityEngine.Random.Range(bubbleData.mouthBreatherSpawnRange.x, bubbleData.mouthBreatherSpawnRange.y);

                        mouthEmissionModule.rateOverTime = rate;
                        mouthBubblesVFX.Play();
                    }
                    if (rate > 0)
                    {
                        // bubbles are coming out of your face!
                        rate--;
                    }
                }

				// Checking isPlaying avoids restarting the trail every frame.
				if (swimmingTrailsVFX && !swimmingTrailsVFX.isPlaying)
                {
                    swimmingTrailsVFX.Play();
                }
            }

            else if (!stateDrivenCharacter.fluidSwimmer.IsSwimmingUnderSurface && swimmingTrailsVFX)
            {
                swimmingTrailsVFX.Stop();
            }
        }

    }
}
