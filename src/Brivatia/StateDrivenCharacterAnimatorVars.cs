/*
 * Holds animator parameter values that other code fills in, and pushes them into an Animator by
 * name in ApplyToAnimator. On the first apply, each name is checked against the animator's
 * parameters. Names that are missing or have the wrong type go into a fail list and are skipped on
 * that apply and every later one. ResetForDebugMovement returns most of the values to neutral
 * defaults.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/StateDrivenCharacterAnimatorVars")]
    public class StateDrivenCharacterAnimatorVars : MonoBehaviour
    {
        [Header("Disable all vars from being updated")]
        public bool disableAll = false;
        [Header("Add patterns separated by space - to disable certain vars only")]
        public string disableMatching;

        [Header("Variables to send to the animator")]
        public float forward_speed;
        public float forward_velocity;
        public float forward_intent;
        public float forward_intent_unrestricted;
        public float forward_acceleration;
        public float vertical_speed;

        public float crouch_amount;
        public float fall_crouch_amount;
        public float stumble_amount;
        
        public float distance_from_ground;
        public float initial_distance_from_ground;
        public float ground_pitch;
        public float ground_pitch_start_value;
        public float turn_rate;
        
        public float fall_timer;
        public float landing_vertical_speed;
        public float landing_recovery_amount;

        public bool intend_180;
        public bool intend_jump;
        public bool intend_hop;
        public bool intend_slide;
        public bool intend_edge_teeter;
        public bool intend_idle;
        public bool intend_walk;
        public bool intend_run;
        public bool intend_backwards;
        public bool intend_pivot;

        public bool swimming;
        public float swim_turn_rate;
        public float swim_distance_from_fluid_surface;
        public float swim_fluid_depth;
        public float swim_twist_rate;
        public float swim_local_look_pitch;

        public float fluid_wade_depth;
        public bool swim_unconcious;
        public float immersion_vertical_speed;
        public float time_swimming;
        public float drown_amount;

        // New variables for obstacles and ledges
        public float obstacle_height;
        public float obstacle_distance;
        public float obstacle_side_right;
        public float obstacle_side_left;
        public float obstacle_low_right;
        public float obstacle_low_left;

        public float ledge_height;
        public float ledge_distance;

        public float time_sliding;

        public float poi_facing_yaw;
        public float poi_facing_pitch;

        public float sideways_amount;
        public float narrow_walkway;

        public float input_primary_horizontal;
        public float input_primary_vertical;

        public float normalised_state_time;

        public float yaw_intent;
        public float yaw_intent_smoothed;

        public bool button_pressed;

        public bool interacting;
        public bool in_timeline;

        /// <summary>
        /// Stored on each apply for the helpers and CheckValid to use. It is null before the first
        /// apply gets past the editor switch.
        /// </summary>
        Animator _animator;

        /// <summary>
        /// Zeroes speeds, swim and obstacle data and leaves idle as the only intent.
        /// swim_local_look_pitch, obstacle_low_left, obstacle_low_right and normalised_state_time
        /// keep their current values.
        /// </summary>
        public void ResetForDebugMovement()
        {
            forward_speed = 0.0f;
            forward_velocity = 0.0f;
            forward_intent = 0.0f;
            forward_intent_unrestricted = 0.0f;
            forward_acceleration = 0.0f;
            vertical_speed = 0.0f;

            crouch_amount = 0.0f;
            fall_crouch_amount = 0.0f;
            stumble_amount = 0.0f;

            distance_from_ground = 0.0f;
            initial_distance_from_ground = 0.0f;
            ground_pitch = 0.0f;
            ground_pitch_start_value = 0.0f;
            turn_rate = 0.0f;

            fall_timer = 0.0f;
            landing_vertical_speed = 0.0f;
            landing_recovery_amount = 0.0f;

            intend_180 = false;
            intend_jump = false;
            intend_hop = false;
            intend_slide = false;
            intend_edge_teeter = false;
            // After a reset, idle is the only intent flag that is true.
            intend_idle = true;
            intend_walk = false;
            intend_run = false;
            intend_backwards = false;
            intend_pivot = false;

            swimming = false;
            swim_turn_rate = 0.0f;
            swim_distance_from_fluid_surface = 0.0f;
            swim_fluid_depth = 0.0f;
            swim_twist_rate = 0.0f;

            fluid_wade_depth = 0.0f;
            swim_unconcious = false;
            immersion_vertical_speed = 0.0f;
            time_swimming = 0.0f;
            drown_amount = 0.0f;

            obstacle_height = 0.0f;
            obstacle_distance = 1.5f; // Safe default
            obstacle_side_left = 0.0f;
            obstacle_side_right = 0.0f;

            ledge_height = 0.0f;
            ledge_distance = 99f; // Safe default

            time_sliding = 0.0f;

            poi_facing_yaw = 0.0f;
            poi_facing_pitch = 0.0f;

            sideways_amount = 0.0f;
            narrow_walkway = 0.0f;

            input_primary_horizontal = 0.0f;
            input_primary_vertical = 0.0f;

            yaw_intent = 0.0f;
            yaw_intent_smoothed = 0.0f;

            button_pressed = false;
            interacting = false;
            in_timeline = false;
        }

        /// <summary>
        /// The editor switch returns before the animator is stored, so while it is on, validation
        /// waits for the first call that gets past it. The fail list is built against the animator
        /// given on that call, and later calls with a different animator reuse the same list.
        /// </summary>
        public void ApplyToAnimator(Animator animator)
        {
            if (HelperEditorSettings.DisableAnimationVariables)
                return;

            _animator = animator;

            // Calls can go in any order, since each helper validates and sends only its own name.
            SetFloat("forward_speed",           forward_speed);
            SetFloat("forward_velocity",        forward_velocity);
            SetFloat("forward_intent",          forward_intent);
            SetFloat("forward_intent_unrestricted", forward_intent_unrestricted);
            SetFloat("forward_acceleration",    forward_acceleration);
            SetFloat("vertical_speed",          vertical_speed);
            
            SetFloat("crouch_amount",           crouch_amount);
            SetFloat("fall_crouch_amount",      fall_crouch_amount);
            SetFloat("stumble_amount",          stumble_amount);
            
            SetFloat("distance_from_ground",    distance_from_ground);
            SetFloat("initial_distance_from_ground", initial_distance_from_ground);
            SetFloat("ground_pitch",            ground_pitch);
            SetFloat("ground_pitch_start_value", ground_pitch_start_value);
            SetFloat("turn_rate",               turn_rate);
            
            SetFloat("fall_timer",              fall_timer);
            SetFloat("landing_vertical_speed",  landing_vertical_speed);
            SetFloat("landing_recovery_amount", landing_recovery_amount);
            
            SetBool("intend_180",  intend_180);
            SetBool("intend_jump",  intend_jump);
            SetBool("intend_hop",  intend_hop);
            SetBool("intend_slide", intend_slide);
            SetBool("intend_edge_teeter", intend_edge_teeter);
            SetBool("intend_idle", intend_idle);
            SetBool("intend_walk", intend_walk);
            SetBool("intend_run", intend_run);
            SetBool("intend_backwards", intend_backwards);
            SetBool("intend_pivot", intend_pivot);
            
            SetBool("swimming",                         swimming);
            SetFloat("swim_turn_rate",                  swim_turn_rate);
            SetFloat("swim_local_look_pitch",           swim_local_look_pitch);
            SetFloat("swim_distance_from_fluid_surface", swim_distance_from_fluid_surface);
            SetFloat("swim_fluid_depth",                swim_fluid_depth);
            SetFloat("swim_twist_rate",                 swim_twist_rate);
            SetFloat("fluid_wade_depth",                fluid_wade_depth);
            SetFloat("immersion_vertical_speed",        immersion_vertical_speed);
            SetFloat("time_swimming",                   time_swimming);
            SetFloat("drown_amount",                    drown_amount);
            SetBool("swim_unconcious",                  swim_unconcious);

            SetFloat("obstacle_height",                 obstacle_height);
            SetFloat("obstacle_distance",               obstacle_distance);
            SetFloat("obstacle_side_left",              obstacle_side_left);
            SetFloat("obstacle_side_right",             obstacle_side_right);
            SetFloat("obstacle_low_left",               obstacle_low_left);
            SetFloat("obstacle_low_right",              obstacle_low_right);

            SetFloat("ledge_height",  ledge_height);
            SetFloat("ledge_distance", ledge_distance);

            SetFloat("time_sliding", time_sliding);

            SetFloat("poi_facing_yaw", poi_facing_yaw);
            SetFloat("poi_facing_pitch", poi_facing_pitch);

            SetFloat("sideways_amount", sideways_amount);
            SetFloat("narrow_walkway", narrow_walkway);

            SetFloat("input_primary_horizontal", input_primary_horizontal);
            SetFloat("input_primary_vertical", input_primary_vertical);

            SetFloat("normalised_state_time", normalised_state_time);

            SetFloat("yaw_intent", yaw_intent);
            SetFloat("yaw_intent_smoothed", yaw_intent_smoothed);

            SetBool("button_pressed", button_pressed);
            SetBool("interacting", interacting);
            SetBool("in_timeline", in_timeline);

            // Cleared only after every parameter has been sent once, so the first apply checks
            // each name. Every later apply just sends the names that passed.
            if (isInitialRun) {
                isInitialRun = false;
            }
        }

        bool isInitialRun = true;
        /// <summary>
        /// Names found invalid on the first apply. The list is never emptied, so a parameter added
        /// to the animator later still stays skipped.
        /// </summary>
        List<string> failList = new List<string>();
        string errorReport = "";

        /// <summary>
        /// Fails a name when the animator lacks it or holds it as another type. For example, if the
        /// animator has swimming as a Float, SetBool("swimming") fails and is never sent.
        /// </summary>
        bool CheckValid(string name, AnimatorControllerParameterType typeExpected) {
            if (SomervilleUtils.TryFindVariableType(name, _animator, out AnimatorControllerParameterType type)) {
                if (type != typeExpected) {
                    failList.Add(name);
                    return false;
                }
            }
            else {
                failList.Add(name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true for every name, so no parameter is filtered at this step.
        /// </summary>
        bool IsUpdateAllowed(string name) {
            return true;
        }

        /// <summary>
        /// Steps run in this order: filter, first-run validation, then the fail-list check. A name
        /// that fails on the first apply is therefore skipped on that same call, not just on later
        /// ones.
        /// </summary>
        void SetBool(string name, bool value) {
            if (!IsUpdateAllowed(name))
                return;

            if (isInitialRun) {
                CheckValid(name, AnimatorControllerParameterType.Bool);
            }

            if (failList.Contains(name)) {
                return;
            }

            _animator.SetBool(name, value);
        }

        /// <summary>
        /// Float parameters go through the same steps as SetBool, validated against the Float type.
        /// </summary>
        void SetFloat(string name, float value) {
            if (!IsUpdateAllowed(name))
                return;

            if (isInitialRun) {
                CheckValid(name, AnimatorControllerParameterType.Float);
            }

            if (failList.Contains(name)) {
                return;
            }

            _animator.SetFloat(name, value);
        }
    }
}
