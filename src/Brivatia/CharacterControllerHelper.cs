/*
 * Computes gravity and floor following for a character itself. DoFloorDetection casts four
 * downward rays around the owning transform for floor height, normal and surface material.
 * UpdateGravity returns the next position, snapping to or moving toward that height, and
 * ApplyRootMotionAlongFloor offsets the position by animation root motion. The owner forwards
 * controller hits to OnControllerColliderHit, which caches normals and zeroes the step offset off
 * the walkable layer; ResetCollisionCheck restores it. Initialise must run first, as every
 * position method reads the owning transform.
 */
using UnityEngine;

namespace brivatia
{
public class CharacterControllerHelper
{
    // Access to the character controllee
	public CharacterController controller { get; protected set; } // Tanks wont have a character controller

    /// <summary>
    /// The owning transform set in Initialise; every position read goes through it.
    /// </summary>
    private Transform PositionTracker = null;

    public Vector3 lastHitNormal = Vector3.zero;

    public Vector3 lastGroundHitNormal = Vector3.zero;
    public Vector3 lastGroundHitPoint = Vector3.zero;

    public Vector3 lastSideHitNormal = Vector3.zero;
    public Vector3 lastSideHitPoint = Vector3.zero;

    /// <summary>
    /// The collider under the nearest ray hit from the last DoFloorDetection, or null if no ray
    /// hit; the surface material is re-queried only when this changes.
    /// </summary>
    public Collider groundCollider { get; private set; }
    public SurfaceMaterialAsset groundSurfaceMaterial { get; private set; } = null;

    // Gravity
    public int _gravityDisabledCounter = 0;
    /// <summary>
    /// GravityIsActive is true only when this is exactly zero; the setter does no clamping, so a
    /// negative count also reads as inactive.
    /// </summary>
    public int GravityDisabledCounter
    {
        get
        {
            return _gravityDisabledCounter;
        }
        set
        {
            _gravityDisabledCounter = value;
        }
    }

    // Time spent off the ground 'current step'
    public float fallTimer = 0.0f;

    /// <summary>
    /// Acceleration in units per second squared; UpdateGravity caps the resulting speed at
    /// fallTerminalVelocity.
    /// </summary>
    float fallGravity = 9.98f;
    public float CurrentFallSpeed { get; set; }
    float fallTerminalVelocity = 16.0f;
    public Vector3 controllerVelocityPreFall = Vector3.zero;

    // Stepping up - ramps and stairs
    private float cacheStepOffset = 0.0f;
    /// <summary>
    /// Hits on this layer keep the step offset, and hits on any other layer zero it. NameToLayer
    /// returns -1 for an unknown layer, and then every hit zeroes it.
    /// </summary>
    private int offsetStepLayer = 0;

    private const float maxFloorSearchDistance = 4.0f;
    /// <summary>
    /// Height tolerance: within 0.05 of the floor, a character that is not falling snaps to it.
    /// </summary>
    private const float MaxStepValue = 0.05f;

    private Vector3 WorldPosition
    {
        get { return PositionTracker.position; }
    }

    public bool UsesCharacterController
    {
        get { return controller != null; }
    }

	/// <summary>
	/// A terminal velocity of 0 or less keeps the default 16. The controller's step offset is
	/// cached here so ResetCollisionCheck can restore it.
	/// </summary>
	public void Initialise(Transform _owningTransform, CharacterController _controller, float _fallTerminalVelocity = 0.0f )
	{
        PositionTracker = _owningTransform;
		controller = _controller;

        // Use custom terminal velocity?
        if( _fallTerminalVelocity > 0.0f )
		{
			fallTerminalVelocity = _fallTerminalVelocity;
		}
        if (controller)
        {
            cacheStepOffset = controller.stepOffset;
        }

        offsetStepLayer = LayerMask.NameToLayer("IsWalkableGroundNonBlocking");
    }

