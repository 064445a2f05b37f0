/*
 * Also runs in edit mode and draws a green arrow from the shape's closest point to the scene
 * point, along the normal the shape returns for that point.
 */
using UnityEngine;

namespace brivatia {
	[ExecuteInEditMode]
	public class DebugNormal : MonoBehaviour {

		[SerializeField] private ShapePrimitive shape;
		[SerializeField][ScenePoint(displayByDefault=true)] private Vector3 point;

		void Update() {
			var closest = shape.GetClosestPoint(point);
			DebugManager.DrawArrow(closest, closest + shape.GetNormal(point), Color.green, .05f);
		}

	}
}
