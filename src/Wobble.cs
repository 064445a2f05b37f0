/*
 * Swings this object's local rotation or local position along an axis as a sine of game time.
 */
using UnityEngine;

public class Wobble : MonoBehaviour
{
    public float frequency = 1f;
    public float amplitude = 1f;
    public bool rotation = true;

    public Vector3 axis = Vector3.forward;

    private void Update()
    {
        // Amplitude is in degrees when rotating and in units when moving; one cycle takes
        // 2π/frequency seconds.
        float offset = Mathf.Sin(Time.time * frequency) * amplitude;
        if (rotation)
            transform.localRotation = Quaternion.AngleAxis(offset, axis.normalized);
        else
            transform.localPosition = axis.normalized * offset;
    }
}
