/*
 * Action that points the active camera at a transform, either once or for a timed period after
 * which the look-at is reset.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_CameraLookAt : LogicCommand_Action
	{
		private enum LOOK_AT_STATE { NONE,LOOK_FOR_DURATION };
		public Transform lookAtObj;
		public float lookAtDuration = 0f;
		private float lookAtStartTime = 0f;
		private Transform cachedLookAtObj;
		private LOOK_AT_STATE m_State = LOOK_AT_STATE.NONE;

		public override bool DoneExecuting() {
			CameraManager mainCamMgr = null;
			if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
			{
				mainCamMgr = AppManagerSomerville.singleton.gameStatus.cameraManager;			
			}

			if (mainCamMgr != null)
			{
				switch (m_State)
				{
					case LOOK_AT_STATE.NONE:
					{
						mainCamMgr.SetActiveCameraLookAt(lookAtObj);
						// A zero duration completes immediately and leaves the look-at in place.
						if (lookAtDuration == 0f)
						{
							return true;
						}
						else
						{
							lookAtStartTime = Time.time;
							m_State = LOOK_AT_STATE.LOOK_FOR_DURATION;
						}
					}
					break;
					case LOOK_AT_STATE.LOOK_FOR_DURATION:
					{
						// Example: started at Time.time 10 with a duration of 2, the first call
						// after 12 resets the camera and completes.
						if (Time.time > lookAtStartTime + lookAtDuration)
						{
							mainCamMgr.ResetActiveCameraLookAt();
							m_State = LOOK_AT_STATE.NONE;
							lookAtStartTime = 0f;
							return true;
						}
					}
					break;
				}
			}
			// Without a camera manager, the command stays pending.
			return false;
			
		}

	}
}
