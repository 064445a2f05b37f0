using System.Collections.Generic;
using UnityEngine;

public class SphereGrid : MonoBehaviour
{
	public enum Style { Manual, GetChildren }
	public Style style;
	public SphereNode[] nodes;

	void Start()
	{
		FindNeighbours();
	}

	/// <summary>
	/// Also clears each node's search costs and parent, so a fresh search starts clean.
	/// </summary>
	public void FindNeighbours()
	{
		if (style == Style.GetChildren)
		{
			nodes = GetComponentsInChildren<SphereNode>();
		}

		foreach (var n in nodes)
		{
			n.neighbours.Clear();
			n.gCost = 0;
			n.hCost = 0;
			n.parent = null;
		}

		var refList = new List<SphereNode>(nodes);
		while (refList.Count > 0)
		{
			var n = refList[0];
			foreach (var r in refList)
			{
				if (r != n)
				{
					var sqrDist = (n.position - r.position).sqrMagnitude;
					// Spheres link only when they overlap: radii 1 and 2 link at 2.9 apart, not at
					// 3.
					if (sqrDist < (n.radius + r.radius) * (n.radius + r.radius))
					{
						n.neighbours.Add(r);
						r.neighbours.Add(n);
					}
				}
			}
			// Each pair is tested once, since n drops out before later nodes are scanned.
			refList.Remove(n);
		}
	}

	public SphereNode GetClosestNodeCenter(Vector3 point)
	{
		var closestNode = (SphereNode)null;
		var closestSqrDist = float.MaxValue;
		foreach (var n in nodes)
		{
			var sqrDist = (n.position - point).sqrMagnitude;
			// A node whose centre matches the point exactly is included; with no nodes this returns
			// null.
			if (sqrDist < closestSqrDist)
			{
				closestNode = n;
				closestSqrDist = sqrDist;
			}
		}
		return closestNode;
	}

	public float GetDistance(Vector3 point)
	{
		var closest = float.MaxValue;
		foreach (var n in nodes)
		{
			var diff = Mathf.Max(0, (n.position - point).magnitude - n.radius);
			// Zero distances, on or inside a sphere, are included; with no nodes the result is
			// float.MaxValue.
			if (diff < closest)
			{
				closest = diff;
			}
		}

		return closest;
	}
}
