/*
 * Plays a list of power states one per tick, showing each one through a material swap on a
 * MaterialMask and a ChargeLight. Play applies the first entry at once, Update advances after each
 * tickDuration, and the sequence ends by resetting to None. Stop does the same reset early.
 */
using UnityEngine;

namespace brivatia
{
	public class PowerSequencePrototype : MonoBehaviour
	{
		public enum Power
		{
			None,
			BlueCharge,
			RedCharge,
			RedBurst,
			PurpleCharge,
		}

		[Space]
		[SerializeField] private MaterialMask chargeRenderer;
		[SerializeField] private Material blueMat;
		[SerializeField] private Material redMat;
		[SerializeField] private Material purpleMat;
		[SerializeField] private ParticleSystem redBurstFX;
		public ChargeLight chargeLight;
		[Space]
		public Power[] powerSequence;
		public float tickDuration = .2f;
		[Space]
		public bool playOnEnabled;

		ParticleSystem _redBurstFX;
		float timer;
		int index;
		bool playing;

		void OnEnable()
		{
			// The burst effect is created once under the charge light and kept, so re-enabling
			// doesn't duplicate it.
			if (!_redBurstFX && chargeLight)
			{
				_redBurstFX = Instantiate(redBurstFX, chargeLight.transform);
				_redBurstFX.transform.localPosition = Vector3.zero;
			}

			if (playOnEnabled)
				Play();
		}

		void Update()
		{
			if (playing)
			{
				timer += Time.deltaTime;
				// The timer restarts from zero rather than subtracting tickDuration, so each step
				// lasts at least one tick plus part of a frame. For example, with three entries at
				// 0.2s, entry 1 shows after 0.2s, entry 2 after 0.4s, and None after about 0.6s.
				if (timer > tickDuration)
				{
					timer = 0;
					index++;
					if (index >= powerSequence.Length)
					{
						playing = false;
						SetPower(Power.None);
						return;
					}

					SetPower(powerSequence[index]);
				}
			}
		}

		void SetPower(Power power)
		{
			switch (power)
			{
				case Power.None:
					chargeRenderer.ResetMaterials();
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.None);
					break;
				case Power.BlueCharge:
					chargeRenderer.SetMaterials(blueMat);
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Blue);
					break;
				case Power.RedCharge:
					chargeRenderer.SetMaterials(redMat);
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Red);
					break;
				// RedBurst looks like RedCharge and also plays the burst effect.
				case Power.RedBurst:
					chargeRenderer.SetMaterials(redMat);
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Red);
					_redBurstFX.Play();
					break;
				case Power.PurpleCharge:
					chargeRenderer.SetMaterials(purpleMat);
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Purple);
					break;

			}
		}


		public void Play()
		{
			index = 0;
			timer = 0;
			playing = true;
			// An empty sequence shows None and stops after the first tick.
			SetPower(powerSequence.Length > 0 ? powerSequence[0] : Power.None);
		}
		public void Stop()
		{
			playing = false;
			SetPower(Power.None);
		}

		public bool IsPlaying() => playing;
	}
}
