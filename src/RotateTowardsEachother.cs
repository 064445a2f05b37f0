using UnityEngine;

[ExecuteInEditMode]
public class RotateTowardsEachother : MonoBehaviour
{
    public Transform startOBJTransform;
    public Transform endOBJTransform;

    private void Update()
    {
        Vector3 start = startOBJTransform.position;
        Vector3 pointOfInterest = endOBJTransform.position - start;
        // Both objects get the same rotation, so start faces end and end faces the same way, away
        // from start.
        Quaternion rotation = Quaternion.LookRotation(pointOfInterest.normalized, Vector3.up);
        startOBJTransform.rotation = rotation;
        endOBJTransform.rotation = rotation;
    }
}
