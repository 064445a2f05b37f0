/*
 * Pushes an InteractionAutoMover onto a CharacterItemInteraction01's autoMovers list while active,
 * optionally disabling that interaction's input for the same time. The target is resolved lazily
 * from targetInteractible in Update, OnEnable and OnDisable, and is switched on as soon as Update
 * finds it. In RepeatedForce style, Update alternates on for forceDuration and off for repeatEvery
 * minus forceDuration. In ContinuousForce style, Update never toggles, so the mover stays added
 * until the component is disabled.
 */
using UnityEngine;

namespace brivatia
{
public class InteractionExternalForce : MonoBehaviour {
    public enum eType {
        RepeatedForce,
        ContinuousForce,
    }
    
    [SerializeField]
    Object targetInteractible;
    public InteractionAutoMover autoMover;
    [ConditionalHide("style", (int)eType.RepeatedForce)] public float forceDuration = 0.2f;
    [ConditionalHide("style", (int)eType.RepeatedForce)] public float repeatEvery = 1f;

    [Space]
    [SerializeField] eType style;
    
    [SerializeField] bool disableInputWhileActive = false;
    
    CharacterItemInteraction01 interaction01;
    bool active = false;
    float timer;
    
    void Update() {
        // Until the target resolves, each frame retries and does nothing else.
        if (!interaction01) {
            interaction01 = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(targetInteractible);
            if (interaction01) {
                TurnOn();
            } else {
                return;
            }
        }
        switch (style) {
            case eType.RepeatedForce:
                // With forceDuration 0.2 and repeatEvery 1, the mover is on for 0.2 seconds and
                // then off for 0.8, giving one push per second. Both TurnOn and TurnOff zero the
                // timer so that each phase is timed from its own start.
                timer += Time.deltaTime;
                
                if (active) {
                    if (timer >= forceDuration) {
                        TurnOff();
                    }
                } else {
                    if (timer >= repeatEvery - forceDuration) {
                        TurnOn();
                    }
                }
                break;            
        }
    }

    void TurnOn() {
        interaction01.autoMovers.Add(autoMover);
        timer = 0f;
        active = true;
        if (disableInputWhileActive) {
            interaction01.IsDisabled = true;
        }
    }

    void TurnOff() {
        interaction01.autoMovers.Remove(autoMover);
        timer = 0f;
        active = false;
        if (disableInputWhileActive) {
            interaction01.IsDisabled = false;
        }
    }

    private void OnEnable() {
        if (!interaction01) {
            interaction01 = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(targetInteractible);
        }
        if (interaction01) {
            TurnOn();
        }
    }

    private void OnDisable() {
        if (!interaction01) {
            interaction01 = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteraction01>(targetInteractible);
        }
        if (interaction01) {
            TurnOff();
        }
    }
    
    /// <summary>
    /// Reset prefers an existing mover on this object or its children, and adds one only if none is
    /// found.
    /// </summary>
    void Reset() {
        if (!autoMover) {
            autoMover = GetComponentInChildren<InteractionAutoMover>();
        }
        if (!autoMover) {
            autoMover = gameObject.AddComponent<InteractionAutoMover>();
        }
    }
    
    void OnValidate() {
        if (!autoMover) {
            autoMover = GetComponentInChildren<InteractionAutoMover>();
        }
        // Keeps the off phase, repeatEvery minus forceDuration, from going negative.
        if (repeatEvery < forceDuration) {
            repeatEvery = forceDuration;
        }
    }
}
}
