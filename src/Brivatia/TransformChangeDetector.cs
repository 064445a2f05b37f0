using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Watches its transform every frame, in edit mode too, and calls TransformChanged on each
	/// ITransformChangeListener of its GameObject when the position, rotation or scale has changed
	/// since the last frame.
	/// </summary>
	[ExecuteAlways]
	public class TransformChangeDetector : MonoBehaviour
	{
		private Vector3 lastPosition;
		private Quaternion lastRotation;
		private Vector3 lastScale;

		void OnEnable()
		{
			Remember();
		}

		void LateUpdate()
		{
			if (transform.position == lastPosition && transform.rotation == lastRotation && transform.lossyScale == lastScale)
			{
				return;
			}

			Remember();
			ITransformChangeListener[] listeners = GetComponents<ITransformChangeListener>();
			for (int i = 0; i < listeners.Length; i++)
			{
				listeners[i].TransformChanged();
			}
		}

		void Remember()
		{
			lastPosition = transform.position;
			lastRotation = transform.rotation;
			lastScale = transform.lossyScale;
		}
	}
}
