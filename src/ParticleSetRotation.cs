/*
 * While the system plays, copies the target's Euler angles into the start rotation of newly
 * emitted particles each frame.
 */
using UnityEngine;

public class ParticleSetRotation : MonoBehaviour
{
    public Transform target;

    ParticleSystem ps;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
    }
    
    void Update()
    {
        if (ps && ps.isPlaying)
        {
            // The start rotation takes radians, and the per-axis values only apply when 3D start
            // rotation is enabled on the system.
            var rot = target.transform.eulerAngles * Mathf.Deg2Rad;
            var main = ps.main;
            main.startRotationX = rot.x;
            main.startRotationY = rot.y;
            main.startRotationZ = rot.z;
        }
    }
}
