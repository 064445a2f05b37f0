/*
 * Test base that notes the player's tracked position and rotation when a test starts and counts
 * the seconds since in timer, for subclasses to steer from. If there is no player entity at start,
 * origin keeps its earlier value.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoTestPlayer : AutoTestBase
	{
		protected Vector3 origin;
		protected Quaternion originRotation;
		protected float timer;
		
		protected override void DoStart()
		{
			base.DoStart();
			
			timer = 0;

			var targetEnt = AppManagerSomerville.Helper_PlayerEntity;
			if (!targetEnt) return;
			
			origin = targetEnt.PositionTracker.position;
			originRotation = targetEnt.PositionTracker.rotation;
		}
		
		protected override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			timer += elapsed;
		}
	}
}
