/*
 * Declares condition, action and filter enums and a serialized array of interaction objects; its
 * per-frame update does nothing.
 */
using UnityEngine;

namespace brivatia
{
	public class InteractionControl : MonoBehaviour
	{
		public enum Condition { WhenInteracting, WhenCloseEnoughToInteract }
		public enum Action { Enable, Disable }
		public enum Filter { AnyInteraction, EveryInteraction }
		
		public Object[] interactions;

		void Update () {
		
		}
	}
}
