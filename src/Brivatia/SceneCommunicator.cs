/*
 * Base for objects that receive float values by id through SceneCommunicatorManager. Subclasses
 * override OnReceive, and its result tells the manager whether the value counted as delivered.
 */
using UnityEngine;

namespace brivatia
{
    //---------------------------------------------------------------
	// 
	// Lives in the manager pool
	// 

	public class SceneCommunicator : RegisteredObject
	{
		[Header("Who we receive our data from")]
		public string id;

		[Tooltip("Editor helper")]
		public bool addIdToGameObjectName = true;

		private void OnValidate()
		{
			if(UnityUtils.CanValidateObjectNow(gameObject))
			{
				DoValidate();
			}
		}

		protected virtual void DoValidate()
		{
			if(addIdToGameObjectName)
				Utils.TryUpdateNameWithId(gameObject, id);
		}

		public override bool DoRegister(bool register)
        {
			return SceneCommunicatorManager.Register(this, register);
        }

		public virtual bool OnReceive(float data)		
		{
			return false;
		}

		public virtual void ForceValue(float data)
		{
			// Virtual call, so a forced value runs the subclass's OnReceive unless ForceValue is
			// overridden too.
			OnReceive(data);
		}
	}	
}
