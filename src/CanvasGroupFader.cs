/*
 * Maps a fade value onto the required CanvasGroup: alpha follows it, input works only at full
 * opacity, and raycasts are blocked above zero.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupFader : UIFaderBase
{
    private CanvasGroup _target;

    protected override void GetTarget()
    {
        _target = GetComponent<CanvasGroup>();
    }

    protected override void SetFadeValue(float fadeValue)
    {
        _target.alpha = fadeValue;
        _target.interactable = fadeValue >= 1f;
        _target.blocksRaycasts = fadeValue > 0f;
    }
}
