/*
 * Keeps the registered RigidBodyBase items and applies forces to all of them at once. Items join
 * through the static Register, which finds the live instance via AppManagerSomerville and does
 * nothing when there is none. Directional pushes also record arrows that Update draws while
 * physics debugging is on.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
	public class RigidBodyManager : MonoBehaviour
	{
		List<RigidBodyBase> items = new List<RigidBodyBase>();

		public List<RigidBodyBase> Items
		{
			get { return items; }
		}

		// debugging
		public int maxDebugPointSize = 10;
		private List<Vector3> debugArrowPoints = new List<Vector3>();

		private void Update()
		{
			if(HelperEditorSettings.DebugShowPhysics)
			{
				for(int i = 0; i < debugArrowPoints.Count; i+=2)
				{
					DebugManager.DrawArrow(debugArrowPoints[i], debugArrowPoints[i+1], Color.white);
				}
			}
		}

		public static void Register(RigidBodyBase item, bool register)
		{
			RigidBodyManager instance = AppManagerSomerville.GetRigidBodyManager();
			if(instance)
			{
				instance._Register(item, register);
			}
		}

		private void _Register(RigidBodyBase item, bool register)
		{
			// Register and unregister are idempotent: adding twice or removing an absent item
			// leaves the list unchanged.
			bool found = items.Contains(item);
			if(register)
			{
				if(!found)
				{
					items.Add(item);
				}
			}
			else
			{
				if(found)
				{
					items.Remove(item);
				}
			}
		}

		public void AddExplosionForce(float explosionForce, Vector3 position, float explosionRadius)
		{
			foreach(RigidBodyBase rigidBodyItem in items)
			{
				rigidBodyItem.AddExplosionForce(explosionForce, position, explosionRadius);
			}
		}

		public void AddDirectionalForce(float explosionForce, Vector3 position, Vector3 forward, float range)
		{
			float rangeSq = range*range;
			foreach(RigidBodyBase rigidBodyItem in items)
			{
				Vector3 delta = rigidBodyItem.transform.position - position;
				// A range of 0 means unlimited. Otherwise squared distances are compared: range 3
				// gives 9, so a body 2 away (4) is pushed and one 4 away (16) is not.
				if(range == 0 || delta.sqrMagnitude <= rangeSq)
				{
					rigidBodyItem.AddDirectionalForce(explosionForce, position, forward, range);
					AddDebugArrow(position, position+forward);
				}
			}
		}

		void AddDebugArrow(Vector3 start, Vector3 end)
		{
			if(HelperEditorSettings.DebugShowPhysics)
			{
				debugArrowPoints.Add(start);
				debugArrowPoints.Add(end);
				// Points are stored as start/end pairs and trimmed a pair at a time, so a
				// maxDebugPointSize of 10 keeps the latest five arrows.
				if(debugArrowPoints.Count > maxDebugPointSize)
				{
					debugArrowPoints.RemoveAt(0);
					debugArrowPoints.RemoveAt(0);
				}
			}
		}
	}
}
