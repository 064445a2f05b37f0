/*
 * Finds registered communicators by id and sends them a value, counting those that accept it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    //---------------------------------------------------------------
	// 
	// 

	public class SceneCommunicatorManager : RegisteredObjectManagerSingleton<SceneCommunicator>
	{
		public static List<SceneCommunicator> Find(string id)
		{
			List<SceneCommunicator> found = new List<SceneCommunicator>();

			// With no instance the result is an empty list, so Transmit returns 0.
			if(instance)
			{
				foreach(SceneCommunicator item in instance.ActiveItems)
				{
					if(item && item.id == id)
					{
						found.Add(item);
					}
				}
			}

			return found;
		}

		public static int Transmit(string id, float data, GameObject owner = null)
		{
			int sent = 0;
			foreach(SceneCommunicator item in Find(id))
			{
				// Lets a sender skip receivers on its own object; a null owner skips none.
				if(item.gameObject != owner)
				{
					if(item.OnReceive(data))
					{
						sent++;
					}
				}
			}

			return sent;
		}
	}	
}
