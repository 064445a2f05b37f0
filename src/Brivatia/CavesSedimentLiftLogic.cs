/*
 * Drives a crank-operated lift and a sediment block through a per-frame state machine with these
 * stages: waiting for the puddle to fill, liquid, solid (frozen), and falling back to its start
 * height after thawing off the lift. Start restores the end state when the reload point has been
 * passed; otherwise it discards the post-interaction sculptor hierarchy. Each Update first
 * compares the crank value with blockValue to fire one landing event per descent. It then advances
 * the state from the query volume's fill and frozen amounts. Freezing either parents the sediment
 * to the lift or blocks the crank wheel, and thawing undoes whichever was done.
 */
using Brivatia;
using System.Collections;
using UnityEngine;

namespace brivatia
{
    public class CavesSedimentLiftLogic : MonoBehaviour
    {
        [Space]
        [SerializeField] private Transform sediment;
        [SerializeField] private Transform sedimentParent;
        [SerializeField] private Transform liftParent;
        [Space]
        [SerializeField] private CharacterItemInteractionCrankWheel crankWheel;
        [SerializeField] private ZoneBase immersedZone;
        [SerializeField] private SedimentPuddleQueryVolume queryVolume;
        [SerializeField] private ValueTransmitter swayTransmitter;
        [SerializeField] private GameProgressionReloadPoint endStateReloadPoint;
        [SerializeField] private SedimentLightCaster freezeLight;
        [SerializeField] private SedimentChunk[] sedimentChunks;
        [Header("Events")]
        [SerializeField] private EventData eventWhenSedimentLands;
        [SerializeField] private EventData eventWhenLiftLandsOnGround;
        [SerializeField] private EventData eventWhenLiftLandsWithSedimentPlatform;
        [SerializeField] private EventData eventWhenLiftLandsOnLiquidSediment;
        [SerializeField] private EventData eventWhenLiftLandsOnSolidSediment;

        private const float frozenAmount = 0.9f; // I.e. we're treating the sediment as 'frozen' when it's this % frozen
        [Tooltip("Minimum fill amount for the puddle to attach to the lift when solidified")]
        [SerializeField, Range(0f, 1f)] private float puddleMinimumFillAmount = 0.9f;

        [SerializeField] private float fallingAcceleration = 9.8f;

        /// <summary>
        /// Stays at its default, waiting, until Start or Update changes it. settingReloadPoint has
        /// no case in Update's switch, so the state machine idles while Start's restore coroutine
        /// runs.
        /// </summary>
        private eState currentState;
        /// <summary>
        /// Crank value at or below which the lift counts as landed: 0 for the ground, or
        /// crankWheelBlockedValue while frozen sediment blocks the lift.
        /// </summary>
        private float blockValue;
        /// <summary>
        /// Local height recorded before any reparenting; the falling state stops the sediment at
        /// this height.
        /// </summary>
        private float startSedimentHeight;

        [Tooltip("Value at which the crankwheel anim stops when solid sediment is blocking it")]
        [SerializeField, Range(0f, 1f)] private float crankWheelBlockedValue = 0.3f;

        public enum eState
        {
            waiting,
            liquid,
            solid,
            falling,
            settingReloadPoint,
        }

        private IEnumerator Start()
        {
            // Read before the wait so it reflects the sediment's initial placement.
            startSedimentHeight = sediment.localPosition.y;
            while (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                yield return null;
            }
            // Past the reload point, the lift must start with the sediment already frozen onto it.
            if (AppManagerSomerville.singleton.IsPastReloadPoint(endStateReloadPoint))
            {
                currentState = eState.settingReloadPoint;
                // Attaches the sediment at the lift's origin so it rides the lift from the start.
                sediment.parent = liftParent;
                sediment.localPosition = Vector3.zero;
                sediment.localRotation = Quaternion.identity;
                sediment.GetComponentInChildren<SedimentPuddle>().SetToSnapshot(SedimentPuddle.SnapshotType.POST_INTERACTION);
                freezeLight.enabled = true;
                int sedimentChunksLen = sedimentChunks.Length;
                for (int i = 0; i < sedimentChunksLen; i++)
                {
                    sedimentChunks[i].SetToSnapshot(SedimentChunk.SnapshotType.POST_INTERACTION);
                }

                // Keeps the freeze light on until the query volume reports more than frozenAmount
                // frozen, then hands over to the solid state.
                while (queryVolume.result.normalisedFrozenAmount <= frozenAmount)
                {
                    yield return null;
                }

                freezeLight.enabled = false;
                currentState = eState.solid;
            }
            else
            {
                // Before the reload point, the post-interaction snapshot's sculptor hierarchy is
                // removed so only the live puddle remains.
                Destroy(sediment.GetComponentInChildren<SedimentPuddle>().postInteractionSnapshot.sculptorHierarchy);
            }
        }

