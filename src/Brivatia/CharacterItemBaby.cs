/*
 * Rocks a held baby from a stick axis and counts full swings to quiet it. Each frame while in use,
 * the secondary horizontal input offsets and tilts the pivot relative to its starting pose. A
 * swing is counted only as a move past the right threshold followed by one past the left
 * threshold.
 */
using UnityEngine;

namespace brivatia
{
public class CharacterItemBaby : CharacterItemBase {
    
    [Header("Baby")]
    [SerializeField] Transform pivot;
    
    [Header("Baby movement")]
    [SerializeField] float zAmplitude = 0.15f;
    [SerializeField] float yawAmplitude = 10f;
    [SerializeField] float pitchAmplitude = 10f;

    [Header("Comforting Baby")]
    [SerializeField] int numberOfTimeToBalance = 5;
    
    /// <summary>
    /// Captured once in OnInitialise, so every frame's offset is applied to the authored pivot
    /// position and doesn't accumulate.
    /// </summary>
    Vector3 basePos;

    public bool babyIsNowQuiet = false;

    int timeBalanced = 0;
    bool doneRight = false;
    bool used = false;
    
    public override void OnInitialise(EntityComponentItemController _owner) {
        base.OnInitialise(_owner);
        
        basePos = pivot.localPosition;
    }

    public override void OnUseStart() {
        base.OnUseStart();
        used = true;
    }

    public override void OnUseEnd(bool isOwned) {
        base.OnUseEnd(isOwned);
        used = false;
    }

    public override void OnUpdate(float elapsed) {
        base.OnUpdate(elapsed);
        
        if (!used) {
            return;
        }
        
        var input = AppManagerSomerville.singleton.inputControllerManager.currentInputController;
        float _val = 0f;
        input.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out _val, InputControllerSomerville.eTrigger.OnHeld);
        _val = Mathf.Clamp(_val, -1f, 1f);
        // After clamping, the flipped value stays in -1..1; for example, a stick value of 0.8
        // becomes -0.8, which moves the pivot 0.12 back with the default zAmplitude of 0.15.
        _val *= -1f;
        
        pivot.localPosition = basePos + Vector3.forward * _val * zAmplitude;
        pivot.localEulerAngles = new Vector3(_val * yawAmplitude, _val * pitchAmplitude, 0f); 
        
        // doneRight arms the counter past +0.6, and only a later drop below -0.6 counts. With the
        // default of 5, five full right-then-left swings set babyIsNowQuiet, and jitter between
        // -0.6 and 0.6 counts nothing.
        if (_val > 0.6f) {
            if (!doneRight) {
                doneRight = true;
            }
        } else if (_val < -0.6f) {
            if (doneRight) {
                doneRight = false;
                timeBalanced++;

                if (timeBalanced >= numberOfTimeToBalance) {
                    babyIsNowQuiet = true;
                }
            }
        }
    }
}
}
