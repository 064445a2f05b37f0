/*
 * Drives a flat ring of red charge centred on the player while the secondary charge input is held
 * inside zone. The ring's radius, Amplitude, grows each frame with the input value and waveSpeed,
 * and wraps to zero once it reaches maxWaveDiameter. Targets whose distance from the player falls
 * in the band just behind the ring front take the material chosen by the thresholds, while the
 * others revert. When the ring reaches either cube, both cubes leave the list and the door slides
 * open once. After that, both cubes show green every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace brivatia
{
	public class Fake2DRedWave : MonoBehaviour
	{

		[SerializeField] private float waveSpeed = 5f;

		[SerializeField] private RedChargeTarget_Dane rightCube;

		[SerializeField] private RedChargeTarget_Dane leftCube;

		[SerializeField] private List<RedChargeTarget_Dane> ContiguousConductingTargets = new List<RedChargeTarget_Dane>();

		[SerializeField] private Material faintRed;

		[SerializeField] private Material mediumRed;

		[SerializeField] private Material red;

		[SerializeField] private Material green;

		[SerializeField] private ZoneBase zone;

		private Material chargedMat;

		private Vector3 johnPos;

		/// <summary>
		/// Current ring radius in world units; it is reset only on wrap, not when the input is
		/// released, so the next press resumes from the same size.
		/// </summary>
		private float Amplitude;

		/// <summary>
		/// Receives the held charge value from the input read; it must be above zero for the ring
		/// to grow, and it scales the growth.
		/// </summary>
		private float wavelength;

		private const float mediumRedThreshold = 5f;

		private const float redThreshold = 10f;

		private float maxWaveDiameter = 15f;

		private bool doorIsOpen;

		[SerializeField] private Transform door;

		[SerializeField] private Transform newDoorTransform;

		private void Start()
		{
			chargedMat = faintRed;
		}

		private void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{

				// determine pressed (per frame)
				bool isPressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out this.wavelength, InputControllerSomerville.eTrigger.OnHeld);

				// get john's position
				johnPos = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;

				// if the charge input is pressed and the zone contains john, then conductive targets accumulate charge within a particular radius from john
				if (wavelength > 0f && zone.IsInside(johnPos))
				{
					SetAmplitude();
				}
				else 
				{
					// if the input ends, everything goes back to normal
					foreach (var target in ContiguousConductingTargets)
					{
						// The cubes are skipped so they keep their current material; the
						// non-short-circuit & evaluates both comparisons.
						if (!(target == rightCube) & !(target == leftCube))
							target.GetComponentInChildren<Renderer>().material = target.UnchargedMat;
					}
				}

				// Reapplied every frame so the cubes stay green after the door opens.
				if(doorIsOpen)
				{
					rightCube.GetComponentInChildren<Renderer>().material = green;
					leftCube.GetComponentInChildren<Renderer>().material = green;
				}	
			}
		}


		private void SetAmplitude()
		{
			if (Amplitude < maxWaveDiameter)
			{
				// Example: with an input value of 1 and waveSpeed 5 at 60 fps, each frame adds
				// about 0.083, so the ring reaches 15 in about three seconds.
				Amplitude += Time.deltaTime * wavelength * waveSpeed;
				SetChargedMat();
				UpdateWave();
			}
			else
			{
				Amplitude = 0f;
			}
		}

		private void SetChargedMat()
		{
			// Above 10 gives red, above 5 gives medium red, and anything else gives faint red.
			if (Amplitude > redThreshold)
			{
				chargedMat = red;
			}
			else if (Amplitude > mediumRedThreshold)
			{
				chargedMat = mediumRed;
			}
			else
			{
				chargedMat = faintRed;
			}
		}

		private void UpdateWave()
		{
			float radius = 1f;

			// update the activation/deactivation of the targets as the wave gets bigger
			for (int i = 0; i < ContiguousConductingTargets.Count; i++)
			{
				// A target is hit while Amplitude minus its distance lies strictly between 0.25
				// and 1.75. Example: a target 4 away lights up while Amplitude is between 4.25 and
				// 5.75.
				bool biggerThan = Amplitude - (ContiguousConductingTargets[i].transform.position - johnPos).magnitude > radius - 0.75f;
				bool smallerThan = Amplitude - (ContiguousConductingTargets[i].transform.position - johnPos).magnitude < radius + 0.75f;

				if (biggerThan & smallerThan)
				{

					if((ContiguousConductingTargets[i] == rightCube || ContiguousConductingTargets[i] == leftCube))
					{
						// Both cubes leave the list, so neither the wave nor the release branch
						// recolours them again.
						ContiguousConductingTargets.Remove(rightCube);
						ContiguousConductingTargets.Remove(leftCube);


						// The flag makes sure the door coroutine starts only once.
						if(!doorIsOpen)
						{
							StartCoroutine(OpenDoor());
							doorIsOpen = true;
						}
					}
					else
					{
						ContiguousConductingTargets[i].GetComponentInChildren<Renderer>().material = chargedMat;
					}
				}
				else
				{
					ContiguousConductingTargets[i].GetComponentInChildren<Renderer>().material = ContiguousConductingTargets[i].UnchargedMat;
				}
			}
		}

		private IEnumerator OpenDoor()
		{
			var origPos = door.position;
			const float timer = 1f;
			var elapsedTime = 0f;
			// Moves the door over one second, waiting for the end of each frame; the final
			// assignment snaps it exactly to the target position.
			while (elapsedTime < timer)
			{
				door.position = Vector3.Lerp(origPos, newDoorTransform.position, (elapsedTime / timer));
				elapsedTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			door.position = newDoorTransform.position;
		}
	}
}
