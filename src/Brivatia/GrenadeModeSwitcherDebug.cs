/*
 * An empty component: it declares no fields and no behaviour.
 */
using UnityEngine;

namespace brivatia {

	public class GrenadeModeSwitcherDebug : MonoBehaviour {

	}
}
