/*
 * A component with no members; it carries only its class attribute.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class MeatHookInteractionHelper : MonoBehaviour
{
}
