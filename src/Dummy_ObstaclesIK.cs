/*
 * Reaches the player's hands toward a nearby obstacle and aims a look target at it, using the
 * obstacle_distance and obstacle_height floats read from the player's animator each frame. Update
 * waits until the game and main player are ready, binds to the player once, then places the look
 * target, builds hand positions from the player's local axes and sends them to the biped IK
 * manager. The IK weight is decided at the end of each frame, so hand IK starts and stops one
 * frame after the distance crosses minObstacleDist.
 */
using System;
using brivatia;
using UnityEngine;

public class Dummy_ObstaclesIK : MonoBehaviour
{
    /// <summary>
    /// Obstacles closer than this turn on both the look target and the hand IK.
    /// </summary>
    [SerializeField] private float minObstacleDist = 0.3f;
    /// <summary>
    /// Hand height band: heights above 0 and below this value turn the IK off, heights inside the
    /// band are used as is, and everything else is clamped to maxObstacleHeight.
    /// </summary>
    private float minObstacleHeight = 0.75f;
    private float maxObstacleHeight = 1.2f;
    
    [SerializeField] private Transform lookTarget;
    
    private Vector3 leftHandPos, rightHandPos, leftHandRot, rightHandRot, leftShoulder, rightShoulder;
    /// <summary>
    /// Offsets are in the player's local axes (x right, y up, z forward); y and z are rewritten
    /// whenever hand targets are computed, and only x keeps its value.
    /// </summary>
    private Vector3 leftHandOffset = new Vector3(-0.2f, 1.2f, 0.5f);
    private Vector3 rightHandOffset = new Vector3(0.2f,1.2f,0.5f);
    
    private Vector3 lookTargetOffset = new Vector3(0, 1.45f, 0.25f);
    private float yOffset = 1.5f;
    
    private Animator johnAnimator;
    private Transform johnTransform;
    private StateDrivenCharacterBase johnState;

    private bool initialized;
    private float currentObstacleDist, currentObstacleHeight;

    [Range(0f, 1f)]
    private float ikWeight;
    
    /// <summary>
    /// Resolves the player transform, its state component and the animator owned by its IK manager;
    /// Update calls this once, on the first ready frame.
    /// </summary>
    public void Initialize() {
        johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
        johnState = AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase;
        johnAnimator = johnState.ikManager.owningAnimator;
        
        initialized = true;
    }

    private void Update() {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;
        
        if (!initialized)
            Initialize();
        
        currentObstacleDist = johnAnimator.GetFloat("obstacle_distance");
        currentObstacleHeight = johnAnimator.GetFloat("obstacle_height");

        if (currentObstacleDist < minObstacleDist) {
            lookTarget.gameObject.SetActive(true);
            ComputeLookTarget();
        } else lookTarget.gameObject.SetActive(false);
        
        // ikWeight still holds last frame's decision here, so on a frame where ComputeHandsTargets
        // zeroes it for a low obstacle, IK is still applied, with weight 0.
        if (ikWeight > 0) {
            ComputeHandsTargets();
            ApplyIK();
        }
        
        ComputeWeight();
    }

    private void ComputeWeight() {
        if (currentObstacleDist < minObstacleDist) {
            ikWeight = 1;
        } else ikWeight = 0;
    }

    /// <summary>
    /// Picks an offset by obstacle height and builds it from the player's current axes, so it turns
    /// with the player; for example a height of 1.3 puts the target 1.6 up, 0.25 forward and 0.15
    /// right of the feet. Heights of zero or less and heights above 2 share the same
    /// behind-and-above offset.
    /// </summary>
    private void ComputeLookTarget() {
        //Looking at the void
        if (currentObstacleHeight <= 0) {
            lookTargetOffset = johnTransform.right * 0.15f + johnTransform.up * 1.5f + johnTransform.forward * -0.25f;
        }
        //Looking at low ledges
        else if(currentObstacleHeight < 1.25f) {
            lookTargetOffset = johnTransform.right * 0.15f + johnTransform.up * 1.45f + johnTransform.forward * 0.25f;
        }
        //Looking at high ledges
        else if(currentObstacleHeight < 1.55f) {
            lookTargetOffset = johnTransform.right * 0.15f + johnTransform.up * 1.6f + johnTransform.forward * 0.25f;
        }
        //Looking at obstacles you can vault onto
        else if(currentObstacleHeight <= 2) {
            lookTargetOffset = johnTransform.right * 0.15f + johnTransform.up * 1.8f + johnTransform.forward * 0.15f;
        }
        //Looking at any other type of obstacle
        else
            lookTargetOffset = johnTransform.right * 0.15f + johnTransform.up * 1.5f + johnTransform.forward * -0.25f;
        
        lookTarget.position = johnTransform.position + lookTargetOffset;
    }

