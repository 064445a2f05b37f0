/*
 * Switches the assigned particle system's emission rate over time between an active rate while
 * this component is enabled and a deactive rate while it is disabled.
 */
using brivatia;
using UnityEngine;

public class ParticleSystemEnabler : MonoBehaviour
{
	public ParticleSystem particleSystem;
	/// <summary>
	/// -1 marks the active rate as not yet captured; OnValidate then copies the system's current
	/// constant rate into it.
	/// </summary>
	public float emissionRateActive = -1f;
	public float emissionRateDeactive;

	void OnValidate()
	{
		if (!UnityUtils.CanValidateObjectNow(gameObject))
		{
			return;
		}
		
		if (emissionRateActive == -1f)
		{
			emissionRateActive = particleSystem.emission.rateOverTime.constant;
		}
	}
	
	void OnEnable()
	{
		if (particleSystem != null)
		{
			var emissionModule = particleSystem.emission;
			// Assigning a float sets a constant curve; the module struct writes straight through
			// to the system.
			emissionModule.rateOverTime = emissionRateActive;
		}
	}
	
	void OnDisable()
	{
		if (particleSystem != null)
		{
			var emissionModule = particleSystem.emission;
			emissionModule.rateOverTime = emissionRateDeactive;
		}
	}
}
