/*
 * Tuning and lookup tables for throwable items: force, time, throw angles, the rigidbody and
 * optional torque, plus arm offsets and rotations for each aim direction. GetAimType sorts an aim
 * value into Up, Down or Forward, the Get methods map that direction onto its matching field with
 * Forward as the fallback, and GetLocalThrowDirection turns the matching angle into a local unit
 * vector.
 */
using UnityEngine;
using Brivatia;

/*
 *	Contains the support tables for Throwable items
 */
namespace brivatia
{

public class InteractionDataThrowable : InteractionData
{

    public float throwForce = 20.0f;
	public float throwTime = 0.25f;
	
	[Header("Draw debug gizmos to help show whats going on?")]
	public bool showDebug = false;
	
	[Header("Throw Angles")]
	public bool throwingMode2DEnabled = true;
	public bool throwingMode3DEnabled = true;
	/// <summary>
	/// Limiting inspector values to -90..90 keeps the throw direction's forward component from
	/// going negative.
	/// </summary>
	[Range( -90, 90 )]
    public float defaultThrowAngle = 45;
	
	[Range( -90, 90 )]
    public float upwardThrowAngle2D = 80;
	[Range( -90, 90 )]
    public float downwardThrowAngle2D = -50;

	[Header("Rigidbody to apply force to")]
	[AddButton(AddTo.Self)]
    public Rigidbody throwRigidBody;

	[Header("Do we want some torque when throwing?")]
	public bool useTorque = true;
    public float torqueForce = 10.0f;
	public Vector3 torqueAxis = Vector3.right;
	/// <summary>
	/// VelocityChange applies the torque as an instant change that ignores the rigidbody's mass.
	/// </summary>
	public ForceMode torqueForceMode = ForceMode.VelocityChange;
	
	
	
	[Header("Visual Feedback Params (in 2D these control the visuals of the arm movement)")]
	public bool updateArmPositionWithAim = true;
	
	/// <summary>
	/// Hidden from the inspector but, being public, still serialized with the component.
	/// </summary>
	[HideInInspector] public Vector3 offsetAimingForward = new Vector3(0.25f,0.2f,0.2f);
	[HideInInspector] public Vector3 offsetAimingUp = new Vector3(0.25f,0.2f,0.2f);
	[HideInInspector] public Vector3 offsetAimingDown = new Vector3(0.25f,0.2f,0.2f);
	[HideInInspector] public Vector3 offsetThrowingForward = new Vector3(0.25f,0.5f,-0.5f);
	[HideInInspector] public Vector3 offsetThrowingUp = new Vector3(0.25f,0.5f,-0.5f);
	[HideInInspector] public Vector3 offsetThrowingDown = new Vector3(0.25f,0.5f,-0.5f);
	
	[HideInInspector] public Vector3 offsetAfterThrowing = new Vector3(0.25f,0.5f,-0.5f);
	
	public bool updateArmRotationWithAim = true;
	
    [HideInInspector] public Quaternion rotationAimingForward = Quaternion.identity;
	[HideInInspector] public Quaternion rotationAimingUp = Quaternion.identity;
	[HideInInspector] public Quaternion rotationAimingDown = Quaternion.identity;
	[HideInInspector] public Quaternion rotationThrowingForward = Quaternion.identity;
	[HideInInspector] public Quaternion rotationThrowingUp = Quaternion.identity;
	[HideInInspector] public Quaternion rotationThrowingDown = Quaternion.identity;

    public enum eAimDirection
    {
        None,
        Forward,
        Up,
        Down
    }

    /// <summary>
    /// Comparisons are strict and Up is tested first: with thresholds 0.5 and -0.5, aim 0.6 is Up,
    /// 0.5 is Forward and -0.6 is Down; if upThreshold is below downThreshold, values between the
    /// two come out Up.
    /// </summary>
    public eAimDirection GetAimType(float aim, float upThreshold, float downThreshold)
    {
        if(aim > upThreshold)
        {
            return eAimDirection.Up;
        }
        else if(aim < downThreshold)
        {
            return eAimDirection.Down;
        }
        else
        {
            return eAimDirection.Forward;
        }
    }
    /// <summary>
    /// None and Forward both fall through to the forward offset; the rotation and throw lookups and
    /// GetLocalThrowDirection follow the same pattern.
    /// </summary>
    public Vector3 GetAimOffset(eAimDirection aimDirection)
    {
        if(aimDirection == eAimDirection.Up )
        {
            return offsetAimingUp;
        }
        else if(aimDirection == eAimDirection.Down )
        {
            return offsetAimingDown;
        }

        return offsetAimingForward;
    }

    public Quaternion GetAimRotation(eAimDirection aimDirection)
    {
        if(aimDirection == eAimDirection.Up )
        {
            return rotationAimingUp;
        }
        else if(aimDirection == eAimDirection.Down )
        {
            return rotationAimingDown;
        }

        return rotationAimingForward;
    }

    public Vector3 GetThrowOffset(eAimDirection aimDirection)
    {
        if(aimDirection == eAimDirection.Up )
        {
            return offsetThrowingUp;
        }
        else if(aimDirection == eAimDirection.Down )
        {
            return offsetThrowingDown;
        }

        return offsetThrowingForward;
    }

    public Quaternion GetThrowRotation(eAimDirection aimDirection)
    {
        if(aimDirection == eAimDirection.Up )
        {
            return rotationThrowingUp;
        }
        else if(aimDirection == eAimDirection.Down )
        {
            return rotationThrowingDown;
        }

        return rotationThrowingForward;
    }

    /// <summary>
    /// The angle is negated about the right axis so positive angles pitch upward: 45 gives about
    /// (0, 0.71, 0.71), while the Down default of -50 points below horizontal. Forward uses
    /// defaultThrowAngle.
    /// </summary>
    public Vector3 GetLocalThrowDirection(eAimDirection aimDirection)
    {
        if(aimDirection == eAimDirection.Up )
        {
            return ( Quaternion.AngleAxis( -upwardThrowAngle2D, Vector3.right ) * Vector3.forward );

        }
        else if(aimDirection == eAimDirection.Down )
        {
            return ( Quaternion.AngleAxis( -downwardThrowAngle2D, Vector3.right ) * Vector3.forward );
        }

        return ( Quaternion.AngleAxis( -defaultThrowAngle, Vector3.right ) * Vector3.forward );
    }

	[AddButton(AddTo.NewChild)]
	public POIBase poi;
}

}
