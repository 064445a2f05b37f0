/*
 * Starts a sound when a sampled value crosses into a threshold region and stops it when the value
 * crosses back out, tracking the instance it started. Update needs each new sample in turn,
 * because crossings are judged against the previous one. A sound that finishes on its own counts
 * as not playing.
 */
using UnityEngine;

namespace brivatia
{
	[System.Serializable]
	public class ThresholdSoundPlaybackWrapper
	{
		public AudioThresholdCompareType comparison;
		public float threshold;
		public Brivatia.SoundAsset soundAsset;
		public bool absoluteValue;

		public Brivatia.AudioObjectHandle audioObjectHandle { get; set; }
		public Brivatia.ISoundInstance soundInstance { get; private set; }
		public bool isPlaying => soundInstance != null && !soundInstance.isFinished;
		public float previousValue { get; private set; }
		
		public void Update(float value)
		{
			float comparisonValue = absoluteValue ? Mathf.Abs(value) : value;

			// A start crossing while the sound is playing is ignored, and a stop crossing applies
			// only to a playing sound. If the sound ended early, it plays again only at the next
			// start crossing.
			if (!isPlaying && AudioThresholdComparison.ShouldStart(comparison, comparisonValue, threshold, previousValue))
			{
				soundInstance = Brivatia.SoundManager.PlaySound(soundAsset, audioObjectHandle);
			}
			else if (isPlaying && AudioThresholdComparison.ShouldStop(comparison, comparisonValue, threshold, previousValue))
			{
				StopPlayback();
			}

			previousValue = comparisonValue;
		}

		public void StopPlayback()
		{
			// Nulling the instance makes isPlaying report false straight away.
			soundInstance?.Stop();
			soundInstance = null;
		}
	}
}
