/*
 * Runs a door that is banged on from the other side, as a state machine in Update. Holding the
 * blocker interaction starts a loop of bangs at random intervals. Letting go starts three bangs 3
 * seconds apart, each showing the next shelf object, and holding again returns to the loop. The
 * last bang tells the stalker the door is open, and the component then disables itself.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class TrapRoomDoor : MonoBehaviour
{
    [SerializeField]
    CharacterItemInteractionBase blockerInteraction;
    [SerializeField]
    CharacterItemInteractionBase walkThroughDoorInteraction;
    [SerializeField]
    TrapRoomStalker stalkerBehaviour;
    [SerializeField]
    AK.Wwise.Event bangDoor = new AK.Wwise.Event();
    [SerializeField]
    AudioSource audioSource;

    [Space]
    [SerializeField]
    MinMax timeBetweenBangs = new MinMax(2, 3);
    /// <summary>
    /// The gap in seconds before each bang after the blocker is let go.
    /// </summary>
    const float OPENBANGTIME = 3;
    float timeToNextBang;

    [SerializeField]
    ParticleSystem smokeParticles;

    [Space]
    [SerializeField]
    GameObject firstBangShelfPos;
    [SerializeField]
    GameObject secondBangShelfPos;
    [SerializeField]
    GameObject finalBangShelfPos;

    [Space]
    [SerializeField]
    GameObject sarahIsSafe = default;

    AudioObject audioObject;

    enum DoorStates
    {
        READY,
        BANGINGLOOP,
        OPENBANG1,
        OPENBANG2,
        OPENBANGFINAL,
        DONE
    }

    DoorStates currentState = DoorStates.READY;

    private bool IsSarahHoldingDoor()
    {
        return blockerInteraction.IsInUse;
    }


    private bool IsSarahSafe()
    {
        return sarahIsSafe.activeInHierarchy;
    }

    /// <summary>
    /// Counts timeToNextBang down by frame time; on reaching 0 it bangs, draws a new random gap and
    /// returns true for that frame only.
    /// </summary>
    private bool DoBangRoutine()
    {
        timeToNextBang -= Time.deltaTime;
        if (timeToNextBang <= 0)
        {
            BangDoor();
            timeToNextBang = timeBetweenBangs.Random();
            return true;
        }
        else
        {
            return false;
        }
    }

    private void BangDoor()
    {
        AudioEventInterface.PostEvent(bangDoor, audioObject);
        smokeParticles.Play();
    }

    /// <summary>
    /// Registers the object for audio so BangDoor has an audio object to post to; OnDestroy
    /// unregisters it.
    /// </summary>
    private void Start()
    {
        audioObject = brivatia.AudioObjectManager.Register(gameObject);
    }

    private void OnDestroy()
    {
        brivatia.AudioObjectManager.Unregister(gameObject);
        audioObject = null;
    }

    void Update()
    {
        bool holding = IsSarahHoldingDoor();
        if (currentState != DoorStates.DONE)
        {
            // This is checked every frame before the switch. With the timer at 0, the final bang
            // fires in this same frame. If the blocker is held, that case sends the state back to
            // the loop, but the next frame forces it back here, so the final bang waits for
            // release.
            if (IsSarahSafe())
            {
                currentState = DoorStates.OPENBANGFINAL;
                timeToNextBang = 0;
            }
        }

        switch (currentState)
        {
            case DoorStates.READY:
                if (holding)
                {
                    // Walking through the door is turned off once the door is first held.
                    walkThroughDoorInteraction.enabled = false;
                    timeToNextBang = timeBetweenBangs.Random();
                    currentState = DoorStates.BANGINGLOOP;
                }
                break;
            case DoorStates.BANGINGLOOP:
                DoBangRoutine();
                // Bangs keep firing on their random timer while the door is held; on the frame of
                // release the timer is replaced by OPENBANGTIME.
                if (!holding)
                {
                    timeToNextBang = OPENBANGTIME;
                    currentState = DoorStates.OPENBANG1;
                }
                break;
            case DoorStates.OPENBANG1:
                if (holding)
                {
                    currentState = DoorStates.BANGINGLOOP;
                }
                else
                if (DoBangRoutine())
                {
                    firstBangShelfPos.SetActive(true);
                    timeToNextBang = OPENBANGTIME;
                    currentState = DoorStates.OPENBANG2;
                }
                break;
            case DoorStates.OPENBANG2:
                if (holding)
                {
                    currentState = DoorStates.BANGINGLOOP;
                }
                else
                if (DoBangRoutine())
                {
                    secondBangShelfPos.SetActive(true);
                    timeToNextBang = OPENBANGTIME;
                    currentState = DoorStates.OPENBANGFINAL;
                }
                break;
            case DoorStates.OPENBANGFINAL:
                if (holding)
                {
                    currentState = DoorStates.BANGINGLOOP;
                }
                else
                if (DoBangRoutine())
                {
                    finalBangShelfPos.SetActive(true);
                    stalkerBehaviour.DoorIsOpen();
                    currentState = DoorStates.DONE;
                }
                break;
            case DoorStates.DONE:
                // DONE is set in the frame of the final bang; the component is disabled on the
                // next Update.
                enabled = false;
                break;
        }
    }
}
