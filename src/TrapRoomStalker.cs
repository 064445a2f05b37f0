/*
 * Drives the trap room stalker by moving its position tracker directly toward a target pose, with
 * a state machine in Update. It waits until the door calls DoorIsOpen and then rushes to the
 * rush-in point. It panics with two half-turns and then heads for the wall point. A blue charge on
 * the light interaction makes it melt; once fully melted it is hidden and enableWhenDone is shown.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class TrapRoomStalker : MonoBehaviour
{
    [SerializeField]
    CharacterItemInteractionBase chargeLightInteraction = default;

    [Space]
    [SerializeField]
    Object stalkerRef;
    [SerializeField]
    Object johnRef;
    [SerializeField]
    Object sarahRef;

    [Space]
    [SerializeField]
    Transform startPosition;
    [SerializeField]
    Transform rushInPosition;
    [SerializeField]
    Transform wallClimbPosition;

    [Space]
    [SerializeField]
    GameObject enableWhenDone = default;

    enum StalkerStates
    {
        READY,
        RUSHING,
        KILL,
        TRAPPED_PANIC,
        TRAPPED_ESCAPE,
        MELTING,
        DESTROYED
    }

    StalkerStates currentState = StalkerStates.READY;

    EntityBase stalkerEntity;
    EntityBase johnEntity;
    EntityBase sarahEntity;

    /// <summary>
    /// Set on the first trap, so that any later SetTrapped skips the panic and goes straight to
    /// escaping.
    /// </summary>
    bool beenTrapped = false;
    Transform stalkerTransform;
    Vector3 targetPosition;
    Quaternion targetRotation;
    /// <summary>
    /// In degrees per second, so a half-turn takes about 1 second.
    /// </summary>
    float stalkerAngularSpeed = 180;
    float stalkerSpeed;
    float meltAmount = 0;

    const float RUSH_SPEED = 10;
    const float REGULAR_SPEED = 1;
    const float SHORT_WAIT = 1.5f;
    const float MELT_SPEED = 0.1f;

    float panicTimer;
    int panicStage;

    private bool IsTrapped()
    {
        return true;
    }

    private bool IsMelting()
    {
        return chargeLightInteraction.CurrentCharge == EntityComponentChargePower.Power.Blue;
    }


    private bool ReachedTarget()
    {
        // Unity's Vector3 and Quaternion equality are approximate, and MoveTowards and
        // RotateTowards end exactly on their targets, so this becomes true once both have been
        // reached.
        return stalkerTransform.position == targetPosition && stalkerTransform.rotation == targetRotation;
    }

    private void SetTrapped()
    {
        if (beenTrapped)
        {
            currentState = StalkerStates.TRAPPED_ESCAPE;
        }
        else
        {
            currentState = StalkerStates.TRAPPED_PANIC;
            beenTrapped = true;
        }

    }

    private void GoTo(Transform target, float speed)
    {
        targetPosition = target.position;
        targetRotation = target.rotation;
        stalkerSpeed = speed;
    }

    private void Do180()
    {
        // Turns the target rotation half a turn from the current facing about world up, leaving
        // the target position as it is.
        targetRotation = Quaternion.AngleAxis(180, Vector3.up) * stalkerTransform.rotation;
    }

    private void UpdateDummyStalker()
    {
        stalkerTransform.position = Vector3.MoveTowards(stalkerTransform.position, targetPosition, stalkerSpeed * Time.deltaTime);
        stalkerTransform.rotation = Quaternion.RotateTowards(stalkerTransform.rotation, targetRotation, stalkerAngularSpeed * Time.deltaTime);
    }

    public void DoorIsOpen()
    {
        currentState = StalkerStates.RUSHING;
    }

    void Update()
    {
        if (stalkerEntity)
        {
            // Steps toward the current target before the state logic, so a GoTo made this frame
            // takes effect on the next frame.
            UpdateDummyStalker();
        }

        switch (currentState)
        {
            case StalkerStates.READY:
                // Resolves the references once the game is ready, then heads to startPosition and
                // stays in this state until DoorIsOpen switches it.
                if (AppManagerSomerville.IsGameAndMainPlayerReady && !stalkerEntity)
                {
                    stalkerEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>( stalkerRef, false );
                    johnEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>( johnRef, false );
                    sarahEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>( sarahRef, false );
                    stalkerTransform = stalkerEntity.PositionTracker;
                    GoTo(startPosition, RUSH_SPEED);
                }
                break;
            case StalkerStates.RUSHING:
                GoTo(rushInPosition, RUSH_SPEED);
                if (ReachedTarget())
                {
                    if (IsTrapped())
                    {
                        SetTrapped();
                    }
                    else
                    {
                        currentState = StalkerStates.KILL;
                    }
                }
                break;
            case StalkerStates.KILL:
                // Hands control to SetTrapped, which after the first trap means escaping again.
                if (IsTrapped())
                {
                    SetTrapped();
                }
                break;
            case StalkerStates.TRAPPED_PANIC:
                // Even stages wait SHORT_WAIT and odd stages wait for the turn to finish: 0 wait,
                // 1 turn, 2 wait, 3 turn, 4 wait, 5 escape, so about 4.5 s of waiting plus two
                // 1-second turns.
                if (panicStage % 2 == 0)
                {
                    panicTimer += Time.deltaTime;
                    if (panicTimer >= SHORT_WAIT)
                    {
                        panicStage++;
                        panicTimer = 0;

                        if (panicStage >= 5)
                        {
                            currentState = StalkerStates.TRAPPED_ESCAPE;
                        }
                        else
                        {
                            Do180();
                        }
                    }
                }
                else
                {
                    if (ReachedTarget())
                    {
                        panicStage++;
                    }
                }
                break;
            case StalkerStates.TRAPPED_ESCAPE:
                // The blue charge is checked first, so it can stop the move to the wall at any
                // point.
                if (IsMelting())
                {
                    currentState = StalkerStates.MELTING;
                }
                else
                {
                    if (IsTrapped())
                    {
                        GoTo(wallClimbPosition, REGULAR_SPEED);
                        if (ReachedTarget())
                        {
                            currentState = StalkerStates.KILL;
                        }
                    }
                    else
                    {
                        currentState = StalkerStates.KILL;
                    }
                }
                break;
            case StalkerStates.MELTING:
                // Past half melted, the melt goes on without the charge. Before that, losing the
                // charge sends the stalker back to escaping, and meltAmount is kept for the next
                // try.
                if (IsMelting() || meltAmount > 0.5f)
                {
                    GoTo(rushInPosition, REGULAR_SPEED);
                    // At 0.1 per second, the half mark comes after 5 s of melting and the full
                    // melt after 10 s; the y scale shrinks from 1 to 0 while x and z are held at
                    // 1.
                    meltAmount += Time.deltaTime * MELT_SPEED;
                    stalkerTransform.localScale = new Vector3(1, 1 - meltAmount, 1);
                    if (meltAmount >= 1)
                    {
                        currentState = StalkerStates.DESTROYED;
                    }
                }
                else
                {
                    SetTrapped();
                }
                break;
            case StalkerStates.DESTROYED:
                // Runs once, since the component disables itself in the same frame.
                stalkerEntity.gameObject.SetActive(false);
                enableWhenDone.SetActive(true);
                enabled = false;
                break;
        }
    }
}
