/*
 * Predicts where an Animator-driven walk will end once a stop is requested, and draws that
 * prediction with debug arrows and stars. Each frame, Update draws the predicted stop distance
 * while the base layer is in the walk state. Until the first stop, it calls DoStop when targetA is
 * within that distance or when stopTimer runs out. DoStop records the trigger position and the
 * prediction, sets the stop bool on the Animator and can spawn a prefab. The distance combines the
 * loop time left before the walk exit point with half-speed travel during the blend to idle.
 */
using UnityEngine;

public class AnimatorTester : MonoBehaviour
{
    public Animator animator;

    public bool hasExitTime = true;

    /// <summary>
    /// Normalized position within one walk loop at which the walk may exit; 29/44 is about 0.659.
    /// </summary>
    public float walkExitTime = 29.0f / 44.0f;
    public float walkIdleTransitionTime = 0.25f;

    public string parameterIntendStop = "intend_stop";
    public string layerName_base = "Base Layer";
    public string stateName_idle = "state_idle";
    public string stateName_walk = "state_walk";

    public float walk_speed = 0.5f;

    public GameObject spawnOnStop;
    /// <summary>
    /// Seconds left before a timed stop; it counts down only while positive and not yet stopped, so
    /// 0 disables it.
    /// </summary>
    public float stopTimer;
    public Transform targetA;

    /// <summary>
    /// Only DoStop sets this, and only to true, so a component stops at most once.
    /// </summary>
    private bool is_stopped;
    private Vector3 position_on_stop_trigger;
    private Vector3 predicted_stop;

    private void Update()
    {
        if (!animator)
            return;

        int id_layer_base = 0;

        // get animator state info
        var animator_transition_infoation = animator.GetAnimatorTransitionInfo(id_layer_base);
        var animator_current_state_info = animator.GetCurrentAnimatorStateInfo(id_layer_base);

        // duration of frame
        float delta_time = Time.deltaTime;

        // if current state is walk
        if (animator_current_state_info.fullPathHash == Animator.StringToHash(layerName_base + "." + stateName_walk))
        {
            // get distance until stop
            float my_dist = CalcDistanceToStop();

            Vector3 offset = new Vector3(0, 0.05f, 0);
            // debug draw where this player is going to stop
            DebugManager.DrawArrow(transform.position + offset, my_dist * transform.forward + transform.position + offset, Color.blue);
        }

        if (is_stopped)
        {
            // debug draw star at stop point
            DebugManager.DrawStar(Vector3.up, position_on_stop_trigger, 0.1f, 0.05f, 10, Color.red);
            DebugManager.DrawStar(Vector3.up, predicted_stop, 0.1f, 0.05f, 10, Color.red);

            // debug draw line from player to stop point
            DebugManager.DrawArrow(position_on_stop_trigger, transform.position, Color.blue);
        }

        if (!is_stopped)
        {
            if (targetA)
            {
                // Straight-line distance to the target; the stop fires as soon as it is no more
                // than the predicted stopping distance, so the walk should end near targetA.
                float my_distance = (transform.position - targetA.position).magnitude;
                float calced_distance = CalcDistanceToStop();
                if (my_distance <= calced_distance)
                {
                    DoStop();
                }
            }

            // Example: stopTimer 1.0 with 0.016 s frames reaches zero after about 63 frames and
            // fires DoStop once.
            if (stopTimer > 0)
            {
                stopTimer -= delta_time;
                if (stopTimer <= 0)
                {
                    DoStop();
                }
            }
        }
    }

    private void DoStop()
    {
        is_stopped = true;
        position_on_stop_trigger = transform.position;

        // The prediction is projected along the current forward vector, so it assumes the walk
        // continues in a straight line.
        predicted_stop = CalcDistanceToStop() * transform.forward + transform.position;

        animator.SetBool(parameterIntendStop, true);
        if (spawnOnStop)
        {
            Instantiate(spawnOnStop).transform.position = position_on_stop_trigger;
        }
    }

    /// <summary>
    /// Returns the normalized loop time still to run before the next exit point, or 0 when
    /// hasExitTime is off. The fractional part of normalizedTime gives the position in the loop.
    /// With an exit of 0.659 at position 0.4 the result is 0.259. At 0.8 the exit has passed, so it
    /// wraps to 1 + 0.659 - 0.8 = 0.859.
    /// </summary>
    private float CalculateTimeTillTransition()
    {
        if (!hasExitTime)
            return 0;

        int id_layer_base = 0;

        // get animator state info
        var animator_current_state_info = animator.GetCurrentAnimatorStateInfo(id_layer_base);

        float my_offset = animator_current_state_info.normalizedTime - (int)animator_current_state_info.normalizedTime;

        if (my_offset <= walkExitTime)
        {
            return walkExitTime - my_offset;
        }
        else
        {
            return (1 + walkExitTime - my_offset);
        }
    }

    /// <summary>
    /// Remaining loop time at full walk_speed plus the blend time at half speed, which is the
    /// average of a linear slow-down to zero. Example: 0.259 × 0.5 + 0.25 × 0.25 = 0.192.
    /// </summary>
    private float CalcDistanceToStop()
    {
        // calculate distance between my stop point and my current location
        return (CalculateTimeTillTransition() * walk_speed) + (walkIdleTransitionTime * (walk_speed / 2.0f));
    }
}
