/*
 * Dissolves a set of renderers and raises a pool transform as dissolveValue climbs from 0 to 1 at
 * 1/dissolveTime per second. Below turningPoint, progress advances only while the active effect
 * runs, and the particles play. From turningPoint on, OnEndUpdate keeps advancing it unaided and
 * turns off the toRemove colliders once. At 1 it sets the final material and disables the
 * component.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetDissolveSediment : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private ParticleSystem particles;
		[SerializeField] private float dissolveTime = 2f;
		[Range(0, 1),SerializeField] private float turningPoint = 0.8f;
		[SerializeField] private Renderer[] toDissolve;
		[SerializeField] private Material matToDissolve;
		[SerializeField] private Material dissolvedMat;
		[SerializeField] private Vector3 poolOffset = new Vector3(0, 0.25f, 0);

		[SerializeField] private Collider[] toRemove;
		[SerializeField] private Transform pool;

		private Vector3 startPoolPos;
		private float dissolveValue;
		private bool playingFX;
		private bool removedColliders;

		#endregion

		private void Start()
		{
			startPoolPos = pool.localPosition;
		}

		#region Protected Methods
		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			dissolveValue += (deltaTime / dissolveTime);
			Dissolve();
			// Particles are started only before the turning point; past it they are stopped for
			// good.
			if(!playingFX && dissolveValue < turningPoint)
			{
				particles.Play();
				playingFX = true;
			}
		}

		protected override void OnStopActiveEffect (bool stillInZone) 
		{
			if(playingFX)
			{
				particles.Stop();
				playingFX = false;
			}
		}

		protected override void OnEndUpdate(float deltaTime) 
		{
			if(dissolveValue >= turningPoint)
			{
				if(playingFX)
				{
					particles.Stop();
					playingFX = false;
				}	
				if(!removedColliders)
				{
					foreach(var col in toRemove)
					{
						col.enabled = false;
					}	
					removedColliders = true;
				}
				dissolveValue += deltaTime / dissolveTime;
				Dissolve();
				if(dissolveValue >= 1)
				{
					foreach(var mesh in toDissolve)
					{
						mesh.material = dissolvedMat;
					}
					enabled = false;
				}	
			}
		}
		#endregion

		private void Dissolve()
		{
			foreach(var mesh in toDissolve)
				mesh.material.Lerp(matToDissolve, dissolvedMat, 1 - (1 - dissolveValue) * (1 - dissolveValue) * (1 - dissolveValue));
			pool.localPosition = startPoolPos + (poolOffset * dissolveValue);
		}
	}
}
