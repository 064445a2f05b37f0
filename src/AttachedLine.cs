/*
 * Keeps a two-point world-space LineRenderer stretched between two Transforms, updating every
 * frame, in edit mode as well. The end point can be swapped at runtime through SetEndPoint.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(LineRenderer))]
public class AttachedLine : MonoBehaviour
{
	[SerializeField]
	private LineRenderer line = default;
	[SerializeField]
	private Transform startPoint = default, endPoint = default;

	private void Start()
	{
		line.positionCount = 2;
		line.useWorldSpace = true;
	}

	private void Update()
	{
		// If either end is unassigned, the line keeps whatever positions it last had.
		if (startPoint && endPoint)
		{
			line.SetPosition(0, startPoint.position);
			line.SetPosition(1, endPoint.position);
		}
	}

    public Transform GetStartPoint()
    {
        return startPoint;
    }

	public Transform GetEndPoint()
	{
		return endPoint;
	}

    public void SetEndPoint(Transform newEndPoint)
    {
        endPoint = newEndPoint;
    }
}
