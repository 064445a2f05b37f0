/*
 * Camera rig that trails a target through a smoothed point: each LateUpdate SmoothDamps a private
 * follow position toward the target, puts the camera at that point plus an offset (turned by the
 * target's rotation when followRotation is set), then aims at the point.
 */
using UnityEngine;

public class CameraControllerSoftFollow : MonoBehaviour
{
    public Transform followTransform;
    public float maxDistanceAllowed = 0.5f;
    public float catchUpSpeed = 0.5f;
    public bool followRotation;
    public Vector3 offset;

    Vector3 currentFollowPosition;
    Vector3 currentVelocity;

    private void Start()
    {
        // Starting from the camera's own position makes the first frames glide toward the target
        // instead of snapping.
        currentFollowPosition = transform.position;
    }

    private void LateUpdate()
    {
        var followPosition = followTransform.position;
        // catchUpSpeed is SmoothDamp's smooth time, roughly the seconds taken to catch up, so
        // larger values follow more slowly.
        currentFollowPosition = Vector3.SmoothDamp(currentFollowPosition, followPosition, ref currentVelocity, catchUpSpeed);
        if (followRotation)
        {
            transform.position = currentFollowPosition + (followTransform.rotation * offset);
        }
        else
        {
            transform.position = currentFollowPosition + offset;
        }
        transform.LookAt(currentFollowPosition);
    }
}
