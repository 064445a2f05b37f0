/*
 * Once the system is at its maxParticles cap, kills the particle with the least remaining lifetime
 * each frame, freeing a slot for new emission.
 */
using UnityEngine;

public class ParticleKiller : MonoBehaviour
{
	ParticleSystem ps;
	/// <summary>
	/// GetParticles fills at most the array length, so the kill step only triggers when
	/// maxParticles is 1000 or less.
	/// </summary>
	ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[1000];
	ParticleSystem.MainModule mm;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
		mm = ps.main;
	}

	void LateUpdate()
	{
		if (ps == null)
		{
			// Without a ParticleSystem the component switches itself off.
			enabled = false;
			return;
		}

		int numParticlesAlive = ps.GetParticles(_particles);
		if (numParticlesAlive == mm.maxParticles)
		{
			var oldestParticleIndex = 0;
			var lowestLifetime = _particles[0].remainingLifetime;
			for (var i = 0; i < numParticlesAlive; i++)
			{
				if (_particles[i].remainingLifetime < lowestLifetime)
				{
					lowestLifetime = _particles[i].remainingLifetime;
					oldestParticleIndex = i;
				}
			}
			// Zero remaining lifetime makes the system remove that particle on its next update.
			_particles[oldestParticleIndex].remainingLifetime = 0;
			ps.SetParticles(_particles, numParticlesAlive);
		}
	}
}
