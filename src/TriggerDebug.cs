/*
 * Logs the name of each collider entering or leaving this object's trigger.
 */
using UnityEngine;

public class TriggerDebug : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Enter trigger: " + other.gameObject.name);
    }

    private void OnTriggerExit(Collider other)
    {
        Debug.Log("Exit trigger: " + other.gameObject.name);
    }
}
