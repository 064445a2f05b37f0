/*
 * Plays a stalker's long-range attack sounds in response to the attack's state changes, which it
 * subscribes to in Awake. PrepareAttack plays the buildup sound, Attacking plays the fire sound,
 * and Idle disables this component. Sounds play on an audio object for optionalAudioGameObject if
 * it is set, otherwise for this object. The object is registered in Start or on the first state
 * change, whichever comes first. OnDestroy stops both sounds, unregisters the object and
 * unsubscribes.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class StalkerLongRangeAttackAudio : MonoBehaviour
	{
		[Header("Config")]
		public StalkerLongRangeAttack stalkerLongRangeAttack;
		
		[Tooltip("Use this gameobject's transform for spatialising the sound")]
		public GameObject optionalAudioGameObject;
		
		[Header("Events")]
		public AK.Wwise.Event startBuildupEvent;
		public AK.Wwise.Event fireAttackEvent;

		private AudioObject audioObject;
		
		private SoundAsset buildupSoundAsset;
		private SoundAsset fireAttackSoundAsset;

		private ISoundInstance buildupSound;
		private ISoundInstance fireAttackSound;

		private void Awake()
		{
			// Because the handler is attached in Awake, a state change can arrive before Start,
			// which is why OnStateChanged can register the audio object itself.
			stalkerLongRangeAttack.stateChanged += OnStateChanged;
			
			buildupSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(startBuildupEvent);
			fireAttackSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(fireAttackEvent);
		}

		private void RegisterAudioObject()
		{
			// Unity's bool conversion makes an unassigned or destroyed optional object fall back
			// to this gameObject.
			audioObject = AudioObjectManager.Register(optionalAudioGameObject ? 
				optionalAudioGameObject : gameObject);
		}

		private void Start()
		{
			if (audioObject == null)
				RegisterAudioObject();
		}

		private void OnDestroy()
		{
			buildupSound?.Stop();
			fireAttackSound?.Stop();
			
			if (audioObject != null)
			{
				AudioObjectManager.Unregister(audioObject.gameObject);
				audioObject = null;
			}
			
			// Checked first because the attack component may already be destroyed when this one
			// is.
			if (stalkerLongRangeAttack)
				stalkerLongRangeAttack.stateChanged -= OnStateChanged;
		}

		private void OnStateChanged(StalkerLongRangeAttack.eState newState)
		{
			if (audioObject == null)
			{
				RegisterAudioObject();
				if (audioObject == null)
					return;
			}

			switch (newState)
			{
				case StalkerLongRangeAttack.eState.Idle:
					enabled = false;
					break;
				case StalkerLongRangeAttack.eState.PrepareAttack:
					enabled = true;
					// Overwrites any earlier buildup instance without stopping it, so OnDestroy
					// stops only the last one stored.
					buildupSound = SoundManager.PlaySound(buildupSoundAsset, audioObject.handleId);
					break;
				case StalkerLongRangeAttack.eState.Attacking:
					enabled = true;
					fireAttackSound = SoundManager.PlaySound(fireAttackSoundAsset, audioObject.handleId);
					break;
			}
		}
	}
}
