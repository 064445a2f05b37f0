using UnityEngine;

namespace brivatia
{
	//simple way to make sure this object is updated after the IK solver has been updated.
	[DefaultExecutionOrder(11000)]
	public class PostIKUpdater : MonoBehaviour
	{
		/// <summary>
		/// Copies the full world pose each LateUpdate; the execution order 11000 puts this after
		/// ordinary scripts.
		/// </summary>
		public Transform transformToFollow = null;

		void LateUpdate ()
		{
			Transform t = transformToFollow;
			if(t)
			{
				transform.position = t.position;
				transform.rotation = t.rotation;
				// localScale is copied as is, so differing parent scales give a different world
				// scale.
				transform.localScale = t.localScale;
			}
		}
	}
}
