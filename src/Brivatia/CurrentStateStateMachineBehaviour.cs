using UnityEngine;

namespace brivatia
{
    /*This behavior sets a bool parameter in an animator whenever it's running. I originally set up this as a state when we were trying to control the 
     the existing (old) idle / alert system for all our characters with the same set of animations as the player.
     
     I ended up abandoning this in favor of having two seperate sets of state system for NPCs and Player. Now this class just sits around in case it's useful.
     */
    public class CurrentStateStateMachineBehaviour : StateMachineBehaviour
    {
        //the parameter used as state
        public string animBoolParam = "";

        //it is called when a transition starts and the state machine starts to evaluate this state
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Overlapping states sharing the same parameter can clear it while another still runs.
            animator.SetBool(animBoolParam, true);
        }

        //called just before leaving a state
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetBool(animBoolParam, false);
        }
    }
}
