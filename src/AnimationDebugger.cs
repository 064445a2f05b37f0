/*
 * Holds a public Animator reference on a GameObject and does nothing else.
 */
using UnityEngine;

public class AnimationDebugger : MonoBehaviour
{
    public Animator animator;
}
