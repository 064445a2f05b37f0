/*
 * Turns this object each LateUpdate to face the target's position.
 */
using UnityEngine;

public class CameraLookAt : MonoBehaviour
{
    public Transform target;

    private void LateUpdate()
    {
        transform.LookAt(target.position);
    }
}
