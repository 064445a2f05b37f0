/*
 * Swings the local Y angle back and forth around startRot by up to rotateDist degrees, in edit
 * mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotateBackForth : MonoBehaviour
{
	public float rotateDist = 10f;
	public float rotateSpeed = 50f;
	public float startRot = 45f;

	void Start()
	{
	}


	void Update()
	{
        // Mathf.Sin takes radians, so a rotateSpeed of 50 gives a full swing about every 0.126 s.
        transform.localEulerAngles = new Vector3(0, Mathf.Sin(Time.time * rotateSpeed) * rotateDist + startRot, 0);
    }
}