    /// <summary>
    /// Rays start 0.5 above the transform, at the corners of a width by length rectangle in its
    /// local frame. floorY takes the nearest hit and floorNormal the most upward-facing normal, or
    /// the mean of all hit normals when crawling. With no hit it returns false, leaves floorY 4
    /// below the transform with an up normal, and sets groundCollider to null.
    /// </summary>
    public bool DoFloorDetection(bool isCrawling, float width, float length, out float floorY, out Vector3 floorNormal)
    {
        var combinedLayerMask = AppManagerSomerville.singleton.gameSettings.defaultGroundLayerMask;

        floorY = WorldPosition.y - maxFloorSearchDistance;
        floorNormal = Vector3.up;

        const float MaxSearchDistance = 4.0f;
        const float RaysInset = 0.5f;
        bool debugDraw = HelperEditorSettings.DebugShowFloorDetection;

        const int checkCount = 4;

        int hitCount = 0;
        float minDistance = MaxSearchDistance;

        Vector3 normalXZSum = Vector3.zero;
        Vector3 hitPointNormal = Vector3.up;
        Vector3 down = Vector3.down;
        Collider hitCollider = null;

        // -1 means a half-extent of 0.25; otherwise half the given size is used, e.g. width 0.8
        // gives x offsets of ±0.4.
        float lengthParam = length == -1.0f ? 0.25f : length * 0.5f;
        float widthParam = width == -1.0f ? 0.25f : width * 0.5f;
        Quaternion rot = PositionTracker.rotation;
        for (int check = 0; check < checkCount; ++check)
        {
            bool hitFloor = false;

            Vector3 pos = new Vector3(0.0f, RaysInset, 0.0f);
            // Bit 0 of check picks the x side and bit 1 the z side, so checks 0 to 3 cover
            // (-x,-z), (+x,-z), (-x,+z) and (+x,+z).
            pos.x = (check & 0x1) == 0?-widthParam: widthParam;
            pos.z = (check & 0x2) == 0?-lengthParam: lengthParam;
            Vector3 groundCheckPos = rot * (pos) + PositionTracker.position;

            if (Physics.Raycast( groundCheckPos, down, out var hit, MaxSearchDistance + RaysInset, combinedLayerMask ))
            {
                // Measured from the transform, not the ray start: a floor 0.2 below the transform
                // hits 0.7 below the start, giving a dist of 0.2.
                float dist = (groundCheckPos.y - hit.point.y) - RaysInset;
                if( hitCount == 0 || dist < minDistance)
                {
                    minDistance = dist;
                    floorY = hit.point.y;

                    // Ignore the hit source..
                    hitCollider = hit.collider;
                }
                
                if (hitCount == 0 || hit.normal.y > hitPointNormal.y)
                {
                    hitPointNormal = hit.normal;
                }

                hitFloor = true;
                hitCount += 1;
                normalXZSum += hit.normal;
                if (debugDraw)
                {
                    DebugManager.DrawArrow(groundCheckPos, hit.point, Color.red, 0.0f, true, false);
                }
            }
            if (debugDraw)
            {
                Color color = hitFloor ? Color.red : Color.green;
                if (hitFloor)
                {
                    // Hit
                    Debug.DrawLine(groundCheckPos, hit.point, color);
                }
                else
                {
                    // No hit
                    Debug.DrawLine(groundCheckPos, (Vector3.down * MaxSearchDistance) + groundCheckPos, color);
                }
            }
        }

        // Fetch surface material based on new hits
        if (groundCollider != hitCollider)
        {
            SurfaceMaterialManager.QuerySurfaceMaterial(hitCollider, out var surfaceMaterial);
            groundSurfaceMaterial = surfaceMaterial;
        }

        groundCollider = hitCollider;

        if (hitCount == 0)
        {
            return false;
        }

        floorNormal = hitPointNormal;

        if (isCrawling)
        {
            // This mean of unit normals is not renormalised, so its length is 1 only when all hits
            // agree.
            floorNormal = normalXZSum / hitCount;
        }

        return true;
    }

