/*
 * Glides one transform toward a target each frame, optionally turning it as well, and can switch
 * this object off once the position arrives. When no transform is linked yet, it is looked up from
 * movableRef, and motion starts on the following frame.
 */
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Temp script while migrating over from POSAM for animations involving reticle going towards its target
	/// </summary>
	public class AutoMoveTo : MonoBehaviour
	{
		[SerializeField] private Transform movable;
		[SerializeField] private Object movableRef;
		[SerializeField] [Space] private Transform target;
		[SerializeField] private float speed = 1f;
		[SerializeField] private bool rotate;
		[SerializeField] private bool deactivateWhenDone;

		private void Update()
		{
			if (!movable)
			{
				movable = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(movableRef);
				return;
			}
			
			movable.position = Vector3.MoveTowards(movable.position, target.position, speed * Time.deltaTime);

			// The turn rate is speed × 45 degrees per second, so a speed of 2 turns 90° each
			// second.
			if (rotate)
				movable.rotation = Quaternion.RotateTowards(movable.rotation, target.rotation, speed * 45 * Time.deltaTime);

			// Only position is tested, so a rotation still under way does not hold off the
			// switch-off. It is this object that is deactivated, not movable.
			if (deactivateWhenDone && movable.position == target.position)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
