/*
 * Performs the same find-or-create of the sandbox object as the climb behaviour, then triggers
 * crouch_amount and a fall_crouch_amount whose arguments depend on landing speed.
 */
using UnityEngine;

public class Dummy_StateBehaviour_Land : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Debug.LogWarning("Careful, you're using a not-offical StateMachineBehaviour in the Animator. Use this just locally. Dont submmit");

        GameObject go = GameObject.Find("Dummy_SandboxGameObject");
        
        Dummy_AnimParameter dap;
        if (go == null) {
            go = new GameObject("Dummy_SandboxGameObject");
            dap = go.AddComponent<Dummy_AnimParameter>();
        }
        else {
            dap = go.GetComponent<Dummy_AnimParameter>();
            if (dap == null)
                dap = go.AddComponent<Dummy_AnimParameter>();
        }

        // Sampled on entry only; above 0.5 the fall crouch gets a first argument of 0.5 and a last
        // of 1.25, otherwise 0 and 1.
        var forwardSpeed = animator.GetFloat("forward_speed");

        dap.Trigger("crouch_amount", 0.15f, 1f, 0f, 1.25f); // 0 - 1 - 0 - 1.25f = very slow anim
        
        if(forwardSpeed > 0.5f)
            dap.Trigger("fall_crouch_amount", 0.5f, 1f, 0f, 1.25f);
        else
            dap.Trigger("fall_crouch_amount", 0f, 1f, 0f, 1f);
        
    }
}
