/*
 * Forwards Unity's OnAnimatorMove callback to a virtual method that subclasses can override.
 */
using UnityEngine;

public class AnimatorHook : MonoBehaviour
{
    private void OnAnimatorMove()
    {
        OnAnimatorHookMove();
    }

    public virtual void OnAnimatorHookMove()
    {
    }
}
