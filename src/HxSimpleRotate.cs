/*
 * Spins the object about its own local axes.
 */
using UnityEngine;

public class HxSimpleRotate : MonoBehaviour {

    public Vector3 RotateSpeed;

	void Update ()
    {
        // The euler angles are scaled by the frame time, so RotateSpeed is in degrees per second.
        transform.Rotate(RotateSpeed * Time.deltaTime, Space.Self);
	}
}
