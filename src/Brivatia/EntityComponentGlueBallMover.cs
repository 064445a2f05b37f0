/*
 * Moves an entity by driving a GlueBall component. Each OnUpdate first reads whether the ball has
 * reached its target, then passes the current sub target to the ball, or clears it when there is
 * no target. It ticks the ball, then copies the ball's computed position and rotation onto the
 * owner. Optionally it places a look-target object ahead of the ball. Reaching is judged by the
 * ball's own flag, and SetFrozen suspends the whole update.
 */
using UnityEngine;
using Brivatia;
#pragma warning disable 1591

namespace brivatia
{
	[AddComponentMenu("brivatia/Entity/EntityComponentGlueBallMover")]
	public class EntityComponentGlueBallMover : EntityComponentSimpleMover
	{
		public GlueBall glueBall;

		[Header("Adjustment to match speed to path following")]
		public float pathMovementScale = 2f;

		/// <summary>
		/// The path-following speed scale is pathMovementScale times the current movement scale: 2
		/// times 0.5 gives 1.
		/// </summary>
		public override float PathMovementScale
		{
			get { return pathMovementScale * CurrentMovementScale; }
		}

		[Header("Optional - this object will be moved to maintain a look target for this snaker")]
		public GameObject lookTargetObject;

		public Vector3 lookTargetOffset = new Vector3(0,0,4);
		public float eyeLevel = 0.66f;
		public float stopWhenInRange = 0.5f;


        /// <summary>
        /// Path navigation starts from the ball's centre rather than from the entity's position.
        /// </summary>
        public override Vector3 GetPositionForPathNavigation => glueBall.Centre;

        public override void SetTargetAndSubTarget(bool pathDataValid, Vector3 subTarget, Vector3 reachableTarget, Vector3 finalTarget, float optionalDesiredYaw, bool yawActive)
		{
			base.SetTargetAndSubTarget(pathDataValid, subTarget, reachableTarget, finalTarget, optionalDesiredYaw, yawActive);


			// The ball gets the sub target only when the path data is valid. Otherwise it keeps
			// its previous target.
			if (pathDataValid)
			{
				glueBall.SetTargetPosition(subTarget);
			}
		}


		/// <summary>
		/// Always returns true. The answer comes straight from the ball's HasReachedTarget flag.
		/// </summary>
		public override bool HasReachedCurrentTarget(out bool hasReachedTarget, float withinDistance = 0)
		{
			hasReachedTarget = glueBall.HasReachedTarget;
			return true;
		}


		private bool movementDisabled = false;

		//-----------------

		public override void OnReset()
		{
			base.OnReset();
			// Disables the ball component and resets it along with the base state.
			glueBall.enabled = false;

			glueBall.OnReset();
		}


		public override void OnUpdate(float elapsed)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			if (elapsed <= 0)
			{
				return;//< warmup not over or negative time - which could break initial path generation
			}

			if (movementDisabled)
			{
				return;
			}

			bool reachedEnd = false;

			// check for reaching 'final'
			if (hasTarget && glueBall.HasReachedTarget)
			{
				reachedEnd = true;
			}

			if (hasTarget)
			{
				glueBall.SetTargetPosition(CurrentSubTargetPosition);

				if (reachedEnd)
				{
					OnReachedTarget();
				}
			}
			else
			{
				glueBall.ClearTargetPosition();
			}


			// The ball is ticked before its position is read, so the owner follows this frame's
			// ball state.
			glueBall.OnUpdate(elapsed);

			Vector3 entityPosition;
			Quaternion entityRotation;

			glueBall.CalcEntityPositionRotation(out entityPosition, out entityRotation);

			owner.MoveToNewPosition(entityPosition, false);
			owner.MoveToNewRotation(entityRotation);

			if (lookTargetObject)
			{
				// The look target sits above the ball centre along the owner's up axis, plus
				// lookTargetOffset rotated by this component's rotation. With the defaults that is
				// 0.66 up and 4 ahead.
				Vector3 position = glueBall.Centre + owner.transform.up * this.eyeLevel;

				position += this.transform.rotation * lookTargetOffset;

				lookTargetObject.transform.position = position;
			}

			UpdateSmoothVelocityParameters(elapsed);
		}


		/// <summary>
		/// While frozen, OnUpdate returns before touching the ball or the owner, so the entity
		/// stays where it is.
		/// </summary>
		public void SetFrozen(bool wantFrozen)
		{
			movementDisabled = wantFrozen;
		}


		public override bool GetDebug(out string text)
		{
			text = "[Snaker]";

			if (movementDisabled)
			{
				text = text + "[Frozen]";
			}

			bool reachedTarget;

			if (HasReachedCurrentTarget(out reachedTarget))
			{
				if (reachedTarget)
				{
					text = text + "[ReachedTarget]";
				}
			}


			if (!hasTarget)
			{
				text = text + "[NoTargetPositionSet]";
			}

			// The text always starts with the label, so this always returns true.
			return (string.IsNullOrEmpty(text)) == false;
		}
	}
}
