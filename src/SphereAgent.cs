/*
 * Moves the object each frame through a SphereGrid of overlapping spheres. It heads toward target
 * when the target lies within boundRange of the grid, and toward restingTarget otherwise. Each
 * step moves toward the first waypoint from SpherePathFinding, capped at speed units per second.
 * The sphere whose centre is nearest the agent grows toward baseScale times nodeInsideScale.
 * Spheres it has left shrink back to baseScale and leave nodesScalingBack once they reach it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SphereAgent : MonoBehaviour
{
	public float speed = 1f;
	public Transform target;
	public Transform restingTarget;
	[Space]
	public float boundRange = 2f;
	public SphereGrid bounds;
	public float nodeInsideScale = 1.2f;
	public float nodeScaleSpeed = 1f;
	SphereNode insideNode;
	List<SphereNode> nodesScalingBack = new List<SphereNode>();

	void Update()
	{
		var finalPosition = restingTarget.position;
		// GetDistance is zero inside any sphere, so the target is followed while it is no more
		// than boundRange outside the grid's surface.
		if (bounds.GetDistance(target.position) < boundRange)
		{
			finalPosition = target.position;
		}

		var nextPosition = SpherePathFinding.FindNextPosition(bounds, transform.position, finalPosition);
		transform.position = Vector3.MoveTowards(transform.position, nextPosition, speed * Time.deltaTime);
		var closestPoint = bounds.GetClosestNodeCenter(transform.position);
		if (nodesScalingBack.Contains(closestPoint))
		{
			nodesScalingBack.Remove(closestPoint);
		}

		// On the first frame insideNode is null, so a null entry is added here, and DoNodesScaling
		// drops it on the same frame.
		if (insideNode != closestPoint)
		{
			nodesScalingBack.Add(insideNode);
			insideNode = closestPoint;
		}

		DoNodesScaling();
	}

	void DoNodesScaling()
	{
		if (insideNode)
		{
			var insideScaling = Mathf.MoveTowards(insideNode.scaleTarget.localScale.x, insideNode.baseScale * nodeInsideScale, nodeScaleSpeed * Time.deltaTime);
			insideNode.scaleTarget.localScale = new Vector3(insideScaling, insideScaling, insideScaling);
		}

		var nodesDone = new List<SphereNode>();
		var listCount = nodesScalingBack.Count;
		for (int i = 0; i < listCount; i++)
		{
			var node = nodesScalingBack[i];
			if (!node)
			{
				nodesDone.Add(node);
				continue;
			}
			var scaling = Mathf.MoveTowards(node.scaleTarget.localScale.x, node.baseScale, nodeScaleSpeed * Time.deltaTime);
			node.scaleTarget.localScale = new Vector3(scaling, scaling, scaling);

			// MoveTowards returns the target value exactly once it is within one step, so this
			// equality reliably ends the shrink.
			if (scaling == node.baseScale)
			{
				nodesDone.Add(node);
			}
		}

		foreach (var node in nodesDone)
		{
			nodesScalingBack.Remove(node);
		}
	}

	void OnDrawGizmosSelected()
	{
		if (Application.isPlaying)
		{
			Gizmos.color = Color.red;
			var path = SpherePathFinding.FindPath(bounds, transform.position, target.position).ToArray();
			var pathLength = path.Length;
			if (pathLength > 0)
			{
				Gizmos.DrawLine(path[0], transform.position);
				for (int i = 1; i < pathLength; i++)
				{
					Gizmos.DrawLine(path[i], path[i - 1]);
				}
			}
		}
	}

}
