/*
 * Inspector tuning for aimable items, with no logic of its own: arc radius and centre angle,
 * separate input-to-angle ranges for up and down input, aim rates and easing, an optional carry
 * offset and the name of an animator float to drive.
 */
using UnityEngine;
using Brivatia;

/*
 *	Contains the support tables for Aimable items
 */
namespace brivatia
{

public class InteractionDataAimable : InteractionData
{
	[Header("Draw debug gizmos to help show whats going on?")]
	public bool showDebug = false;
	
	public float aimRadius = 0.3f;
	[Header("Angle when no input Y")]
	public float centreAngle;
	
	[Header("Additional aim angle when input is positive - up")]
	public float maxInput = 1.0f;
	public float maxAngle = 90f;
	
	[Header("Additional aim angle when input is negative - down")]
	public float minInput = -1.0f;
	public float minAngle = -90f;
	
	[Header("Speed we aim up and down")]
	public float _aimUpRate = 360.0f;
	public float _aimDownRate = 360.0f;
	public EaseTypes _aimEase = EaseTypes.Linear;
	public float _aimBackToCentreRate = 180.0f;
	
	[Header("Optionally set the carry offset here")]
	public bool overrideCarryOffset = false;
	public Vector3 optionalCarryOffset;
	
	[Header("Should an animator parameter be set?")]
    public bool setAnimatorAimVariable = false;
    public string animatorAnimVariableName = "aim_input_y";
}

}
