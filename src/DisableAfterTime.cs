/*
 * Deactivates every listed object, or its own GameObject if the list is empty, a fixed time after
 * being enabled. Disabling the component cancels the pending call, so each enable restarts the
 * countdown.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableAfterTime : MonoBehaviour
{
    public float time;
    [Tooltip("Leave blank to disable this GameObject")]
    public List<GameObject> objectsToDisable = new List<GameObject>();

    void OnEnable()
    {
        Invoke("Disable", time);
    }

    void OnDisable()
    {
        CancelInvoke("Disable");
    }

    void Disable()
    {
        if(objectsToDisable != null && objectsToDisable.Count > 0)
        {
            foreach(GameObject obj in objectsToDisable)
            {
                obj.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
