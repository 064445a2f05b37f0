/*
 * Each update hides a child object while the owner's interaction controller reports an item
 * interaction, and skips aiming then; otherwise, in 2D mode, it turns vertical input into an angle
 * offset from centreAngle, eases aimAngle toward it and swings visualParent along an arc of radius
 * aimRadius about its local X axis. OnInitialise must run before OnUpdate, because it caches the
 * controller and the base local pose the arc is built on.
 */
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Handles the torch specific behaviour
	/// </summary>
	public class CharacterItemTorch : CharacterItemBase
	{
		[Header("Interaction")]
		[SerializeField] private GameObject disableWhenInteracting = default;

		[Header("Aiming")]
		[SerializeField] private Transform aimTarget = default;
		[SerializeField] private float centreAngle = default;
		[Space]
		[SerializeField] private float aimRadius = 0.3f;
		[Space]
		[SerializeField] private float maxInput =  1.0f;
		[SerializeField] private float minInput = -1.0f;
		[Space]
		[SerializeField] private float maxAngle = 90f;
		[SerializeField] private float minAngle = -90f;
		[Space]
		[SerializeField] private float aimSpeed = 360f;

		private bool visible = true;

		private Vector3 baseLocalPosition;
		private Quaternion baseLocalRotation;

		private float aimAngle;

		private Vector2 user_input_aim_2d;

		private EntityComponentInteractionController interactionController;

		public override void OnInitialise(EntityComponentItemController _owner)
		{
			base.OnInitialise(_owner);

			interactionController = owner.GetOwner().GetEntityComponent<EntityComponentInteractionController>();

			baseLocalPosition = visualParent.localPosition;
			baseLocalRotation = visualParent.localRotation;
		}

		public override void OnUpdate(float elapsed)
		{
			if (visualStatus == eVisualStatus.None)
			{
				return;
			}

			var inUse = interactionController.IsItemInteractionInProgress;

			// Just make this item appear/disappear if a carry is going on
			if (inUse == visible)
			{
				visible = !visible;
				disableWhenInteracting.SetActive(visible);
			}

			if (inUse)
			{
				return;
			}

			// Outside 2D mode no input is read, so the torch eases back to centreAngle.
			var target = centreAngle;

			if (owner.GetOwner().IsIn2dMode())
			{
				user_input_aim_2d = Vector2.zero;

				owner.OnGetUserInputs(out user_input_aim_2d.x, out user_input_aim_2d.y);

				if (user_input_aim_2d.y > 0.0f)
				{
					target += Utils.RangeToRange(user_input_aim_2d.y, 0.0f, maxInput, 0.0f, maxAngle);
				}
				else if (user_input_aim_2d.y < 0.0f)
				{
					target += Utils.RangeToRange(user_input_aim_2d.y, minInput, 0.0f, minAngle, 0.0f);
				}
			}

			aimAngle = Utils.ApproachPerFrame(aimAngle, target, aimSpeed * elapsed, aimSpeed * elapsed);

			// Negating the angle makes a positive aimAngle pitch up: at 90 with aimRadius 0.3 the
			// offset is (0, 0.3, 0), and at 0 it is (0, 0, 0.3).
			var arcRotation = Quaternion.AngleAxis(-aimAngle, Vector3.right);
			var localOffset = arcRotation * (Vector3.forward * aimRadius);


			visualParent.localRotation = baseLocalRotation * arcRotation;
			visualParent.localPosition = baseLocalPosition + localOffset;
		}
	}
}
