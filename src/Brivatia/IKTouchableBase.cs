using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Something a character's hands can reach out and touch. Touchables register with
	/// RegisteredObjectManagerSingleton&lt;IKTouchableBase&gt;; each frame the feature detector of an
	/// on-foot character asks every registered touchable whether it wants that character's hands
	/// (GetIKTouchDetails) and, if so, has it set the hand IK (SetIKTouch).
	/// </summary>
	public abstract class IKTouchableBase : RegisteredObject
	{
		public override bool DoRegister(bool register)
		{
			return RegisteredObjectManagerSingleton<IKTouchableBase>.Register(this, register);
		}

		/// <summary>
		/// Works out where the hands of a character standing at position, facing rotation, would
		/// touch; true when at least one hand should.
		/// </summary>
		public abstract bool GetIKTouchDetails(Vector3 position, Quaternion rotation, BipedSkeletonRuntimeInstance skeleton);

		/// <summary>
		/// Sets the hand IK worked out by the last GetIKTouchDetails that returned true.
		/// </summary>
		public abstract void SetIKTouch(BipedIKManager ikManager);
	}
}
