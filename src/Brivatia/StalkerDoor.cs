/*
 * Plays a series of bangs on a door once a player starts holding it. The intro bangs are spaced
 * further apart each time until the gap reaches timeBetweenBangs.max, and then a steady loop
 * continues while the door is held. Letting go moves to a final stage where the next bang
 * activates the open force and ends the sequence, while holding again returns to the loop. Each
 * bang posts a sound event and plays smoke. During the intro, loop and final stages, each bang
 * also switches on the bang force object for about BANGFORCEDURATION seconds. An audio object is
 * registered on Start and unregistered on destroy.
 */
using UnityEngine;

namespace brivatia
{
    public class StalkerDoor : MonoBehaviour
    {
        [Space(10)]
        [SerializeField]
        private int introBangCount = 3;
        [SerializeField]
        private MinMax timeBetweenBangs = new MinMax(1, 5);
        [SerializeField]
        private CharacterItemInteractionBase doorInteraction;
        [SerializeField]
        private AK.Wwise.Event bangDoor = new AK.Wwise.Event();
        [Header("Feedback")]
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private ParticleSystem smokeParticles;
        [SerializeField]
        private GameObject stalkerBangForce;
        [SerializeField]
        private GameObject stalkerOpenForce;

        /// <summary>
        /// How long, in seconds, the bang force object stays active after each bang.
        /// </summary>
        private const float BANGFORCEDURATION = 0.3f;

        /// <summary>
        /// Gap loaded into timeToNextBang after each bang.
        /// </summary>
        private float currentTimeBetweenBangs;
        /// <summary>
        /// Remaining lifetime of the bang force object. It is refilled while the object is
        /// inactive, so each activation gets the full duration.
        /// </summary>
        private float bangForceActive;
        private float timeToNextBang;

        private AudioObject audioObject;

        private enum DoorStates { READY, BANGINTRO, BANGINGLOOP, OPENBANGFINAL, DONE }
        private DoorStates currentState = DoorStates.READY;

        private bool IsDoorHeld()
        {
            return doorInteraction.IsInUse;
        }

        private bool DoBangRoutine()
        {
            timeToNextBang -= Time.deltaTime;
            // Fires at most once per call, then refills the countdown with the current gap.
            if (timeToNextBang <= 0)
            {
                BangDoor();
                timeToNextBang = currentTimeBetweenBangs;
                return true;
            }
            return false;
        }

        private void BangDoor()
        {
            bangDoor.Post(gameObject);
            smokeParticles.Play();
        }

        private void Start()
        {
            audioObject = AudioObjectManager.Register(gameObject);
        }

        private void OnDestroy()
        {
            AudioObjectManager.Unregister(gameObject);
            audioObject = null;
        }

        private void Update()
        {
            bool doorHeld = IsDoorHeld();
            // Runs before the state switch, so a force switched on this frame starts counting down
            // on the next frame.
            if (stalkerBangForce.activeSelf)
            {
                bangForceActive -= Time.deltaTime;
                if (bangForceActive < 0)
                {
                    stalkerBangForce.SetActive(false);
                }
            }
            else
            {
                bangForceActive = BANGFORCEDURATION;
            }

            switch (currentState)
            {
                case DoorStates.READY:
                    if (doorHeld)
                    {
                        // The first bang comes min seconds after the door is first held.
                        currentTimeBetweenBangs = timeBetweenBangs.min;
                        timeToNextBang = currentTimeBetweenBangs;
                        currentState = DoorStates.BANGINTRO;
                    }
                    break;
                case DoorStates.BANGINTRO:
                    if (DoBangRoutine())
                    {
                        stalkerBangForce.SetActive(true);
                        // The gap grows by (max - min) / introBangCount per bang. DoBangRoutine
                        // reloads the timer before this step, so the new gap applies from the bang
                        // after next. With defaults 1–5 and 3 intro bangs, the waits are 1, 1,
                        // 2.33, 3.67 and then 5 s.
                        currentTimeBetweenBangs += (timeBetweenBangs.max - timeBetweenBangs.min) / introBangCount;
                        currentTimeBetweenBangs = timeBetweenBangs.Clamp(currentTimeBetweenBangs);
                        // Clamping guarantees the value lands exactly on max, so this equality can
                        // succeed.
                        if (currentTimeBetweenBangs == timeBetweenBangs.max)
                        {
                            currentState = DoorStates.BANGINGLOOP;
                        }
                    }
                    break;
                case DoorStates.BANGINGLOOP:
                    if (DoBangRoutine())
                    {
                        stalkerBangForce.SetActive(true);
                    }
                    // Checked after the bang, so a bang due this frame still happens before the
                    // state changes.
                    if (!doorHeld)
                    {
                        currentState = DoorStates.OPENBANGFINAL;
                    }
                    break;
                case DoorStates.OPENBANGFINAL:
                    // Grabbing the door again before the final bang returns to the loop with the
                    // same countdown.
                    if (doorHeld)
                    {
                        currentState = DoorStates.BANGINGLOOP;
                    }
                    else if (DoBangRoutine())
                    {
                        // The open force is left active. The DONE state then disables this
                        // component on the next frame.
                        stalkerOpenForce.SetActive(true);
                        currentState = DoorStates.DONE;
                    }
                    break;
                case DoorStates.DONE:
                    enabled = false;
                    break;
            }
        }
    }
}
