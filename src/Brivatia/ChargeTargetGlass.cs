/*
 * Shatters the glass once resonance triggers: the renderer and collider turn off, and a particle
 * burst plays, rotated to match the player. Afterwards, both resonance and idle frames advance a
 * timer. When the timer nears the particle system's duration, the particles pause and the
 * component disables itself.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetGlass : RedChargeTarget
	{
		[SerializeField] private Renderer rend;
		[SerializeField] private Collider col;
		[SerializeField] private ParticleSystem shatterParticles;

		private float shatterDuration;
		private float particleLifeTime;
		private bool broken;
		
		public override void OnSpawned(bool hidden)
		{
			base.OnSpawned(hidden);
			// Read at spawn and used as the time limit in ParticleLife.
			shatterDuration = shatterParticles.main.duration;
		}

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			if (broken)
			{
				ParticleLife(deltaTime);
			}
			else
			{
				Shatter();
			}
		}

		protected override void NoVibrations(bool stillInZone, float deltaTime)
		{
			if(broken)
			{
				ParticleLife(deltaTime);
			}
		}

		private void ParticleLife(float deltaTime)
		{
			particleLifeTime += deltaTime;
			// Subtracting deltaTime pauses on the frame before the accumulated time would pass the
			// duration.
			if(particleLifeTime >= shatterDuration-deltaTime)
			{
				shatterParticles.Pause();
				enabled = false;
			}
		}

		public void Shatter()
		{
			broken = true;
			rend.enabled = false;
			col.enabled = false;
			shatterParticles.transform.rotation = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.rotation;
			shatterParticles.Play();
		}

		private void OnValidate()
		{
			if (!rend)
				rend = GetComponent<Renderer>();
			if (!col)
				col = GetComponent<Collider>();
		}
	}

}
