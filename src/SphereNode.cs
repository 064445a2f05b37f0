/*
 * Sphere grid node centred on its transform, with its radius taken from world x scale. It holds
 * neighbour links, path-finding costs and the scale recorded in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class SphereNode : MonoBehaviour
{
	public Transform scaleTarget;
	public List<SphereNode> neighbours;
	[HideInInspector] public int gCost;
	[HideInInspector] public int hCost;
	[HideInInspector] public SphereNode parent;
	[HideInInspector] public float baseScale;

	public Vector3 position => transform.position;
	public float radius => transform.lossyScale.x;
	public float sqRadius => radius * radius;
	public int fCost => gCost + hCost;

	void Awake()
	{
		baseScale = scaleTarget.localScale.x;
	}

	public Vector3 GetClosestPoint(Vector3 point)
	{
		var direction = point - position;
		var sqrDist = direction.sqrMagnitude;
		// Points inside are returned unchanged and others are clamped to the surface, e.g. radius
		// 2 and an offset of (5,0,0) give (2,0,0) from the centre.
		if (sqrDist < sqRadius)
		{
			return point;
		}
		else
		{
			return position + direction.normalized * radius;

		}
	}
}
