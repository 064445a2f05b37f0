using UnityEngine;

/// <summary>
/// A piece of debris in the flight sequence. FlightDebrisSpawner places it ahead of the flight
/// path and sets Direction toward a point on the path; it then flies along Direction, tumbling,
/// until the spawner deactivates it for being left behind.
/// </summary>
public class FlightDebris : MonoBehaviour
{
    [Header("How fast (units per second) the debris travels along its direction")]
    public float speed = 10.0f;

    [Header("How fast (degrees per second) the debris tumbles")]
    public float tumbleSpeed = 90.0f;

    /// <summary>
    /// Unit direction of travel in world space.
    /// </summary>
    public Vector3 Direction { get; set; }

    private Vector3 tumbleAxis = Vector3.up;

    private void OnEnable()
    {
        // Each reuse from the pool tumbles about a new axis.
        tumbleAxis = Random.insideUnitSphere;
        if (tumbleAxis.sqrMagnitude < 0.0001f)
        {
            tumbleAxis = Vector3.up;
        }
    }

    private void Update()
    {
        float elapsed = Time.deltaTime;
        transform.position += Direction * (speed * elapsed);
        transform.Rotate(tumbleAxis, tumbleSpeed * elapsed);
    }
}
