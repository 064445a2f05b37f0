/*
 * Moves this object along direction so it keeps up with source, but never moves it backward.
 */
using UnityEngine;

public class PositionRatchet : MonoBehaviour
{
    public Vector3 direction = Vector3.forward;
    public Transform source;

    public float offset;
   
    void Update ()
    {
        if (!source)
        {
            return;
        }

        var diff = source.position - transform.position;
        if (diff.sqrMagnitude == 0)
        {
            return;
        }
        
        // Example: direction forward, source 3 units ahead, offset -1 gives a move of 2; a source
        // behind gives a negative dot that is clamped to 0.
        transform.position = transform.position + direction * Mathf.Max(0f, Vector3.Dot(diff, direction) + offset);

    }
}
