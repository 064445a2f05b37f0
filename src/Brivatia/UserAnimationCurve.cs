/*
 * Drives an animator float parameter along an animation curve once any of the listed animator
 * states is entered. Update steps from Ready through InProgress and Finished and back to Ready.
 * Any change of state resets stateTimer, and otherwise the timer gathers frame time, so InProgress
 * measures its delay and curve from its own start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class UserAnimationCurve : MonoBehaviour
	{
        public enum eState
        {
            None,
            Ready,
            InProgress,
            Finished,
        }
        
        private eState currentState = eState.Ready;
        [System.Serializable]
        public class StateAddress
        {
            public int layerIndex; 
            public string stateName;
            public bool ignoreWhenInTransition;
        }

        [Header("Where we shall find the animator to use at runtime")]
        public GameObject animatorParent;

        [Header("Variable we will update")]
        public string variableName;

        [Header("Triggers")]
        public List<StateAddress> stateTriggers;

        [Header("How the variable will update over time")]
        public float delayPeriod = 0;
        public float animationCurvePeriod = 1;
        public float animationCurveScale = 1;
        public AnimationCurve animationCurve;
        public float valueWhenNotActive = 0;

        [Header("Can we interupt if the start condition occurs whilst we are in progress")]
        public bool allowInterupt = false;

		protected Animator animator;
        float stateTimer = 0;

        void OnValidate()
        {
            
        }

        protected virtual bool IsTriggered()
        {
            // Returns true as soon as any one listed state matches, so the order of the list does
            // not change the result.
            foreach (var s in stateTriggers)
            {
                if (Utils.IsAnimatorInState(animator, s.layerIndex, s.stateName, s.ignoreWhenInTransition))
                {
                    return true;
                }
            }
            return false;
        }

        private void Update()
        {
            var elapsed = Time.deltaTime;

            // The lookup is repeated every frame until an animator is found, and animatorParent is
            // searched in preference to this object.
            if(animator == null)
            {
                if (animatorParent)
                {
                    animator = animatorParent.GetComponentInChildren<Animator>();
                }
				else
				{
                    animator = GetComponentInChildren<Animator>();
				}
            }

            if(!animator)
            {
                return;
			}

            // A curveTime of -1 means no curve sample this frame, and a newState of None means the
            // state stays as it is.
            float curveTime = -1;
            var newState = eState.None;
            switch(currentState)
            {
                case eState.Ready:
                {
                        if(IsTriggered())
                        {
                            // The triggering frame writes nothing; the parameter is first set on
                            // the next frame.
                            newState = eState.InProgress;
                        }
                        break;
                }

                case eState.InProgress:
                {
                        if(allowInterupt)
                        {
                            if(IsTriggered())
                            {
                                // Restarts the delay and the curve without leaving the InProgress
                                // state.
                                stateTimer = 0;
                            }
                        }

                        // The strict comparison writes valueWhenNotActive until the delay has
                        // passed; e.g. delay 0.5, period 2 and timer 1.5 give t 1 and curveTime
                        // 0.5.
                        if (stateTimer > delayPeriod)
                        {
                            float t = stateTimer - delayPeriod;
                            if (t < animationCurvePeriod)
                            {
                                curveTime = (t / animationCurvePeriod);
                            }
                            else
                            {
                                // The last sample is taken at the end of the curve; Finished and
                                // the Ready that follows write nothing, so the parameter keeps
                                // this final value.
                                curveTime = 1;
                                newState = eState.Finished;
                            }
                        }

                        float value = curveTime > -1 ? animationCurve.Evaluate(curveTime) * animationCurveScale : valueWhenNotActive;
                        animator.SetFloat(variableName, value);
                        break;
                }

                case eState.Finished:
                {
                    // The single frame spent in Finished stops a trigger from restarting the curve
                    // on the frame it ends.
                    newState = eState.Ready;
                    
                    break;
                }
            }

            if(newState == eState.None)
            {
                stateTimer += elapsed;
			}
			else
			{
                currentState = newState;
                stateTimer = 0;
            }
        }
    }
}
