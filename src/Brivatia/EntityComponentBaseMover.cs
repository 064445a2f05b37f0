/*
 * A mover component that holds one navigation data object per entity, created when the component
 * is constructed.
 */
using UnityEngine;
using Brivatia;
#pragma warning disable 1591

namespace brivatia
{
	[AddComponentMenu("brivatia/Entity/EntityComponentBaseMover")]
	public class EntityComponentBaseMover : EntityComponent
	{
		public EntityNavigationData navigationData = new EntityNavigationData();
	}
}
