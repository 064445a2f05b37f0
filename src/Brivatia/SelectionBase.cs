using UnityEngine;

namespace brivatia
{
	// This script is purely used to alter the way Scene View ray casts work, so that clicking 
	// on a child of a game object which contains this script will cause the game object to be
	// selected in the editor.
	[SelectionBase]
	public class SelectionBase : MonoBehaviour
	{
	}
}
