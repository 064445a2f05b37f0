/*
 * Wraps the ShapeCollection on the same object as a zone, passing geometric queries such as inside
 * tests, closest points, normals, overlaps and ray hits on to that collection. The collection is
 * set up once, in Start or on demand, by gathering child shape primitives and registering this
 * zone as their owner. Separately, Update registers the zone with ZoneManager once the game is
 * ready, and OnDisable unregisters it, so a re-enabled zone registers again on its next Update.
 */
using System;
using BrivaTiaComponentExtensions;
using UnityEngine;

namespace brivatia
{
	[RequireComponent(typeof(ShapeCollection))]
	public class ZoneBase : MonoBehaviour
	{
		[HideInInspector]
		public ShapeCollection shapeCollection;


		public Color debugInsideDetectedColour
		{
			get
			{
				return Color.red;
			}
		}
		public Color debugNotInsideColour
		{
			get
			{
				return Color.white;
			}
		}

		/// <summary>
		/// Used by Center: it initialises if needed and posts a debug dialog when the zone has no
		/// collection or no shapes, without stopping the call.
		/// </summary>
		void EnsureInitialised()
		{
			if (!hasBeenInitialised)
			{
				InitShapeCollection();
			}

			if (shapeCollection == null || shapeCollection.shapes.Count == 0)
			{
				DebugManager.PostDebugMessageDialog("Zone without any shapes", string.Format("Zone {0} has no shape components!", name), "ok");
			}
		}

		private void Awake()
		{		
			shapeCollection = GetComponent<ShapeCollection>();
		}

		void Start()
		{
			InitShapeCollection();
		}

		public virtual void InitShapeCollection()
		{
			if (!hasBeenInitialised)
			{
				shapeCollection = GetComponent<ShapeCollection>();

				// Without a collection the flag stays false, so a later call tries again.
				if (!shapeCollection)
				{
					return;
				}

				shapeCollection.HelperFindMissingPrimitivesInChildren();
				shapeCollection.RegisterOwner(this);
				hasBeenInitialised = true;
			}
		}

		void Update()
		{
			if (!isRegistered)
			{
				if (AppManagerSomerville.IsGameReady)
				{ 
					Register(true);
				}			
			}
		}


		void OnDisable()
		{
			Register(false);
		}

		protected virtual void Register(bool register)
		{
			isRegistered = register;
			ZoneManager.Register(this, register);
		}

		public virtual void AddShape(ShapePrimitive newShape)
		{
			shapeCollection.AddShape(newShape , this);
		}

		public virtual void RemoveShape(ShapePrimitive shape)
		{
			shapeCollection.RemoveShape(shape, this);
		}

		public virtual void ClearShapes()
		{
			shapeCollection.ClearShapes(this);
		}

		public virtual ShapePrimitive[] GetShapes()
		{
			if (!shapeCollection)
			{
				InitShapeCollection();
			}

			if (shapeCollection.shapes != null)
			{
				return shapeCollection.shapes.ToArray();
			}
			else
			{
				return null;
			}
		}

		public virtual bool IntersectRay(Ray ray, out float distance)
		{
			return shapeCollection.IntersectRay(ray, out distance);
		}

		public virtual bool IsInside(Vector3 position)
		{
			// A zone with no collection counts as containing nothing.
			return shapeCollection != null && shapeCollection.IsInside(position);
		}

		public virtual Vector3 GetClosestPoint(Vector3 position)
		{
			if (shapeCollection != null)
			{
				return shapeCollection.GetClosestPoint(position);
			}

			// Unlike IsInside, a missing collection is an error here rather than a default answer.
			throw new NullReferenceException(this + " does not have a Shape Collection!");
		}

		public virtual Vector3 GetClosestPointClampedToBoundary(Vector3 position)
		{
			return shapeCollection.GetClosestPointClampedToBoundary(position);
		}

		public virtual Vector3 Center()
		{
			EnsureInitialised();

			return shapeCollection.Center();
		}

		public virtual Vector3 GetNormal(Vector3 position)
		{
			return shapeCollection.GetNormal(position);
		}

		public virtual bool Overlaps(ShapePrimitive shape)
		{
			return shapeCollection.Overlaps(shape);
		}

		public virtual bool Overlaps(ZoneBase zone)
		{
			// Returns true at the first non-null shape of this zone that the other zone overlaps;
			// a zone with no shapes overlaps nothing.
			foreach (ShapePrimitive shape in shapeCollection.shapes)
			{
				if (shape)
				{
					if (zone.Overlaps(shape))
					{
						return true;
					}
				}
			}

			return false;
		}
		[HideInInspector]
		public int AreaCount;
		private bool isRegistered;

		public ShapePrimitive GetFirstShape()
		{
			if (shapeCollection && shapeCollection.shapes != null && shapeCollection.shapes.Count > 0)
			{ 
				return shapeCollection.shapes[0];
			}

			return null;
		}
		private bool hasBeenInitialised = false;


		public void DoDebugDraw(Color colour)
		{
			if (shapeCollection)
			{
				shapeCollection.DoDebugDraw(colour);
			}
		}
	}
}
