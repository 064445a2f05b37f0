/*
 * Each frame, once the game and main player are ready, the player's position is tested against the
 * listed primitives. Only when the inside/outside state flips is one target object activated and
 * the other deactivated. Starting outside leaves both objects untouched until the player first
 * enters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	// If player moves inside/outside shape, we bang objects on/off
	[AddComponentMenu("brivatia/Shapes/ShapeCollectionTrigger")]
	public class ShapeCollectionTrigger : MonoBehaviour
	{
		[Header("Enable/disable object when player enters/exits shape collections")]
		public GameObject enableWhenGoInside;
		public GameObject enableWhenGoOutside;

		[Header("Trigger Box shapes")]
		public List<ShapePrimitive> shapes;

		public enum eState
		{
			None,
			Inside,
			Outside
		}
		/// <summary>
		/// Stays None until the first ready frame with the player inside, then alternates between
		/// Inside and Outside.
		/// </summary>
		eState state = eState.None;

		void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				Vector3 position = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;
				bool inBounds = IsInside(position);

				bool updateState = false;
				switch (state)
				{
					case eState.None:
					case eState.Outside:
						if (inBounds)
						{
							state = eState.Inside;
							updateState = true;
						}
						break;

					case eState.Inside:
						if (!inBounds)
						{
							state = eState.Outside;
							updateState = true;
						}
						break;
				}

				if (updateState)
				{
					// Compares with activeSelf so SetActive is only called when the object's own
					// flag differs.
					if (enableWhenGoInside.activeSelf != (state == eState.Inside))
					{
						enableWhenGoInside.SetActive(state == eState.Inside);
					}

					if (enableWhenGoOutside.activeSelf != (state == eState.Outside))
					{
						enableWhenGoOutside.SetActive(state == eState.Outside);
					}
				}
			}
		}

		// Is a given position inside us
		public bool IsInside(Vector3 position)
		{
			// True if any primitive contains the position; an empty list gives false.
			foreach (ShapePrimitive primitive in shapes)
			{
				if (primitive.IsInside(position))
				{
					return true;
				}
			}
			return false;
		}
	}
}
