/*
 * Keeps the list of zones that registered themselves; the static Register passes each request to
 * the app manager's instance and does nothing if there is none.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace brivatia
{
	public class ZoneManager : MonoBehaviour
	{
		public static void Register(ZoneBase item, bool register)
		{
			ZoneManager zoneManager = AppManagerSomerville.GetZoneManager();
			if (zoneManager)
			{
				zoneManager._Register(item, register);
			}
		}

		void _Register(ZoneBase item, bool register)
		{
			// Adding an already-listed zone or removing an unlisted one changes nothing.
			bool hasItem = zones.Contains(item);

			if (register)
			{
				if (!hasItem)
				{
					zones.Add(item);
				}
			}
			else
			{
				if (hasItem)
				{
					zones.Remove(item);
				}
			}
		}

		private List<ZoneBase> zones = new List<ZoneBase>();
	}
}
