/*
 * Runs A* over a SphereGrid's nodes. ImpFindPath takes the nodes nearest both points and rebuilds
 * the links through FindNeighbours. It then repeatedly expands the pending node with the lowest
 * fCost, breaking ties by hCost, until it reaches the end node, and RetracePath follows parent
 * links back. FindPath turns those nodes into centre positions, ending with the end point clamped
 * into the last sphere, and FindNextPosition returns the first of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpherePathFinding
{
	public static Vector3 FindNextPosition(SphereGrid grid, Vector3 startPoint, Vector3 endPoint)
	{
		var result = FindPath(grid, startPoint, endPoint);
		if (result != null && result.Count > 0)
		{
			return result[0];
		}

		return startPoint;
	}

	public static List<Vector3> FindPath(SphereGrid grid, Vector3 startPoint, Vector3 endPoint)
	{
		var path = ImpFindPath(grid, startPoint, endPoint);
		var ret = new List<Vector3>();
		if (path != null && path.Count > 0)
		{
			foreach (var p in path)
			{
				ret.Add(p.position);
			}
			ret.Add(path[path.Count - 1].GetClosestPoint(endPoint));
		}
		else
		{
			ret.Add(grid.GetClosestNodeCenter(startPoint).GetClosestPoint(endPoint));
		}
		return ret;
	}

	static List<SphereNode> ImpFindPath(SphereGrid grid, Vector3 startPoint, Vector3 endPoint)
	{
		var startNode = grid.GetClosestNodeCenter(startPoint);
		var endNode = grid.GetClosestNodeCenter(endPoint);

		// Costs and parents live on the nodes, so this reset clears values left over from the
		// previous search.
		grid.FindNeighbours();

		var pendingNodes = new List<SphereNode>();
		var closedNodes = new HashSet<SphereNode>();
		pendingNodes.Add(startNode);

		while (pendingNodes.Count > 0)
		{
			var current = pendingNodes[0];
			for (int i = 1; i < pendingNodes.Count; i++)
			{
				if (pendingNodes[i].fCost < current.fCost || pendingNodes[i].fCost == current.fCost && pendingNodes[i].hCost < current.hCost)
				{
					current = pendingNodes[i];
				}
			}
			pendingNodes.Remove(current);
			closedNodes.Add(current);

			if (current == endNode)
			{
				return RetracePath(grid, startNode, endNode);
			}

			foreach (var n in current.neighbours)
			{
				if (!closedNodes.Contains(n))
				{
					// The step is weighted by ten times the neighbour's radius, e.g. distance 1.5
					// (15) into a radius-2 sphere (20) costs 300.
					int movementCost = current.gCost + GetDistance(current, n) * (int)(10f * n.radius);
					if (movementCost < n.gCost || !pendingNodes.Contains(n))
					{
						n.gCost = movementCost;
						n.hCost = GetDistance(n, endNode);
						n.parent = current;

						if (!pendingNodes.Contains(n))
						{
							pendingNodes.Add(n);
						}
					}
				}
			}
		}

		return null;
	}

	static List<SphereNode> RetracePath(SphereGrid grid, SphereNode startNode, SphereNode endNode)
	{
		var path = new List<SphereNode>();
		var currentNode = endNode;
		// The start node is left out, so when both points share a node the list is empty and
		// FindPath falls back to clamping within the nearest sphere.
		while (currentNode != startNode)
		{
			path.Add(currentNode);
			currentNode = currentNode.parent;
		}
		path.Reverse();

		return path;
	}

	static int GetDistance(SphereNode nodeA, SphereNode nodeB)
	{
		var dst = (nodeA.position - nodeB.position).magnitude;
		return (int)(10f * dst);
	}
}
