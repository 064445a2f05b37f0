/*
 * Chases the player with the stalker by moving its transform directly, through ordered checkpoint
 * zones. While the stalker's checkpoint index matches the player's, it heads straight for the
 * player. When the player has entered more checkpoints, it follows them in order until it catches
 * up. Once the player enters the last checkpoint, the chase ends and the component disables
 * itself.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class UndergroundChaseStalker : MonoBehaviour
{
    [Space]
    [SerializeField]
    float stalkerSpeed = 2;
    [SerializeField]
    float stalkerAngularSpeed = 90;   

    [SerializeField]
    Object johnRef;

    [SerializeField]
    Object stalkerRef;

    [Space]
    [SerializeField]
    ZoneBase[] checkPoints = default;

    EntityBase stalker;
    Transform stalkerTransform;
    Transform johnTransform;

    int stalkerCheckPoint;
    int johnCheckPoint;

    enum ChaseState
    {
        Initialising,
        CheckPoints,
        Attack,
        Done
    }

    ChaseState currentState = ChaseState.Initialising;

    void Update()
    {
        switch (currentState)
        {
            case ChaseState.Initialising:
                if (AppManagerSomerville.IsGameAndMainPlayerReady && !stalkerTransform)
                {
                    stalker = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>( stalkerRef, false );
                    stalkerTransform = stalker.transform;
                    johnTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>( johnRef, false );
                    // The chase begins in Attack, with both indices at 0.
                    currentState = ChaseState.Attack;
                }
                break;
            case ChaseState.CheckPoints:
                CheckJohnPoint();
                StalkerGoto(checkPoints[stalkerCheckPoint].GetClosestPoint(stalkerTransform.position));

                if (checkPoints[stalkerCheckPoint].IsInside(stalkerTransform.position))
                {
                    stalkerCheckPoint++;
                    // The Done check stops this from overwriting a Done set by the player's
                    // checkpoint check earlier in the frame.
                    if (stalkerCheckPoint == johnCheckPoint && currentState != ChaseState.Done)
                    {
                        currentState = ChaseState.Attack;
                    }
                }
                break;
            case ChaseState.Attack:
                CheckJohnPoint();
                // For example, when the player enters zone 0, the player index becomes 1 and
                // exceeds the stalker's 0. The stalker heads to zone 0, and on entering it both
                // indices are 1, so it attacks again.
                if (johnCheckPoint > stalkerCheckPoint && currentState != ChaseState.Done)
                {
                    currentState = ChaseState.CheckPoints;
                }
                else
                {
                    StalkerGoto(johnTransform.position);
                }
                break;
            case ChaseState.Done:
                enabled = false;
                break;
        }
    }

    private void StalkerGoto(Vector3 targetPosition)
    {
        stalkerTransform.position = Vector3.MoveTowards(stalkerTransform.position, targetPosition, stalkerSpeed * Time.deltaTime);
        // Rotation aims from the position already moved this frame; the speeds are in units and
        // degrees per second.
        stalkerTransform.rotation = Quaternion.RotateTowards(stalkerTransform.rotation, Quaternion.LookRotation(targetPosition - stalkerTransform.position, Vector3.up), stalkerAngularSpeed * Time.deltaTime);
    }

    private void CheckJohnPoint()
    {
        // Only the next checkpoint in order is tested, so zones count only when entered in
        // sequence.
        if (checkPoints[johnCheckPoint].IsInside(johnTransform.position))
        {
            johnCheckPoint++;
            if (johnCheckPoint >= checkPoints.Length)
            {
                currentState = ChaseState.Done;
            }
        }
    }
}
