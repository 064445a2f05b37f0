/*
 * On each action, spawns the projectile prefab at spawnPoint and points it at the controller's
 * current best target, or at its aim target when there is none, then plays the optional fire
 * effect at the same spot.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Handles the weapon specific behaviour
	/// </summary>
	public class CharacterItemWeapon : CharacterItemBase
	{
		public Transform spawnPoint;
		public EntityTrajectileBase trajectilePrefab;

		[Header("Add any effects to create on fire here")]
		public TemporaryObject spawnOnFire = null;

		public override void OnItemDoAction(EntityComponentItemController controller)
		{
			var bullet = AppManagerSomerville.Helper_SpawnEntity(trajectilePrefab, spawnPoint.position, spawnPoint.rotation);

			if (bullet)
			{
				var trajectile = bullet as EntityTrajectileBase;

				Vector3 target = controller.currentBestTarget ? controller.currentBestTarget.transform.position : controller.aimTarget.transform.position;

				// The best target reference is passed along with its position.
				trajectile.SetTarget(target, controller.currentBestTarget);
			}

			// If there was an effect to be created do it
			if (spawnOnFire)
			{
				spawnOnFire.Spawn(spawnPoint.position, spawnPoint.rotation);
			}
		}
	}
}
