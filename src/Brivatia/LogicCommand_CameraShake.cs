/*
 * Action that starts or stops a camera shake through the CameraManager, or waits until the manager
 * reports no shake; it stays pending while no camera manager exists.
 */
using Cinemachine;
using UnityEngine;
namespace brivatia
{
	public class LogicCommand_CameraShake : LogicCommand_Action
	{
		public enum Action
		{
			Start,
			Stop,
			WaitForFinish,
		}
	
		public NoiseSettings noise;
		public float shakeDuration;
		public float fadeInDuration;
		public float fadeOutDuration;
		public Action action;
		public float amplitudeGain = 0.3f;
		public float frequencyGain = 0.3f;
		

		public override bool DoneExecuting() {
			CameraManager mainCamMgr = null;
			if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
			{
				mainCamMgr = AppManagerSomerville.singleton.gameStatus.cameraManager;			
			}

			if (mainCamMgr != null)
			{
				switch (action)
				{
					case Action.Start:
					mainCamMgr.TriggerCameraShake(noise, amplitudeGain, frequencyGain, shakeDuration, fadeOutDuration, fadeInDuration);
					return true;
					case Action.Stop:
					mainCamMgr.SetCameraShake(true, fadeOutDuration);
					return true;
					// Start and Stop complete at once, while this case polls until m_CameraShake
					// returns to None.
					case Action.WaitForFinish:
					return mainCamMgr.m_CameraShake == CameraManager.eCameraShake.None;
				}
			}
			return false;
			
		}
	}
}
