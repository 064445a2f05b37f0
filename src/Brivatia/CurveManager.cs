/*
 * Holds one curve component per eType slot, found among its children by GameObject name, and
 * evaluates curves by type through a static instance. OnStart must run before use, because it sets
 * the instance, fills the table and reports unknown names and empty slots. Until then,
 * EvaluateCurve returns its input unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	//-----------------------------------------------------------------------------
	public class CurveManager : MonoBehaviour
	{
		//Interface
		public static CurveManager singleton
		{
			get { return _instance; }
		}

		//Containers
		List<CurveBase> curves = new List<CurveBase>();

		//-----------------------------------------------------------------------------
		public void OnStart()
		{
			_instance = this;

			// Add null by ordinal for function use
			for (int i = 0; i < (int)CurveBase.eType.Total; ++i)
			{
				// One null per type lets components be placed by enum ordinal and lets empty slots
				// be found afterward.
				curves.Add(null);
			}

			//Register singleton components
			CurveBase[] components = GetComponentsInChildren<CurveBase>();
			foreach (CurveBase a in components)
			{
				// Names match case-insensitively, so a child named "easeinsine" fills the
				// EaseInSine slot. A later duplicate replaces an earlier one.
				int index = FindEnumFromString(a.name);
				if (index != -1)
				{
					curves[index] = a;
				}
				else
				{
					DebugManager.PostError($"CurveManager - no such curve as {a.name} - ignoring", false);
				}
			}

			//Check no curves are missing
			string missingText = "";
			int missingCount = 0;
			for (int i = 0; i < (int)CurveBase.eType.Total; ++i)
			{
				if (curves[i] == null)
				{
					++missingCount;
					missingText += string.Format("[{0}] ", ((CurveBase.eType)i).ToString());
				}
			}

			if (missingCount > 0)
			{
				DebugManager.PostError(string.Format("CurveManager - missing {0} curves. {1}", missingCount, missingText), false);
			}
		}

		//-----------------------------------------------------------------------------
		int FindEnumFromString(string name)
		{
			// Compares the lowercased name against each eType name in declaration order and
			// returns the first matching ordinal, or -1.
			name = name.ToLower();

			string[] names = System.Enum.GetNames(typeof(CurveBase.eType));
			for (int i = 0; i < names.Length; ++i)
			{
				if (names[i].ToLower().Equals(name))
				{
					return i;
				}
			}

			return -1;
		}

		//-----------------------------------------------------------------------------
		public bool CurveExists(CurveBase.eType type)
		{
			int index = (int)type;
			return ((index >= 0) && (index < curves.Count) && (curves[index] != null));
		}

		// Get the curve linked to this type
		//-----------------------------------------------------------------------------
		public CurveBase Curve(CurveBase.eType type, bool showError = true)
		{
			int index = (int)type;
			if ((index >= 0) && (index < curves.Count) && (curves[index] != null))
			{
				return curves[index];
			}

			if (showError)
				DebugManager.PostError(string.Format("CurveManager has no curve for {0}", type.ToString()), true);

			return null;
		}

		//-----------------------------------------------------------------------------
		float _EvaluateCurve(CurveBase.eType type, float anim)
		{
			// If the curve is missing, Curve posts an error and the input is returned unchanged,
			// giving a linear result.
			CurveBase reference = Curve(type);
			if (reference)
			{
				return reference.Evaluate(anim);
			}

			return anim;
		}

		//-----------------------------------------------------------------------------
		public static float EvaluateCurve(CurveBase.eType type, float anim)
		{
			if (_instance)
			{
				return _instance._EvaluateCurve(type, anim);
			}

			// Outside play mode a missing manager is silent.
			if (Application.isPlaying)
			{
				DebugManager.PostError("CurveManager not found", true);
			}

			return anim;
		}

		static CurveManager _instance;
	}
}
