/*
 * Fades a UI target along an AnimationCurve by moving a timer toward a target time in unscaled
 * seconds. Subclasses find their target in GetTarget and apply each curve value in SetFadeValue.
 * The curve is sampled at timer divided by the internal fade time. Awake calls GetTarget first,
 * then applies the starting value.
 */
using UnityEngine;

public abstract class UIFaderBase : MonoBehaviour
{
    public AnimationCurve _fadeCurve;
	public float _fadeTime;
	public float _fadeTimer;
	public float _fadeTargetTime;
	protected float _internalFadeTime;

	protected abstract void GetTarget();
	
	protected abstract void SetFadeValue (float fadeValue);
	
	void Awake ()
	{
		GetTarget();
		
		_internalFadeTime = _fadeTime;
		SetFadeValue(_fadeCurve.Evaluate(_fadeTimer / _internalFadeTime));
	}
	
	public void SetFadeTarget (float fadeTarget)
	{
		// Rescaling keeps the same fraction of the fade; for example, a timer of 1 on a 2 s fade
		// becomes 2 on a 4 s fade.
		_fadeTimer = (_fadeTimer / _internalFadeTime) * _fadeTime;		
		_internalFadeTime = _fadeTime;
		
		// fadeTarget is a fraction of the fade, so 1 means the end of the curve and 0 its start.
		_fadeTargetTime = fadeTarget * _internalFadeTime;
	}
	
	public void SetFadeTarget (float fadeTarget, float overrideFadeTime )
	{
		_fadeTimer = (_fadeTimer / _internalFadeTime) * overrideFadeTime;		
		_internalFadeTime = overrideFadeTime;
		
		_fadeTargetTime = fadeTarget * _internalFadeTime;
	}
	
	void Update ()
	{		
		// Exact float equality is reached because Max and Min clamp the timer onto the target.
		if(_fadeTimer != _fadeTargetTime)
		{	
			if(_fadeTimer > _fadeTargetTime)
			{
				// Unscaled time keeps fades running while Time.timeScale is 0.
				_fadeTimer = Mathf.Max(_fadeTimer - Time.unscaledDeltaTime, _fadeTargetTime); 
			}
			else
			{
				_fadeTimer = Mathf.Min(_fadeTimer + Time.unscaledDeltaTime, _fadeTargetTime);
			}
	
			SetFadeValue(_fadeCurve.Evaluate(_fadeTimer / (_internalFadeTime)));
		}
	}
	
	/// <summary>
	/// Only the timer moves; the target is unchanged, so the next Update fades on from here.
	/// </summary>
	protected void ResetInternalTimer(float resetTime)
	{
		_fadeTimer = resetTime;
	}
	
	public bool IsFading ()
	{
		return _fadeTimer != _fadeTargetTime;
	}

	public bool IsFadingDown ()
	{
		return _fadeTargetTime < _fadeTimer;
	}

	public bool IsFadingUp ()
	{
		return _fadeTargetTime > _fadeTimer;
	}
}
