/*
 * Drives a flare's PlayableDirector from a small state machine. Each Update it waits until the
 * player's StateDrivenCharacter is found, then switches between the above-water and under-water
 * states based on whether the swimmer is submerged, and plays the asset for the current state. A
 * state change is detected by comparing against the state last acted on; a change stops and
 * rewinds the director before the new asset starts. The two fizzle states run for their asset's
 * duration and then fall to NONE. Only the full fizzle marks the flare burnt out, which keeps
 * later enables at NONE.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

namespace brivatia
{
    public class FlareLogic : MonoBehaviour
    {
        public PlayableDirector m_FlareDirector;

        /// <summary>
        /// Nothing in this class enters FIZZLE_OUT or SmallFizzle; they are reached only by
        /// assigning the public m_FlareState from elsewhere.
        /// </summary>
        public enum FLARE_STATE
        {
            ABOVE_WATER,
            UNDER_WATER,
            FIZZLE_OUT,
            SmallFizzle,
            NONE,
        }

        [Header("Playables")]
        public PlayableAsset m_AboveWaterPlayable;
        public PlayableAsset m_UnderWaterPlayable;
        public PlayableAsset m_FizzleOutPlayable;
        public PlayableAsset m_SmallFizzePlayable;
        [Header("Events")]
        public UnityEvent m_SmallFizzleEvent;
        public UnityEvent m_FizzleOutEvent;

        public FLARE_STATE m_FlareState = FLARE_STATE.NONE;
        /// <summary>
        /// Last state UpdateFlarePlayables acted on; starting at NONE means the first ABOVE_WATER
        /// after enabling counts as a change and starts its playable.
        /// </summary>
        FLARE_STATE m_PrevFlareState = FLARE_STATE.NONE;

        private StateDrivenCharacterBase stateDrivenCharacter;

        /// <summary>
        /// Set once FIZZLE_OUT finishes; nothing here clears it, so OnEnable keeps the flare at
        /// NONE from then on.
        /// </summary>
        private bool m_FlareBurntOut = false;

        /// <summary>
        /// Time.time when a fizzle state began, shared by FIZZLE_OUT and SmallFizzle to tell when
        /// their asset has run its full length.
        /// </summary>
        private float m_FizzleOutStartTime;
     
        void OnEnable()
        {
            if (m_FlareBurntOut == false)
            {
                m_FlareState =FLARE_STATE.ABOVE_WATER;
            }
            else
            {
                m_FlareState = FLARE_STATE.NONE;
            }
        }
         
        void Update()
        {
            // Searched for every frame until found; until then the state machine and the director
            // are left untouched.
            if (!stateDrivenCharacter)
            {
                // Player probably isn't loaded yet, attempt to find it
                var playerEntity = AppManagerSomerville.Helper_PlayerEntity;
                if (playerEntity)
                {
                    var controller = playerEntity.GetEntityComponent<EntityComponentMasterPlayerController>();
                    if (controller)
                    {
                        stateDrivenCharacter = controller.stateDrivenCharacter;
                    }
                }
            }

            if (!stateDrivenCharacter)
            {
                return;
            }
            else
            {
                TestIfFlareSubmerged();

                UpdateFlarePlayables();
            }

        }

        void TestIfFlareSubmerged()
        {
            // Only flips between ABOVE_WATER and UNDER_WATER; the fizzle states and NONE are left
            // as they are whatever the swimmer does.
            if ( stateDrivenCharacter.fluidSwimmer.IsSwimmingUnderSurface)
            {
                if( m_FlareState == FLARE_STATE.ABOVE_WATER)
                {
                    m_FlareState = FLARE_STATE.UNDER_WATER;
                }
            }
            else
            {
                if (!stateDrivenCharacter.fluidSwimmer.IsSwimmingUnderSurface)
                {
                    if (m_FlareState == FLARE_STATE.UNDER_WATER)
                    {
                        m_FlareState = FLARE_STATE.ABOVE_WATER;
                    }
                }
            }
        }

        void UpdateFlarePlayables()
        {
            bool changedState = false;

            // Stopping and rewinding here means each case below only has to assign and play its
            // asset on the frame of the change.
            if( m_PrevFlareState != m_FlareState)
            {
                m_FlareDirector.Stop();
                m_FlareDirector.time = 0;
                m_PrevFlareState = m_FlareState;
                changedState = true;
            }
            switch (m_FlareState)
            {
                case FLARE_STATE.ABOVE_WATER:
                    {
                        if (changedState == true)
                        {
                            m_FlareDirector.playableAsset = m_AboveWaterPlayable;
                            m_FlareDirector.Play();
                        }
                        break;
                    }
                case FLARE_STATE.UNDER_WATER:
                    {
                        if (changedState == true)
                        {
                            m_FlareDirector.playableAsset = m_UnderWaterPlayable;
                            m_FlareDirector.Play();
                        }
                        break;
                    }
                case FLARE_STATE.FIZZLE_OUT:
                    {
                        if (changedState == true)
                        {
                            m_FizzleOutStartTime = Time.time;
                            m_FlareDirector.playableAsset = m_FizzleOutPlayable;
                            m_FlareDirector.Play();
                            m_FizzleOutEvent.Invoke();
                        }
                        // Example: a fizzle starting at 10 s with a 2.5 s asset sets NONE on the
                        // first frame after 12.5 s, and the next frame's change check then stops
                        // the director and clears its asset.
                        if (Time.time > m_FizzleOutStartTime + m_FizzleOutPlayable.duration)
                        {
                            m_FlareState = FLARE_STATE.NONE;
                            m_FlareBurntOut = true;
                        }
                        break;
                    }
                case FLARE_STATE.NONE:
                    {
                        if (changedState == true)
                        {
                            m_FlareDirector.playableAsset = null;
                        }
                        break;
                    }
                case FLARE_STATE.SmallFizzle:
                    {
                        if (changedState == true)
                        {
                            m_FizzleOutStartTime = Time.time;
                            m_FlareDirector.playableAsset = m_SmallFizzePlayable;
                            m_FlareDirector.Play();
                            m_SmallFizzleEvent.Invoke();
                        }
                        // Unlike FIZZLE_OUT this leaves m_FlareBurntOut false, so a later OnEnable
                        // restarts the flare above water.
                        if (Time.time > m_FizzleOutStartTime + m_SmallFizzePlayable.duration)
                        {
                            m_FlareState = FLARE_STATE.NONE;
                        }
                        break;
                    }
            }         
        }
    }
}
