/*
 * Each tick, splits the registered combustables into burning ones and ones that can still catch
 * fire, then tells every catchable one whether any burning one's spreadRadius reaches its
 * position.
 */
using System.Collections.Generic;

using UnityEngine;

namespace brivatia
{
	public class CombustableManager : RegisteredObjectManagerSingleton<CombustableBase>
	{
		public override void OnUpdate( float elapsed )
		{
			List<CombustableBase> combustables = new List<CombustableBase>();
			List<CombustableBase> ignitables = new List<CombustableBase>();

			int count = ActiveItems.Count;

			for (int i = 0; i < count; ++i)
			{
				CombustableBase current = ActiveItems[i];

				if ( current )
				{
					if ( current.IsOnFire )
					{
						combustables.Add( current );
					}
					else
					if ( current.CanCatchFire )
					{
						ignitables.Add( current );
					}
				}
			}

			for (int i = 0; i < ignitables.Count; ++i)
			{
				CombustableBase ignitable = ignitables[i];

				if (ignitable)
				{
					bool nearFire = false;

					for (int j = 0; j < combustables.Count; ++j)
					{
						// Range uses the burning object's spreadRadius, not the target's. The
						// first burner in range is enough, so at most one arrow is drawn per
						// target.
						if ( combustables[j].IsWithinBurnRange( ignitable.transform.position ) )
						{
							nearFire = true;
							DebugManager.DrawArrow( combustables[j].transform.position, ignitable.transform.position, Color.red );
							break;
						}
					}

					ignitable.SetNearFire( nearFire );
				}
			}
		}
	}
}
