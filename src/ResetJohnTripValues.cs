/*
 * Clears the Trip_GetUp bool whenever the animator enters this state.
 */
using UnityEngine;

public class ResetJohnTripValues : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.SetBool("Trip_GetUp", false);
    }
}
