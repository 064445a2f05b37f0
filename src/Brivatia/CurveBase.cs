/*
 * Identity curve component: Evaluate returns its input. eType names the slots that CurveManager
 * fills, with Total as their count.
 */
using UnityEngine;

namespace brivatia
{
	//-----------------------------------------------------------------------------
	public class CurveBase : MonoBehaviour
	{
		public enum eType
		{
			Linear,
			EaseInSine,
			EaseOutSine,
			EaseInOutSine,

			Total,
		}

		public virtual float Evaluate(float anim)
		{
			return anim;
		}
	}
}
