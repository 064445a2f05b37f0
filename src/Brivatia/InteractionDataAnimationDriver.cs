/*
 * Drives an Animator through an interaction: OnStart fires the start trigger and raises a layer
 * weight, OnUpdate pushes progress and an active flag each frame, and OnExit fires an exit trigger
 * chosen by how the interaction ended and drops the layer weight to 0. OnStart must come before
 * OnExit, because the layer index OnExit uses is only looked up in OnStart. Each method does
 * nothing when the Animator is missing, and all three are virtual so subclasses can extend them.
 */
using UnityEngine;
using Brivatia;

/*
 *	Generic interaction
 */
namespace brivatia
{
public class InteractionDataAnimationDriver : InteractionData
{
    /// <summary>
    /// How the interaction ended; OnExit uses it to choose which exit trigger to fire.
    /// </summary>
    public enum eExitStyle
    {
        None,
        LetGo,
        PlaceDown,
        Throw
    }

    public enum eStyle
    {
        None,
        UseAnimationDrivenInteraction,
        UseIKDrivenInteraction
    }

    public eStyle style = eStyle.UseAnimationDrivenInteraction;
    
    

    [Header("How quickly we can pick up/put down item")]
    public float timeToReachOut = 0.4f;
    public float timeToPickUp = 0.4f;
    public float timeToPutDown = 0.4f;
    public float timeToGetUpAfterPuttingDown = 0.4f;
    [Header("Also drive IK weigth from animation?")]
    public bool useAnimDrivenIKWeights = false;
    [Header("Should the item lerp towards the ideal pickup point")]
    public bool useIdealPickUpOffset = false;
    public Vector3 idealPickupOffset = new Vector3(0.25f,0.0f,0.5f);
    public AnimationCurve lerpPositionOnReachOutCurve;

    [Tooltip("Where will this item be parented when animation driven interactions used?")]
    public BipedSkeletonDefinition.eBone animDrivenAttachBone = BipedSkeletonDefinition.eBone.RightHandProp;

    public string startTrigger = "trigger_interaction_";

    [Header("Does this use an into state?")]
    public bool sendTriggerOnStart = false;

    [Header("Does this use an out state?")]
    public bool sendTriggerOnExit = false;
    public string exitTriggerLetGo = "trigger_interaction_exit";
    public string exitTriggerPlaceDown = "trigger_interaction_exit_placeDown";
    public string exitTriggerThrow = "trigger_interaction_exit_throw";


    [Header("Do we need to feed in the interaction progress as a variable?")]
    public bool setLinearProgressInVariable = true;
    public string linearProgressVariableName = "layer_interaction_progress";

    [Header("Do we need to feed in the interaction progress as a variable?")]
    public bool setBoolWhenActiveInVariable = true;
    public string activeBoolVariableName = "interaction_active_carry";
	
	[Header("Should this interaction activate a layer?")]
    public bool activateLayer = false;
    public string layerToActivateName = "layer_name";
	
    [Range( 0.0f , 1.0f )]
    public float layerAmount = 1.0f;

    /// <summary>
    /// Stays -1 until OnStart looks up the layer; Unity's GetLayerIndex also returns -1 when no
    /// layer has that name.
    /// </summary>
    int layerToActivateIndex = -1;

    public virtual void OnStart(Animator animator)
    {
        if(animator)
        {
            if(sendTriggerOnStart)
            {
                animator.SetTrigger( startTrigger );
            }

            if(activateLayer)
            {
                layerToActivateIndex = animator.GetLayerIndex(layerToActivateName);

                animator.SetLayerWeight(layerToActivateIndex, layerAmount);
            }
        }
    }

    public virtual void OnExit(Animator animator, eExitStyle exit)
    {
        if(animator)
        {
            if( sendTriggerOnExit )
            {
                // Throw and LetGo fire their own trigger only when its name is non-empty; every
                // other case, including None, PlaceDown and an empty name, falls back to the
                // place-down trigger, so a Throw with exitTriggerThrow empty plays the place-down
                // exit.
                if( exit == eExitStyle.Throw && !string.IsNullOrEmpty( exitTriggerThrow ) )
                {
                    animator.SetTrigger( exitTriggerThrow );

                }
                else if( exit == eExitStyle.LetGo && !string.IsNullOrEmpty( exitTriggerLetGo ) )
                {
                    animator.SetTrigger( exitTriggerLetGo );
                }
                else
                {
                    animator.SetTrigger( exitTriggerPlaceDown );
                }
            }

            if(activateLayer)
            {
                // Resets the weight to 0 rather than restoring whatever weight the layer had
                // before OnStart.
                animator.SetLayerWeight(layerToActivateIndex, 0);
            }
        }
    }

    public virtual void OnUpdate(Animator animator, float value, bool isActive )
    {
        if(animator)
        {
            if(setLinearProgressInVariable)
            {
                // value is passed through unchanged, so the caller sets its range.
                animator.SetFloat( linearProgressVariableName, value );
            }

            if(setBoolWhenActiveInVariable)
            {
                animator.SetBool( activeBoolVariableName, isActive );
            }
        }
    }
}

}
