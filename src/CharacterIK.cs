/*
 * Pins one Animator IK goal, the right hand by default, to torchHand's position and rotation
 * during the IK pass.
 */
using UnityEngine;

public class CharacterIK : MonoBehaviour
{
    public Transform torchHand;
    public AvatarIKGoal hand = AvatarIKGoal.RightHand;
    Animator animator;
     
    void Start()
    {
        // OnAnimatorIK is only called when the Animator's layer has IK Pass enabled.
        animator = GetComponent<Animator>();
    }
     
    void OnAnimatorIK(int layerIndex)
    {
        if (torchHand)
        {
            animator.SetIKPosition(hand, torchHand.position);
            animator.SetIKRotation(hand, torchHand.rotation);
            // Weights of 1 make the goal fully replace the animated hand pose.
            animator.SetIKPositionWeight(hand, 1f);
            animator.SetIKRotationWeight(hand, 1f);
        }
    }     
}
