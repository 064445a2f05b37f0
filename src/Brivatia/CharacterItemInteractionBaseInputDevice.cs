/*
 * Declares an interaction type that adds only two inspector flags choosing whether colliders and
 * rigidbodies are switched off during use.
 */
using DG.Tweening;
using brivatia;
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class CharacterItemInteractionBaseInputDevice : CharacterItemInteractionBase
	{

		[Header("Any colliders/rigidbodies need turning off when we use this?")]
		public bool disableCollidersDuringInteraction = true;
		public bool disableRigidBodyDuringInteraction = true;
	}
}
