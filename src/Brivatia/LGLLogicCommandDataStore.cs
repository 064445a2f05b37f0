/*
 * Asset type that carries nothing but a string id.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class LGLLogicCommandDataStore : ScriptableObject
	{
		public string id;
	}
}
