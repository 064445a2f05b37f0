/*
 * Empty component that also runs in edit mode; it has no members.
 */
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class ConnectedTransform : MonoBehaviour
	{
	}
}
