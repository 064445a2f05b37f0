using Cinemachine;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Producing a cinemachine driver from an animation driver - no setup required
	/// </summary>
	public class AnimationDriverDollyCamera : AnimationDriverBase
	{
		[SerializeField]
		private CinemachineVirtualCamera m_Camera;
		[SerializeField, HideInInspector]
		private CinemachineTrackedDolly m_Dolly;

		protected override void UpdateVisuals(bool forced = false)
		{
			switch (m_Dolly.m_PositionUnits)
			{
				case CinemachinePathBase.PositionUnits.PathUnits:
					m_Dolly.m_PathPosition = AnimationValue;
					break;
				case CinemachinePathBase.PositionUnits.Distance:
					// In Distance units the 0..1 value is scaled by the path length, e.g. 0.25 on
					// a 40 m path gives 10.
					m_Dolly.m_PathPosition = AnimationValue * m_Dolly.m_Path.PathLength;
					break;
				case CinemachinePathBase.PositionUnits.Normalized:
					m_Dolly.m_PathPosition = AnimationValue;
					break;
			}
		}

		void OnValidate()
		{
			if (m_Camera)
			{
				// If the serialized ref to the Dolly is lost (is null),
				// then we attempt to recover it.
				if (m_Dolly == null || m_Dolly.VirtualCamera != m_Camera)
				{
					m_Dolly = m_Camera.GetCinemachineComponent<CinemachineTrackedDolly>();
					// If nothing found... attempt to add the dolly
					if (m_Dolly == null)
					{
						m_Dolly = m_Camera.AddCinemachineComponent<CinemachineTrackedDolly>();
					}
				}
			}
		}
	}
}
