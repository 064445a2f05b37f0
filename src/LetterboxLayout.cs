/*
 * Sizes four letterbox bars on a Canvas from the _letterbox rect's sizeDelta. The top and bottom
 * bars each take half the vertical inset plus their own overlap. The left and right bars each take
 * half the horizontal inset. Bars are resized one frame after Awake and again whenever the canvas
 * rect changes size.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Canvas))]
public class LetterboxLayout : UIBehaviour
{
    public RectTransform _topBar;
    public RectTransform _bottomBar;
    public RectTransform _letterbox;
    RectTransform _parentCanvas;
   
    public RectTransform _leftBar;
    public RectTransform _rightBar;
    
    public float _barOverlapTop;
    public float _barOverlapBottom;
  
    protected override void Awake()
    {
        _parentCanvas = transform as RectTransform;
        
        // The coroutine waits one frame, so the first sizes are read after that frame's layout
        // rather than during Awake.
        StartCoroutine(ResizeBarsDelayed());
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // This callback can fire before Awake, which is why ResizeBars fetches the RectTransform
        // itself if it is still null.
        ResizeBars();
    }

    IEnumerator ResizeBarsDelayed()
    {
        yield return null;
        ResizeBars();
    }

    void ResizeBars()
    {
        if (_parentCanvas == null)
        {
            _parentCanvas = transform as RectTransform;
        }
        
        // Example: a sizeDelta.y of -100 with an overlap of 4 gives a bar height of 4 + 50 = 54;
        // Abs makes the sign of sizeDelta irrelevant.
        _topBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _barOverlapTop + Mathf.Abs(_letterbox.sizeDelta.y) * 0.5f);
        _bottomBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _barOverlapBottom + Mathf.Abs(_letterbox.sizeDelta.y) * 0.5f);
        
        _leftBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(_letterbox.sizeDelta.x) * 0.5f);
        _rightBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(_letterbox.sizeDelta.x) * 0.5f);
    }
}
