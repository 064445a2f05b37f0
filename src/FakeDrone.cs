/*
 * Runs a small state machine for a NavMeshAgent drone that seeks and cleans sediment. Each frame
 * it queries the closest free puddle node within searchRange, then decides the state, steers the
 * agent and removes fill from the target node, in that order. Idle picks a node and moves to it.
 * Moving switches to cleaning within cleaningRange. Cleaning returns to Idle when the node is
 * empty or the query finds nothing.
 */
using UnityEngine;
using Unity.Mathematics;
using Brivatia;

public class FakeDrone : MonoBehaviour
{
    public enum BehaviourState
    {
        /// <summary>
        /// Used only as a "no change" marker in UpdateState; it is never stored as a current state.
        /// </summary>
        None,
        Idle,
        MovingToSediment,
        CleaningSediment,
    }

    [Min(0.1f)]
    public float cleaningRange = 1f;
    [Min(0.1f)]
    public float searchRange = 20f;

    public Light cleanerLight;

    private UnityEngine.AI.NavMeshAgent navMeshAgent;

    private BehaviourState  currentBehaviourState = BehaviourState.Idle;

    private Vector3         currentTargetPos;
    /// <summary>
    /// Index of the targeted node in targetPuddle; it is valid only while targetPuddle is set.
    /// </summary>
    private int             targetNodeIndex;
    private SedimentPuddle  targetPuddle;

    // Start is called before the first frame update
    void Start()
    {
        navMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();
    }

    void UpdateState()
    {
        var targetState = BehaviourState.None;

        var closestPuddleNodeQueryInput = new SedimentPuddle.ClosestNodeQueryInput()
        {
            filter      = SedimentPuddle.ClosestNodeQueryFilter.FreeOnly,
            queryRange  = searchRange,
            queryPosition = transform.position,
        };

        // The result is read only when foundSediment is true.
        var foundSediment = EnvironmentalSedimentSystem.GetClosestPuddleNode(closestPuddleNodeQueryInput, out var closestPuddleNodeQueryResult);
        
        switch(currentBehaviourState)
        {
            case BehaviourState.Idle:
                {
                    if(foundSediment)
                    {
                        // Converts the node's puddle-local position to world space for navigation
                        // and range checks.
                        currentTargetPos    = closestPuddleNodeQueryResult.puddle.transform.TransformPoint(new float3(closestPuddleNodeQueryResult.nodeStaticState.localPosition));
                        targetNodeIndex     = closestPuddleNodeQueryResult.nodeIndex;
                        targetPuddle        = closestPuddleNodeQueryResult.puddle;
                        targetState         = BehaviourState.MovingToSediment;
                    }

                    break;
                }
            case BehaviourState.MovingToSediment:
                {
                    // A different closest node drops the drone to Idle, which retargets on the
                    // next frame. If nothing is found, the drone keeps moving to its old target.
                    if(foundSediment && closestPuddleNodeQueryResult.nodeIndex != targetNodeIndex)
                    {
                        targetState = BehaviourState.Idle;
                    }
                    else if((transform.position - currentTargetPos).magnitude < cleaningRange)
                    {
                        targetState = BehaviourState.CleaningSediment;
                    }

                    break;
                }
            case BehaviourState.CleaningSediment:
                {
                    if(!foundSediment)
                    {
                        targetState = BehaviourState.Idle;
                    }
                    else if(!targetPuddle || (targetPuddle.GetNodeDynamicState(targetNodeIndex, out var nodeDynamicState) && nodeDynamicState.fill <= Mathf.Epsilon))
                    {
                        targetState = BehaviourState.Idle;
                    }

                    break;
                }
        }

        // None means no transition was chosen, so the current state is kept.
        if(targetState != BehaviourState.None)
        {
            currentBehaviourState = targetState;
        }
    }

    void UpdateNav()
    {
        if (currentBehaviourState == BehaviourState.MovingToSediment)
        {
            // Reassigned every frame while moving, although currentTargetPos changes only when a
            // node is picked from Idle.
            navMeshAgent.destination = currentTargetPos;
        }
    }

    void UpdateSedimentClean()
    {

        if(currentBehaviourState == BehaviourState.CleaningSediment)
        {
            // Removes fill at a rate of 1 unit per second.
            targetPuddle.RemoveFillFromNode(targetNodeIndex, 1.0f * Time.deltaTime);
        }

        // The light is on exactly while cleaning.
        cleanerLight.enabled = currentBehaviourState == BehaviourState.CleaningSediment;
    }

    // Update is called once per frame
    void Update()
    {
        UpdateState();

        UpdateNav();

        UpdateSedimentClean();
    }

    void OnDrawGizmos()
    {
        if(currentBehaviourState == BehaviourState.MovingToSediment)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, currentTargetPos);
        }
    }
}
