using System;
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	/// <summary>
	///<para> Owner is JohnPlayer prefab when in editor mode</para>
	/// </summary>
	public class ReflectedVariableJohn : ReflectedVariable
	{
		public GameObject johnPrefab;
		/// <summary>
		/// During play the owner is null until the player is ready, which suspends lookups. In edit
		/// mode the prefab is used.
		/// </summary>
		public override UnityEngine.Object OwnerObject
		{ 
			get 
			{
				if(Application.isPlaying)
				{
					if(AppManagerSomerville.IsGameAndMainPlayerReady)
					{
						return AppManagerSomerville.Helper_PlayerEntity;
					} 
					else 
					{
						return null;
					}
				}
				
				return johnPrefab;
			}
		}
	}
}