        private void Update()
        {
            // The transmitter's enabled flag acts as a latch. It is turned off on landing and back
            // on once the crank rises above blockValue, so each landing event fires once per
            // descent.
            if (swayTransmitter.enabled)
            {
                if (crankWheel.GetTransmitterData() <= blockValue)
                {
                    swayTransmitter.enabled = false;
                    // Sends 0 so the sway stops rather than holding its last value.
                    swayTransmitter.OnTransmit(0.0f);
                    // A zero blockValue means the lift reached its lowest point, and the event
                    // chosen depends on the sediment's state. settingReloadPoint has no case, so
                    // nothing fires during the restore.
                    if (blockValue == 0.0f)
                    {
                        switch (currentState)
                        {
                            case eState.waiting:
                                EventManager.FireEvent(gameObject, eventWhenLiftLandsOnGround);
                                break;
                            case eState.liquid:
                            case eState.falling:
                                EventManager.FireEvent(gameObject, eventWhenLiftLandsOnLiquidSediment);
                                break;
                            case eState.solid:
                                EventManager.FireEvent(gameObject, eventWhenLiftLandsWithSedimentPlatform);
                                break;
                        }
                    }
                    else
                    {
                        // A nonzero blockValue means the lift stopped on frozen sediment below it.
                        EventManager.FireEvent(gameObject, eventWhenLiftLandsOnSolidSediment);
                    }
                }
            }
            else
            {
                if (crankWheel.GetTransmitterData() > blockValue)
                {
                    swayTransmitter.enabled = true;
                }
            }

            switch (currentState)
            {
                case eState.waiting:
                    // Freezing is only checked from liquid, so a puddle that freezes before
                    // reaching this fill stays in waiting.
                    if (queryVolume.result.normalisedFillAmount > puddleMinimumFillAmount)
                    {
                        currentState = eState.liquid;
                    }
                    break;
                case eState.liquid:
                    // Freezing uses > and thawing uses <= on the same threshold, so a value of
                    // exactly 0.9 counts as thawed.
                    if (queryVolume.result.normalisedFrozenAmount > frozenAmount)
                    {
                        currentState = eState.solid;
                        // Sediment inside the immersed zone freezes onto the lift and rides it.
                        // Otherwise it sets below the lift and stops the crank at
                        // crankWheelBlockedValue.
                        if (immersedZone.IsInside(sediment.position))
                        {
                            sediment.parent = liftParent;
                        }
                        else
                        {
                            crankWheel.SetBlockingValue(true, crankWheelBlockedValue);
                            blockValue = crankWheelBlockedValue;
                        }
                    }
                    break;
                case eState.solid:
                    if (queryVolume.result.normalisedFrozenAmount <= frozenAmount)
                    {
                        crankWheel.SetBlockingValue(false, 0.0f);
                        blockValue = 0.0f;
                        // Being parented to the lift means the sediment froze on, so it must drop
                        // back now that it is liquid; otherwise only the crank is unblocked.
                        if (sediment.parent == liftParent)
                        {
                            // Setting Transform.parent keeps the world position, so the fall
                            // starts from wherever the lift left the sediment.
                            sediment.parent = sedimentParent;
                            currentState = eState.falling;
                        }
                        else
                        {
                            currentState = eState.liquid;
                        }
                    }
                    break;
                case eState.falling:
                    // Simple per-frame integration. At 60 fps with the default 9.8 acceleration,
                    // velocity after the first frame is about 0.163 and the drop about 0.0027.
                    velocity += fallingAcceleration * Time.deltaTime;
                    // Clamped so the sediment never passes the start height. When clamped, Max
                    // returns startSedimentHeight itself, which makes the exact Equals test below
                    // hold.
                    float newY = Mathf.Max(startSedimentHeight, sediment.localPosition.y - velocity * Time.deltaTime);
                    sediment.localPosition = new Vector3(sediment.localPosition.x, newY,
                                                            sediment.localPosition.z);
                    if (newY.Equals(startSedimentHeight))
                    {
                        // Reset so the next fall starts from rest.
                        velocity = 0.0f;
                        EventManager.FireEvent(gameObject, eventWhenSedimentLands);
                        currentState = eState.liquid;
                    }
                    break;
            }
        }

        /// <summary>
        /// Fall speed of the sediment in the falling state, kept between frames and zeroed on
        /// landing.
        /// </summary>
        private float velocity;
    }
}
