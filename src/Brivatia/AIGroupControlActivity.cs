/*
 * Turns trigger requests into a small state machine for a group activity. OnTrigger stores only
 * the latest request. Each frame the subclass runs the base membership and logic pass, then
 * consumes a request only when it fits the current state. Start moves Idle to Executing, Cancel
 * moves Executing to Cancelled, and Cancelled returns to Idle on the next update. A request that
 * does not fit stays pending until it is overwritten or matched.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using DG.Tweening.Core;
using Unity.Mathematics;

namespace brivatia
{
    public class AIGroupControlActivity : AIGroupControlBase
    {
        public enum eTriggerType
        {
            None,
            Start,
            Cancel,
        }

        
        protected eTriggerType requestedTrigger;
        
        public bool IsCurrentlyExecuting { get; protected set; }
        
        public virtual void OnTrigger(eTriggerType triggerType)
        {
            requestedTrigger = triggerType;
        }
        
    }

    public class AIGroupControlActivityPlayerLookedAtUs : AIGroupControlActivity
    {
        private eState currentState = eState.Idle;
        private float stateTimer = 0f;

        public enum eState
        {
            None,
            Idle,
            Executing,
            Cancelled,
        }
        
        protected override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            
            
            var targetState = eState.None;
            switch (currentState)
            {
                case eState.Idle:
                {
                    if (requestedTrigger == eTriggerType.Start)
                    {
                        requestedTrigger = eTriggerType.None;
                        targetState = eState.Executing;
                    }
                } 
                    break;
                case eState.Executing:
                    if (requestedTrigger == eTriggerType.Cancel)
                    {
                        requestedTrigger = eTriggerType.None;
                        targetState = eState.Cancelled;
                    }
                    break;
                case eState.Cancelled:
                {
                    targetState = eState.Idle;
                }
                    break;
            }
            
            
            if (targetState != eState.None)
            {
                // target state
                currentState = targetState;
                stateTimer = 0f;
            }
            else
            {
                // stateTimer measures time since the last transition. It is zeroed on a transition
                // frame and accumulates frame time otherwise.
                stateTimer = stateTimer + elapsed;
            }
            
        }
    }
}
