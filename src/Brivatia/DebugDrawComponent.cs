/*
 * Draws Scene-view gizmo lines joining consecutive transforms in list order, in the chosen colour;
 * a null or destroyed entry removes both lines touching it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{	
	/// <summary>
	/// Used for visualizing a route
	/// </summary>
	[ExecuteInEditMode]
	public class DebugDrawComponent : MonoBehaviour
	{
		[HeaderAttribute("Add GameObjects here to draw lines between")]
		public List<Transform> parts;

		public Color colour = Color.white;

		void OnDrawGizmos()
		{
			OnDrawInEditor();
		}

		void OnDrawInEditor()
		{
			if (parts == null)
				return;

			for (int i = 0; i < parts.Count; i++)
			{
				if (i > 0 && parts[i-1] && parts[i])
				{
					DebugManager.DrawLine(parts[i-1].position,parts[i].position,colour);
				}
			}	
		}
	}
}
