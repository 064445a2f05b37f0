/*
 * When the animator enters this state, finds or creates the sandbox object holding a
 * Dummy_AnimParameter and triggers its crouch_amount parameter.
 */
using UnityEngine;

public class Dummy_StateBehaviour_Climb : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Debug.LogWarning("Careful, you're using a not-offical StateMachineBehaviour in the Animator. Use this just locally. Dont submmit");

        // Looked up by name on each entry, so later entries reuse the object created the first
        // time.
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

        dap.Trigger("crouch_amount", 0.15f, 1f, 0f, 1.25f); // 0 - 1 - 0 - 1.25f = very slow anim
    }
}
