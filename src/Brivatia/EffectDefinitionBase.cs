/*
 * Base for effects that start or stop one or more particle systems from a wanted flag supplied by
 * IsWantedActive, which subclasses override. Update forwards the frame time to OnUpdate. OnUpdate
 * acts only on the first frame and whenever the flag flips, then records the new state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace brivatia
{
	public class EffectDefinitionBase : MonoBehaviour
	{
        [Header("Single Particle System under control?")]
		public ParticleSystem particleSystem;
		
        [Header("Or multiple Particle Systems under the same control?")]
		public List<ParticleSystem> particleSystems;
		
		protected float currentTimeActive;
		protected float currentTimeInactive;
		bool firstRun = true;

		[Header("Any colour options required?")]
		public bool setMainColour;
		[ConditionalHide(nameof(setMainColour), ConditionalHideAttribute.Comparer.NotEqual, 0)]
		public Color mainColour = Color.white;
		public bool setEmissiveColour;
		[ConditionalHide(nameof(setEmissiveColour), ConditionalHideAttribute.Comparer.NotEqual, 0)]
		public Color emissiveColour = Color.white;

        const string MainColorParameter = "_MainColor";
        const string EmissiveColorParameter = "_EmisColor";

        bool hasBeenstarted = false;
        /// <summary>
        /// Defaults to always wanted; subclasses narrow this.
        /// </summary>
        public virtual bool IsWantedActive()
		{
			return true;
		}

		public void Update()
		{
			float elapsedTime = Time.deltaTime;
			OnUpdate(elapsedTime);
		}

		public virtual void OnUpdate(float elapsed) 
		{
			// Example: if the flag is false on the first frame, every system is stopped; later
			// frames return early until IsWantedActive turns true.
			bool isWanted = AppManagerSomerville.IsGameReady && IsWantedActive();
			if (!firstRun && hasBeenstarted == isWanted) {
				return;
			}

			UpdateParticleSystem(particleSystem, isWanted);

			for (int i = 0; i < particleSystems.Count; ++i)
			{
				UpdateParticleSystem(particleSystems[i], isWanted);
			}

			firstRun = false;
			hasBeenstarted = isWanted;
		}

		public void UpdateParticleSystem(ParticleSystem particleSystem, bool isWanted)
		{
			if (particleSystem)
			{
				if (!isWanted)
				{
					particleSystem.Stop();
				}
				else
				{
					particleSystem.Play();
				}

				// Global shader colours reach every material reading these properties, and they
				// are set again each time a system starts.
				if (isWanted) {
					if (setMainColour) {
                        Shader.SetGlobalColor(MainColorParameter, mainColour);
					}

					if (setEmissiveColour) {
                        Shader.SetGlobalColor(EmissiveColorParameter, emissiveColour);
					}
				}
			}
		}
	}
}
