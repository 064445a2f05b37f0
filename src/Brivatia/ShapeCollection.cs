using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	// Is a shape as a collection of primitive shapes
	// When used in a trigger, we send out a message when its status changes
	[AddComponentMenu("brivatia/Shapes/ShapeCollection")]
	public class ShapeCollection : MonoBehaviour
	{
		// Our shapes
		public List<ShapePrimitive> shapes;

		/// <summary>
		/// Null entries are stripped. i-- re-checks the index that the next entry has shifted into.
		/// </summary>
		protected virtual void OnValidate()
		{
			if (shapes == null)
			{
				return;
			}

			// Remove empty primitives
			for (int i = 0; i < shapes.Count; i++)
			{
				if (shapes[i] == null)
				{
					shapes.RemoveAt(i--);
				}
			}
		}

		// Tell primitives who in our hierarchy owns them, needed when we inspect a prefab, might not be automatically set
		public void RegisterOwner(ZoneBase owner)
		{
			foreach (ShapePrimitive primitive in shapes)
			{
				if (primitive)
				{
					primitive.ownedByZone = owner;
				}
			}
		}

		/// <summary>
		/// Duplicates are not added, but the owner is always reassigned.
		/// </summary>
		public void AddShape(ShapePrimitive newShape, ZoneBase owner)
		{
			if (!shapes.Contains(newShape))
			{
				shapes.Add(newShape);
			}
			newShape.ownedByZone = owner;
		}

		public void RemoveShape(ShapePrimitive shape, ZoneBase owner)
		{
			shapes.Remove(shape);

			// Ownership is cleared only if this owner holds it, so a shape claimed by another zone
			// keeps its owner.
			if (shape && shape.ownedByZone == owner)
			{
				shape.ownedByZone = null;
			}
		}

		public void ClearShapes(ZoneBase owner)
		{
			// Removes from the front until empty, clearing ownership only where this owner holds
			// it.
			while (shapes.Count > 0)
			{
				if (shapes[0].ownedByZone == owner)
				{
					shapes[0].ownedByZone = null;
				}
				shapes.Remove(shapes[0]);
			}
		}

		// Is a given position inside this shape
		public bool IsInside(Vector3 position, bool debug = false)
		{
			// Union of the primitives: inside if any one contains the point. An empty list gives
			// false.
			for (int i = 0; i < shapes.Count; ++i)
			{
				ShapePrimitive shape = shapes[i];
				if (shape != null && shape.IsInside(position, debug))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsTriggeredBy(ShapePrimitive.eTriggerType option, UnityEngine.Object unityObject = null, bool ignoreError = false)
		{
			// For an entity tag, the referenced object is resolved and its position tested. For
			// other options, each primitive's own filter decides.
			if (option == ShapePrimitive.eTriggerType.EntityAssetTagId)
			{
				Transform playerEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(unityObject, ignoreError);
				return playerEntity && IsInside(playerEntity.position);
			}
			else
			{
				// Is another kind of object that we can filter down to
				foreach (ShapePrimitive shape in shapes)
				{
					if (shape && shape.IsTriggeredBy(option))
					{
						return true;
					}
				}
			}
			return false;
		}

		// Find the closest point on each shape and return the smallest
		public bool IntersectRay(Ray ray, out float distance)
		{
			// Stays infinite, and the method returns false, when no primitive is hit.
			distance = float.PositiveInfinity;
			bool hit = false;
			for (int i = 0; i < shapes.Count; ++i)
			{
				ShapePrimitive shape = shapes[i];
				float curDist;
				if (shape && shape.IntersectRay(ray, out curDist))
				{
					hit = true;
					distance = Mathf.Min(curDist, distance);
				}
			}
			return hit;
		}

		// Does this shape overlap another shape
		public bool Overlaps(ShapePrimitive otherShape)
		{
			foreach (ShapePrimitive primitive in shapes)
			{
				if (primitive && primitive.Overlaps(otherShape))
				{
					return true;
				}
			}

			return false;
		}

		// Return the closest point on our shape to the specified position
		public Vector3 GetClosestPoint(Vector3 position)
		{
			float closestSqrDist = float.PositiveInfinity;
			Vector3 closestPos = new Vector3();
			for (int i = 0; i < shapes.Count; ++i)
			{
				ShapePrimitive shape = shapes[i];
				if (shape)
				{
					Vector3 pt = shape.GetClosestPoint(position);
					// An exact match means the point lies on or in that primitive. No other
					// distance can beat zero, so the search stops.
					if (pt == position)
					{
						return position; // Early out if input coordinate is already inside
					}
					float sqrDist = (pt - position).sqrMagnitude;
					if (sqrDist < closestSqrDist)
					{
						closestSqrDist = sqrDist;
						closestPos = pt;
					}
				}
			}
			// Gives the origin when there are no non-null primitives.
			return closestPos;
		}

		public Vector3 GetClosestPointClampedToBoundary(Vector3 position)
		{
			float closestSqrDist = float.PositiveInfinity;
			Vector3 closestPos = new Vector3();
			for (int i = 0; i < shapes.Count; ++i)
			{
				ShapePrimitive shape = shapes[i];
				if (shape)
				{
					Vector3 pt = shape.GetClosestPointClampedToBoundary(position);
					if (pt == position)
					{
						return position; // Early out if input coordinate is already inside
					}
					float sqrDist = (pt - position).sqrMagnitude;
					if (sqrDist < closestSqrDist)
					{
						closestSqrDist = sqrDist;
						closestPos = pt;
					}
				}
			}
			return closestPos;
		}

		// Return the central position of the shape
		public Vector3 Center()
		{
			Vector3 center = Vector3.zero;
			foreach (ShapePrimitive shape in shapes)
			{
				center += shape.Center();
			}
			// This is the average of the primitive centres, not the centre of their combined
			// bounds.
			return center / shapes.Count;
		}

		// Return the normal that the specified point might be touching.
		// Note: this is just a quick estimate that works well for most convex shapes
		public Vector3 GetNormal(Vector3 position)
		{
			// The normal is taken from whichever primitive has the nearest closest point.
			float closestSqrDist = float.PositiveInfinity;
			Vector3 closestNormal = new Vector3();
			foreach (ShapePrimitive shape in shapes)
			{
				if (shape)
				{
					float sqrDist = (shape.GetClosestPoint(position) - position).sqrMagnitude;
					if (sqrDist < closestSqrDist)
					{
						closestSqrDist = sqrDist;
						closestNormal = shape.GetNormal(position);
					}
				}
			}
			return closestNormal;
		}

		// Helper to find any missing primitives in our child objects
		public void HelperFindMissingPrimitivesInChildren()
		{
			if (shapes == null)
			{
				shapes = new List<ShapePrimitive>();
			}

			// Only adds entries; existing ones, including ones outside the children, are kept. By
			// default Unity skips inactive children here.
			ShapePrimitive[] children = GetComponentsInChildren<ShapePrimitive>();
			foreach (ShapePrimitive child in children)
			{
				if (!shapes.Contains(child))
				{
					shapes.Add(child);
				}
			}
		}

		// Sets the debugNotInsideColour of each contained shape to the correct color of us
		public void SetZoneColour(CameraZoneBase owner)
		{
			foreach (ShapePrimitive primitive in shapes)
			{
				if (primitive)
				{
					primitive.debugNotInsideColour = owner.BlendCameraVolumesColour;
				}
			}
		}

		public ShapeCuboid FindClosestCuboid(Vector3 position, ref Vector3 closestPointOnBoundary, ref Vector3 boundaryDir, ref float boundaryDist)
		{
			// Find closest cuboid
			ShapeCuboid closestPrimitive = null;
			// Only cuboids are considered, and the result is null when there are none.
			float closestPrimitiveBoundaryDist = float.MaxValue;

			for (int i = 0; i < shapes.Count; i++)
			{
				if (shapes[i] is ShapeCuboid)
				{
					ShapeCuboid cube = (ShapeCuboid)shapes[i];
					Vector3 curPoint = closestPointOnBoundary;
					Vector3 curDir = boundaryDir;
					float curDist = boundaryDist;
					cube.GetClosestBoundry(position, ref curPoint, ref curDir, ref curDist);
					if (closestPrimitiveBoundaryDist > curDist)
					{
						closestPrimitive = cube;
						closestPrimitiveBoundaryDist = curDist;
						closestPointOnBoundary = curPoint;
						boundaryDir = curDir;
						boundaryDist = curDist;
					}
				}
			}
			return closestPrimitive;
		}

		// Draw primitives in preview colours
		public void DoDebugDraw(Color colour)
		{
			for (int i = 0; i < shapes.Count; i++)
			{
				if (shapes[i])
				{
					shapes[i].DoDebugDrawShape(colour);
				}
			}
		}
	}
}
