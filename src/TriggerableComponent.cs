/*
 * Base for components that react when triggered; OnTriggered does nothing unless a subclass
 * overrides it.
 */
using UnityEngine;

public class TriggerableComponent : MonoBehaviour
{
    public virtual void OnTriggered() { }
}