    public bool GravityIsActive
    {
        get
        {
            return GravityDisabledCounter == 0;
        }
    }

    /// <summary>
    /// Returns a target position, not a velocity. Near floorY the fall speed resets and, once it is
    /// zero, the position snaps to floorY. Otherwise speed grows by 9.98 times elapsed up to the
    /// terminal velocity, and the height moves that far toward floorY without passing it. E.g. 1.0
    /// above the floor, speed 0, elapsed 0.1: speed 0.998, step 0.0998, ending 0.9002 above.
    /// </summary>
    public Vector3 UpdateGravity(float elapsed, float floorY)
    {
        float heightFromFloor = WorldPosition.y - floorY;
        if(CurrentFallSpeed > 0 && Mathf.Abs(heightFromFloor) <= MaxStepValue)
        {
            CurrentFallSpeed = 0.0f;
        }

        // Are we standing?
        if ((CurrentFallSpeed == 0.0f && Mathf.Abs(heightFromFloor) < MaxStepValue))
        {
            // Snap to floor level
            fallTimer = 0.0f;
            return new Vector3(WorldPosition.x, floorY, WorldPosition.z);
        }

        // Else we need to fall or climb.
        // First we fall..
        CurrentFallSpeed = Mathf.Min((elapsed * fallGravity) + CurrentFallSpeed, fallTerminalVelocity);

        // (Target - curr) normalized and multiplied by speed. Move towards doesn't work with gravity because it wants to move further away
        float delta = Mathf.MoveTowards(WorldPosition.y, floorY, CurrentFallSpeed * elapsed) - WorldPosition.y;

        fallTimer += elapsed;
        var newPosition = new Vector3(0, delta, 0);

        return WorldPosition + newPosition;
    }

    /// <summary>
    /// Returns false with newPosition zero when there is no root motion. Otherwise it returns
    /// WorldPosition plus the delta, with any upward part removed while the action is rooted to the
    /// floor.
    /// </summary>
    public bool ApplyRootMotionAlongFloor( Vector3 rootMotionDeltaPosition, float FloorPitchAngle, bool IsCurrentHighLevelActionRootedToFloor, bool IsMovingBackwards/*<< due to negative scale*/, out Vector3 newPosition)
    {
        // RootMotion as delta align to floor
        if( rootMotionDeltaPosition != Vector3.zero)
        {
            bool limitYOutputValue = IsCurrentHighLevelActionRootedToFloor && rootMotionDeltaPosition.y > 0; // Vault-ups, etc. working ok

            if (limitYOutputValue)
            {
                rootMotionDeltaPosition.y = 0;
            }

            newPosition = WorldPosition + rootMotionDeltaPosition;
            return true;
        }
        newPosition = Vector3.zero;
        return false;
    }

    /// <summary>
    /// This class is not a MonoBehaviour, so the owner must call this from its own callback. Ground
    /// and side caches are chosen by the controller's collision flags, so one hit can update both.
    /// </summary>
    public void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (!controller)
        {
            return;
        }

        // Climb metres..
        if (hit.collider.gameObject.layer != offsetStepLayer)
        {
            controller.stepOffset = 0.0f;
        }

        lastHitNormal = hit.normal;
        if( (hit.controller.collisionFlags & CollisionFlags.Below) == CollisionFlags.Below)
        {
            lastGroundHitPoint = hit.point;
            lastGroundHitNormal = hit.normal;

        }

        if((hit.controller.collisionFlags & CollisionFlags.Sides ) == CollisionFlags.Sides)
        {
            lastSideHitNormal = hit.normal;
            lastSideHitPoint = hit.point;
        }
    }

    // Call per update to assume no controller hit next time
    public void ResetCollisionCheck()
    {
        if (!controller)
        {
            return;
        }

        // Back to a non-stepping pad
        if (cacheStepOffset < controller.height)
        {
            controller.stepOffset = cacheStepOffset;
        }
    }
}
}
