/*
 * Spins the object with random per-instance rates on each axis and can drift it upward in world
 * space at a randomised speed.
 */
using UnityEngine;

public class RotateRandom : MonoBehaviour
{
    public float rotateSpeed = 50f;
    public float gravitySpeed = 0.1f;
    public bool enableGravity;
    Vector3 randomRot;

    float randomGravityMultiplier;
    
    void Start()
    {
        randomRot = new Vector3(Random.Range(-360f, 360f), Random.Range(-360f, 360f), Random.Range(-360f, 360f));

        randomGravityMultiplier = Random.Range(0.6f,1f);
    }

    void Update()
    {
        // Each angle grows linearly with Time.time; for example, a rate of 100, rotateSpeed 50 and
        // t = 2 give 10000 degrees, which wrap when applied.
        transform.localEulerAngles = new Vector3(randomRot.x * (Time.time * rotateSpeed), randomRot.y * (Time.time * rotateSpeed), randomRot.z * (Time.time * rotateSpeed));
        if (enableGravity)
        {
            // The drift is upward in world space, scaled per instance by 0.6 to 1.
            transform.Translate(Vector3.up * (Time.deltaTime * gravitySpeed * randomGravityMultiplier), Space.World);
        }
    }
}
