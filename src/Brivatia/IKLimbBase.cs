/*
 * Base for two-bone limb solvers. Editor refreshes reach OnEditorUpdate, which solves toward a
 * point debugEndOffset away from this transform. Subclasses override OnSolveLimbIK and the empty
 * hooks.
 */
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class IKLimbBase : MonoBehaviour
	{
		[Header("IKLimbBase")]
		public bool debugInEditor = false;
		public GameObject[] debugObjects;
		public Vector3 debugEndOffset { get; set; }
		public bool lockInRestPosition = false;
		protected bool isInEditorUse = false;

		void Update()
		{
		}

		public void OnUserUpdatedInEditor()
		{
			OnEditorUpdate();
		}

		public virtual void OnEditorUpdate()
		{
			// The offset is rotated by the object's rotation, so it follows its orientation. An
			// offset of (0,-1,0) on an unrotated object at the origin gives end (0,-1,0).
			OnSolveLimbIK(transform.position,transform.rotation*debugEndOffset+transform.position);
		}

		public virtual void Initialise()
		{
			
		}
	
		public virtual void OnSolveLimbIK(Vector3 start, Vector3 end)
		{
			
		}

		public virtual void FromOnSceneGUI()
		{
			
		}

	}
}
