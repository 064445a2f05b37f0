/*
 * Keeps one static instance, set in Awake, that tracks registered gameplay logic components and
 * can tally their debug status. DoRegister returns false while no instance exists, so callers
 * retry later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
	public class LinearGameplayLogicManager : MonoBehaviour
    {
		List<LinearGameplayLogicBase> activeItems = new List<LinearGameplayLogicBase>();

		static LinearGameplayLogicManager instance;
		int lastReport = 0;
		void Awake()
		{
			instance = this;
		}

		void Update()
		{
		}

		bool _DoRegister(LinearGameplayLogicBase item, bool register)
		{
			if (register)
			{
				if (!activeItems.Contains(item))
				{
					activeItems.Add(item);
				}
			}
			else if (activeItems.Contains(item))
			{
				activeItems.Remove(item);
			}
			return true;
		}

		public static bool DoRegister(LinearGameplayLogicBase item, bool register)
		{
			return instance && instance._DoRegister(item, register);
		}

		/// <summary>
		/// Returns false with all counts at zero when no instance exists. activeTime is always left
		/// at 0, and items reporting None are not counted.
		/// </summary>
		public static bool GetDebug(out int activeTotal, out int idleTotal, out int finishedTotal, out float activeTime)
		{
			activeTotal = 0;
			idleTotal = 0;
			finishedTotal = 0;
			activeTime = 0;

			if (instance)
			{
				for (int i = 0; i < instance.activeItems.Count; i++)
				{
					LinearGameplayLogicBase item = instance.activeItems[i];
					if (item)
					{
						var status = item.GetDebugInfo();
						switch(status)
						{
							case LinearGameplayLogicBase.eDebugStatus.Ready: { idleTotal++; break; }
							case LinearGameplayLogicBase.eDebugStatus.Started: { activeTotal++; break; }
							case LinearGameplayLogicBase.eDebugStatus.Finished: { finishedTotal++; break; }
						}
					}
				}
				return true;
			}
			return false;
		}
	}
}
