/*
 * Does nothing with the value but reports every value as delivered, so Transmit counts it.
 */
using UnityEngine;

namespace brivatia
{
    //---------------------------------------------------------------
	// 
	// 

	public class SceneCommunicatorReceiver : SceneCommunicator
	{
		public override bool OnReceive(float data)		
		{
			return true;
		}
	}	
}
