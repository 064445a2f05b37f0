namespace brivatia
{
	/// <summary>
	/// Game-wide side of the camera shake, which the camera manager plays.
	/// </summary>
	public static class CameraShakeManager
	{
		/// <summary>
		/// A new game starts without the shake of the game before: a shake still playing on the live
		/// camera manager is stopped at once and the cameras get their own noise settings back.
		/// Before the first game is ready there is no camera manager and nothing to stop.
		/// </summary>
		public static void OnNewGameStarted()
		{
			CameraManager cameraManager = CameraManager.Instance;
			if (cameraManager && cameraManager.m_CameraShake != CameraManager.eCameraShake.None)
			{
				cameraManager.SetCameraShake(true);
			}
		}
	}
}