    private void ComputeHandsTargets() {
        leftHandOffset.z = currentObstacleDist;
        rightHandOffset.z = currentObstacleDist;
        
        //Stop detection, the arms are always outstretched
        if (currentObstacleHeight <= 0) {
            leftHandOffset.y = maxObstacleHeight;
            rightHandOffset.y = maxObstacleHeight;
        }
        
        //avoid the weird ones between 0-0.7, we don't have any anim for that...yet? or nah.
        //We'll just deactivate the weight for that...
        else if(currentObstacleHeight > 0 && currentObstacleHeight < minObstacleHeight) ikWeight = 0;
        
        //Guessing valid till 1.2
        else if(currentObstacleHeight > minObstacleHeight && currentObstacleHeight < maxObstacleHeight) {
            // The comparisons are strict: a height of exactly 0.75 or exactly 1.2 skips this
            // branch and falls to the clamp below, giving 1.2, while a height of 1.0 puts both
            // hands at 1.0.
            leftHandOffset.y = currentObstacleHeight;
            rightHandOffset.y = currentObstacleHeight;
        }
        
        else{
            leftHandOffset.y = maxObstacleHeight;
            rightHandOffset.y = maxObstacleHeight;
        }
        
        leftHandPos = rightHandPos = johnTransform.position;
        
        leftHandPos += johnTransform.right * leftHandOffset.x + 
                       johnTransform.up * leftHandOffset.y + 
                       johnTransform.forward * leftHandOffset.z;
        
        rightHandPos += johnTransform.right * rightHandOffset.x + 
                        johnTransform.up * rightHandOffset.y +
                        johnTransform.forward * rightHandOffset.z;
    }
    
    /// <summary>
    /// Sends both hands and both elbow goals to the biped IK manager with the same weight, tagging
    /// each request with this object; elbow goals sit one unit behind and one unit below each hand
    /// target.
    /// </summary>
    private void ApplyIK() {
        //Hands orientation - towards the obstacle
        johnState.ikManager.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.LeftHand, ikWeight, 
                leftHandPos, Quaternion.Euler(leftHandRot), gameObject);
        
        johnState.ikManager.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.RightHand, ikWeight, 
                rightHandPos, Quaternion.Euler(rightHandRot), gameObject);
        
        //Positional Elbows - towards behind (better)...
        johnState.ikManager.bipedIKManager.SetPositionalIK(BipedIKLerp.eIKPart.LeftElbowGoal, ikWeight, 
            leftHandPos + johnTransform.forward * - 1 + johnTransform.up * -1, gameObject);
        
        johnState.ikManager.bipedIKManager.SetPositionalIK(BipedIKLerp.eIKPart.RightElbowGoal, ikWeight, 
            rightHandPos + johnTransform.forward * - 1 + johnTransform.up * -1, gameObject);
    }
    private Vector3 GetRightStickInput()
    {
        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
            InputControllerSomerville.eControlType.SecondaryHorizontal, out var x, InputControllerSomerville.eTrigger.OnHeld);

        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
            InputControllerSomerville.eControlType.SecondaryVertical, out var z, InputControllerSomerville.eTrigger.OnHeld);

        Vector3 rightStick = new Vector3(x, z, 0);

        return rightStick;
    }
    
    void OnDrawGizmos()
    {
    }
}
