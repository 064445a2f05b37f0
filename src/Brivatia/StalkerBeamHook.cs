/*
 * An empty component with no fields or behavior of its own.
 */
using UnityEngine;

namespace Brivatia
{
	public class StalkerBeamHook : MonoBehaviour {
	}
}
