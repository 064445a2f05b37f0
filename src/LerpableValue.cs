/*
 * A float that moves each frame from currentValue toward a target, at separate rising and falling
 * rates in units per second; subclasses replace the stepping by overriding OnUpdate. Setting
 * TargetValue while the matching rate is zero jumps at once. Start records the starting value so
 * ResetValue() can restore it.
 */
using UnityEngine;

public class LerpableValue : MonoBehaviour
{
	public string debugName;
	public float currentValue;
    
	[Header("Set a value of 0 to make change immediate")]
	public float changeUpRate = 1.0f;
	public float changeDownRate = 1.0f;

    [SerializeField] 
    float targetValue;
    
	public virtual float TargetValue
	{
		get
		{
			return targetValue;
		}
		set
		{
			targetValue = value;
			// Example: current 2, target set to 5 with changeUpRate 0 gives 5 at once; with
			// changeUpRate 2, OnUpdate climbs 2 per second and arrives after 1.5 s.
			if (targetValue > currentValue && changeUpRate == 0.0f)
			{
				currentValue = targetValue;
			}
			else if (targetValue < currentValue && changeDownRate == 0.0f)
			{
				currentValue = targetValue;
			}
		}
	}

	public bool disableTimeScaling;
	float initialValue;
	
	void Start()
	{
		initialValue = currentValue;
	}
	
	void Update()
	{
        // Unscaled time keeps the value moving while Time.timeScale is 0.
        var elapsed = disableTimeScaling ? Time.unscaledDeltaTime : Time.deltaTime;
        OnUpdate(elapsed);
	}
    
    protected virtual void OnUpdate(float elapsed)
    {
        if (currentValue > targetValue)
        {
            // MoveTowards stops exactly on the target, so the value never overshoots.
            currentValue = changeDownRate == 0.0f ? targetValue : Mathf.MoveTowards(currentValue, targetValue, elapsed * changeDownRate);
        }
        else
        {
            currentValue = changeUpRate == 0.0f ? targetValue : Mathf.MoveTowards(currentValue, targetValue, elapsed * changeUpRate);
        }
    }
	
	public void ResetValue(float value)
	{
		// The setter runs first, then currentValue takes the same value, so no transition follows.
		currentValue = TargetValue = value;
	}
	
	public void ResetValue()
	{
		currentValue = TargetValue = initialValue;
	}
}
