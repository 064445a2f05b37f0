/*
 * Once the game and main player are ready, swaps the player's animator controller for
 * newAnimatorController one time and logs the old and new names. From then on it passes this
 * component to SomervilleUtils.EnsureLegalDestroy every frame.
 */
using UnityEngine;

public class ReplacePlayerAnimator : MonoBehaviour
{
    public RuntimeAnimatorController newAnimatorController;

    private bool initialized, animatorReplaced;

    private brivatia.StateDrivenCharacterBase johnState;
    private Animator johnAnimator;
    private GameObject target;
    
    /// <summary>
    /// Runs only on the first ready frame; the old controller's name is logged as "None" when none
    /// was set.
    /// </summary>
    private void Initialize() {
        
        LogWarning();
        
        johnState = brivatia.AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase;
        johnAnimator = johnState.ikManager.owningAnimator;

        var previousController = johnAnimator.runtimeAnimatorController;
        johnAnimator.runtimeAnimatorController = newAnimatorController;
        
        Debug.Log("Animator: " + (previousController != null ? previousController.name : "None") + " has been replaced by Animator: " + newAnimatorController.name);
        
        initialized = true;
    }

    private void Update() {
        if (!brivatia.AppManagerSomerville.IsGameAndMainPlayerReady)
            return;
        
        if (!initialized) 
            Initialize();

        brivatia.SomervilleUtils.EnsureLegalDestroy(this, false);
    }

    private void LogWarning() {
        Debug.LogWarning("You're using a " + this + " component, this is just for AnimTest purposes. Don't use this in a proper build.");
    }
}
