/*
 * Moves a transform between two resolved targets depending on whether light falls on a set of
 * colliders. Update resolves both targets lazily, reads the brightest light on the colliders,
 * steps a two-state machine and toggles visuals. UpdateMovement then drives a signed velocity:
 * negative heads to the retreat target, zero or positive to the attack target. The mode starts as
 * Retreating, and switching to Attacking needs no light and at least minRetreatPeriod since the
 * last switch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
public class LightDependentMover : MonoBehaviour
{
    [Header("What does the attacking/retreating")]
	public Transform targetToMove;

	[Header("Where the target moves between depending on light state")]
	public Object attackTarget;
    public Object retreatTarget;

	[Header("How much light before we count it.")]
    public float minimumLightThreshold;

	[Header("Who we are moving")]
	public Collider[] lightReceptionColliders;

	[Header("Do you want the visuals to change when light is shone?")]
    public GameObject enableOnLight;

    public GameObject disableOnLight;

    [Header("Attacking")]
	public float attackAcceleration = 1;

    public float maxAttackSpeed = 1;

    [Header("Retreating from the light")]
	public float retreatAcceleration = 4;

    public float maxRetreatSpeed = 4;

	[Header("Once we retreat we will not attack again for this long")]
    public float minRetreatPeriod = 1;

	/// <summary>
	/// Signed speed along the path: positive toward TargetWhenNoLight, negative toward
	/// TargetOnLight, and reset to zero on arrival.
	/// </summary>
	float currentAttackVelocity;

	/// <summary>
	/// Resolved from attackTarget and retreatTarget respectively; Update does nothing, including
	/// the visuals, until both resolve.
	/// </summary>
	protected Transform TargetWhenNoLight;
	protected Transform TargetOnLight;

	eMode currentMode = eMode.Retreating;

    const float lerpToTargetWhenInThisRange = 0.5f;

    const float _lerpRate = 4.0f;

	public enum eMode
    {
        None,
        Retreating,
        Attacking
    }

	/// <summary>
	/// Seconds since the last mode change; it grows only on frames without a change, so an attack
	/// can begin no sooner than minRetreatPeriod after start.
	/// </summary>
	float modeTimer;
	private void Update()
	{
        float elapsed = Time.deltaTime;

		if (!TargetWhenNoLight)
		{
			TargetWhenNoLight = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(this.attackTarget);

			if (!TargetWhenNoLight)
			{
				return;
			}
		}

		if (!TargetOnLight)
		{
			TargetOnLight = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(this.retreatTarget);

			if (!TargetOnLight)
			{
				return;
			}
		}

		bool anyLightOnTarget = false;
        if (this.lightReceptionColliders != null && this.lightReceptionColliders.Length > 0)
        {
            ChargeLightValue lightScaleValues = ChargeLightManager.GetLightValue(this.lightReceptionColliders).Stripped;
            float lightScale = this.lightReceptionColliders.Length > 0 ? lightScaleValues.MaxMagnitude : 0f;
            // Light must be positive and also at least the threshold, so a threshold of 0 still
            // needs some light. With threshold 0.2, a magnitude of 0.15 counts as dark.
            anyLightOnTarget = lightScale > 0f && lightScale >= minimumLightThreshold;
        }

		eMode nextMode = eMode.None;

		switch (currentMode)
        {
            case eMode.Retreating:

                if (modeTimer >= minRetreatPeriod)
                {
                    if (!anyLightOnTarget)
                    {
                        nextMode = eMode.Attacking;
                    }
                }

                break;

            case eMode.Attacking:

				// Light ends an attack at once; there is no minimum attack time.
				if (anyLightOnTarget)
                {
                    nextMode = eMode.Retreating;
				}

				break;
        }

        if (nextMode == eMode.None)
        {
            modeTimer += elapsed;
        }
        else
		{
            modeTimer = 0.0f;
			this.currentMode = nextMode;
		}

		Utils.EnsureActive(this.enableOnLight, anyLightOnTarget);
		Utils.EnsureActive(this.disableOnLight, !anyLightOnTarget);

		UpdateMovement(elapsed, this.targetToMove, currentMode == eMode.Retreating);
	}

	void UpdateMovement(float elapsed, Transform target, bool isRetreating)
	{
		if (!target || elapsed <= 0.0f)
			return;

		Transform currentDestination = null;
		float destinationSpeed = isRetreating ? -maxRetreatSpeed : maxAttackSpeed;

        // The velocity is moved toward +maxAttackSpeed or -maxRetreatSpeed, passing
        // attackAcceleration × elapsed and retreatAcceleration × elapsed to Utils.ApproachPerFrame
        // as its step sizes.
        this.currentAttackVelocity = Utils.ApproachPerFrame(this.currentAttackVelocity, destinationSpeed, elapsed * attackAcceleration, elapsed * retreatAcceleration);

        // The destination follows the velocity's sign, not the mode, so after a mode change the
        // direction flips only when the sign does.
        if (this.currentAttackVelocity < 0.0f)
        {
            currentDestination = TargetOnLight;
		}
        else
        {
            currentDestination = TargetWhenNoLight;
        }

		Vector3 destination = currentDestination.position;
		Vector3 difference = destination - target.position;

		float distanceRemaining = difference.magnitude;

		Vector3 heading = difference.normalized;

		float moveAmount = Mathf.Abs(this.currentAttackVelocity) * elapsed;

		// Snapping onto the destination and zeroing the velocity keeps the target from
		// overshooting. At velocity 4 over 0.5 s the move is 2, so with 1.5 left the target snaps.
		if (moveAmount >= distanceRemaining)
		{
			target.position = destination;
			this.currentAttackVelocity = 0.0f;
		}
		else
		{
			target.position = target.position + (moveAmount * heading);
		}

		DebugManager.DrawArrow(target.position, (heading * moveAmount) + target.position, Color.white);
    }
}
}
