/*
 * Acts as the single owner of in-game prompts and updates them every LateUpdate. It calls each
 * prompt's OnUpdate, removes prompts that are finished or destroyed, and takes the last displayed
 * prompt in list order as the one that gets the 2D icon. The icon is positioned by projecting the
 * prompt's world point to the screen and then into the canvas. Its sprite is chosen by prompt type
 * and, once a save is loaded, by the saved controls scheme. Prompts join through Register,
 * SpawnInGamePrompt or CreateInteractionPrompt; the static calls do nothing until Start has set
 * the instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InGamePromptManager : MonoBehaviour
{
    [Header("Grab-Pull-Rotate-UseBlue-UseRed-UsePurple-UseRedBurst")]
    public List<InGamePromptBase> gamePromptPrefabs;

    private List<InGamePromptBase> activePrompts = new List<InGamePromptBase>();

    /// <summary>
    /// Set in Start; before that the static methods return false or null.
    /// </summary>
    private static InGamePromptManager _instance = null;

    [Header("PlaceHolder prompt sprites Interact-Climb-UseBlue-UseRed-UsePurple-Move")]
    public List<Sprite> promptSprites;
    
    [NonReorderable]
    public List<PromptsSpriteSet> promptSpriteSets;

    private Sprite GetInGamePromptIcon(ePromptType promptType)
    {
        if (AppManagerSomerville.singleton.platformManager.GetSaveManager().HasSaveLoaded())
        {
            // Example: a scheme value of 2 gives set 1; a value of 0 gives -1, which, like any
            // out-of-range index, falls back to set 0.
            int controlsSchemeIndex = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetControlsSchemeValue() - 1;
            if (controlsSchemeIndex < 0 || controlsSchemeIndex >= promptSpriteSets.Count)
            {
                controlsSchemeIndex = 0;
            }

            // None (0) maps to -1 and yields a null sprite; Interact maps to 0.
            int promptListIndex = ((int)(promptType)) - 1;
            if (promptListIndex >= 0 && promptListIndex < promptSpriteSets[controlsSchemeIndex].promptSprites.Count)
            {
                return promptSpriteSets[controlsSchemeIndex].promptSprites[promptListIndex];
            }
        }
        else
        {
            int promptListIndex = ((int)(promptType)) - 1;
            if (promptListIndex >= 0 && promptListIndex < promptSprites.Count)
            {
                return promptSprites[promptListIndex];
            }
        }
        return null;

    }

    public enum eGamePrompt
    {
        None = 0,
        ErikInteractToGrab,     //E-Grab
        ErikMoveToPull,         //Move-Pull
        RotateToOperate,
        ChargeWithBluePower,
        ChargeWithRedPower,
        ChargeWithPurplePower,
        ChargeWithRedBurstPower,
    }

    public enum ePromptType
    {
        None = 0,
        Interact,    
        Climb,
        BlueCharge,
        RedCharge,
        PurpleCharge,
        Move,
    }

    public UnityEngine.UI.Image testIconImage;

    public RectTransform prompt2dRect;
    public Canvas canvas;

    private void Start()
    {
        _instance = this;
    }

    public static bool Register(InGamePromptBase prompt)
    {
        if (!_instance)
        {
            return false;
        }

        // Duplicates are ignored, and true is returned whether or not the prompt was already
        // present.
        if (!_instance.activePrompts.Contains(prompt))
        {
            _instance.activePrompts.Add(prompt);
        }

        return true;
    }

    private void LateUpdate()
    {
        float elapsed = Time.deltaTime;

        // Indices are collected and removed after the loop so the loop's indices stay valid.
        List<int> itemsToRemove = new List<int>();

        InGamePromptBase currentPrompt = null;

        for (int i = 0; i < activePrompts.Count; i++)
        {
            if (activePrompts[i])
            {
                // OnUpdate runs before the IsFinished check, so a prompt that finishes this frame
                // is removed in this same pass.
                activePrompts[i].OnUpdate(elapsed);

                if (activePrompts[i].IsFinished)
                {
                    itemsToRemove.Add(i);
                }
                else
                {
                    if(activePrompts[i].IsDisplayed())
                    {
                        // A later displayed prompt overrides an earlier one, so the last in the
                        // list wins.
                        currentPrompt = activePrompts[i];
                    }
                }
            }
            else
            {
                // Destroyed Unity objects test as false and are dropped here.
                itemsToRemove.Add(i);
            }
        }

        for (int i = 0; i < itemsToRemove.Count; i++)
        {
            // The indices were gathered in ascending order, so removing from the highest first
            // keeps the lower ones valid; [1,3] removes 3 and then 1.
            int indexOfItem = itemsToRemove.Count - i - 1;
            activePrompts.RemoveAt(itemsToRemove[indexOfItem]);
        }

        if (prompt2dRect && canvas)
        {
            Vector3 worldPosition = Vector3.zero;
            bool shouldBeActive = false;
            if (currentPrompt && currentPrompt.UsesIcon(ref worldPosition))
            {
                shouldBeActive = true;
            }

            // The canvas is hidden when no prompt is displayed or the winning prompt's icon style
            // is None.
            Utils.EnsureActive(canvas.gameObject, shouldBeActive);

            if (shouldBeActive)
            {
                if (testIconImage)
                {
                    Sprite icon = GetInGamePromptIcon(currentPrompt.__iconStyle);
                    testIconImage.sprite = icon;
                }

                prompt2dRect.position = WorldToUISpace(canvas, worldPosition);
            }
        }
    }

    /// <summary>
    /// Projects through Camera.main, maps the screen point into the canvas rect using the canvas
    /// camera, and returns that local point as a world position suitable for
    /// RectTransform.position.
    /// </summary>
    public Vector3 WorldToUISpace(Canvas parentCanvas, Vector3 worldPos)
    {
        //Convert the world for screen point so that it can be used with ScreenPointToLocalPointInRectangle function
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPos);
        Vector2 movePos;

        //Convert the screenpoint to ui rectangle local point

        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, screenPoint, parentCanvas.worldCamera, out movePos);

        //Convert the local point to world point
        return parentCanvas.transform.TransformPoint(movePos);
    }

    public static bool AnyPromptsActive()
    {
        if (_instance)
        {
            for (int i = 0; i < _instance.activePrompts.Count; i++)
            {
                // Counts only displayed prompts, so an active prompt hidden by pause or fade does
                // not count.
                if (_instance.activePrompts[i].IsDisplayed())
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static T SpawnInGamePrompt<T>(T prefab) where T : InGamePromptBase
    {
        if (!_instance)
        {
            return null;
        }

        T newPrompt = GameObject.Instantiate<T>(prefab);

        // Added directly; OnSpawned then marks the prompt registered, so its own Update won't
        // register it a second time.
        _instance.activePrompts.Add(newPrompt);
        newPrompt.OnSpawned();
        return newPrompt;
    }

    public static bool CreateInteractionPrompt(InGamePromptManager.eGamePrompt prompt, CharacterItemInteractionBase interaction)
    {
        if (_instance)
        {
            // Example: ErikInteractToGrab (1) maps to prefab 0; None maps to -1 and returns false.
            int index = ((int)prompt) - 1;
            if (index >= 0 && index < _instance.gamePromptPrefabs.Count)
            {
                if (_instance.gamePromptPrefabs[index])
                {
                    InGamePromptBase newPrompt = InGamePromptManager.SpawnInGamePrompt<InGamePromptBase>(_instance.gamePromptPrefabs[index]);

                    newPrompt.transform.position = interaction.OurPosition;
                    // The prompt resolves this into its interaction on its next OnUpdate.
                    newPrompt.interaction = interaction;
                }
                // Returns true for any index in range, even when that slot is empty and nothing
                // spawns.
                return true;
            }
        }
        return false;
    }
}
