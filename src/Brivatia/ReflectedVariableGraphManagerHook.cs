namespace brivatia
{
	/// <summary>
	/// Camera hook that forwards the camera pre render to the ReflectedVariableGraphManager
	/// </summary>
	public class ReflectedVariableGraphManagerHook : CameraHook
	{
		public ReflectedVariableGraphManager manager;

		public override void OnCameraPreRender()
		{
			// Needs manager set, which happens when the manager adds this hook.
			manager.OnMyPreRender();
		}
	}
}
