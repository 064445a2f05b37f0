using UnityEngine;

namespace brivatia
{
	public class TractorBeamSedimentCoat : MonoBehaviour
	{
		[SerializeField]
		private ZoneBase zone = default(ZoneBase);

		[SerializeField]
		private float attractionForce = 10;

		private void Update()
		{
			if (SedimentCoat.isActive &&
				(zone.IsInside(AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position))
				)
			{
				// An impulse scaled by the frame time is added every frame while the player is inside,
				// so the total lift does not depend on frame rate.
				AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.AddForce(Vector3.up * attractionForce * Time.deltaTime, ForceMode.Impulse);

			}
		}
	}

}
