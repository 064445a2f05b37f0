/*
 * Switches three GameObjects between an unburnt look, a burning look and a burnt-out look,
 * following the base class's start and finish hooks. OnInitialise resets them to the unburnt look
 * before the base class draws its timings.
 */
using UnityEngine;

namespace brivatia
{
	public class CombustableSimple : CombustableBase
	{
		public GameObject disableOnBurning;
		public GameObject enableOnBurning;
		public GameObject enableOnFinishedBurning;

		public override void OnInitialise()
		{
			disableOnBurning.EnsureActive( true );
			enableOnBurning.EnsureActive( false );
			enableOnFinishedBurning.EnsureActive( false );
			base.OnInitialise();
		}

		public override void OnStartBurning()
		{
			base.OnStartBurning();

			disableOnBurning.EnsureActive( false );
			enableOnBurning.EnsureActive( true );
		}

		public override void OnFinishBurning()
		{
			base.OnFinishBurning();

			enableOnBurning.EnsureActive( false );
			enableOnFinishedBurning.EnsureActive( true );
		}
	}
}
