using Brivatia;
using System.Collections;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// CollisionAudio allows an item to play back sound when it is collided with. 
	/// </summary>
	public class CollisionAudio : MonoBehaviour
	{
		[Header("Filtering")]
		[Tooltip("A list of colliders on this object that should play these collision sounds if they collide with something. If left empty, any collider on this object will play sounds")]
		public Collider[] allowedColliders;

		[Tooltip("Should this collision audio ignore collisions with character controllers, which are used by the player and other humanoid entities?")]
		public bool ignoreCharacterControllerCollisions; 

		[Header("Collision Setup")]
		//store the audio events to post when the object either collides with something, or generates a sliding sound
		public AK.Wwise.Event collisionEvent;
		public AK.Wwise.RTPC collisionSpeedParameter;

		[Header("Scrape Setup")]
		public AK.Wwise.Event scrapeEvent;
		public AK.Wwise.RTPC scrapeSpeedRtpc;

		[Header("Roll Setup")]
		public AK.Wwise.Event rollEvent;
		public AK.Wwise.RTPC rollSpeedRtpc;

		[Header("Surface Materials")]
		[Tooltip("Should the collider hit be queried for surface material? Disabled by default as it can be performance intensive, so only use it where needed")]
		public bool useSurfaceMaterials;
		[Tooltip("Surface to use if there is no surface material on the collider hit.")]
		public AK.Wwise.Switch defaultSurfaceSwitch;
		
		private AudioObject audioObject;

		private SoundAsset dynamicCollisionEventAsset;
		
		private Rigidbody body;

		[Tooltip("Delay playing sounds from this object by this many seconds. Prevents spawn clangs.")]
		[Min(0)] public float initDelay = 0.25f;
		[Min(0)] public float collisionSpeedThreshold = 0.5f;
		
		private ThresholdSoundPlaybackWrapper scrapePlaybackWrapper;
		[Min(0)] public float scrapeSpeedThreshold = 0.1f;

		[Min(0)]
		[Tooltip("Rolls are triggered when a contact point is not moving but the body is. Rolls will only be triggered when the contact's speed is below this value")]
		public float rollContactMaxSpeed = 0.1f;
		private ThresholdSoundPlaybackWrapper rollPlaybackWrapper;
		[Min(0)] public float rollAngularSpeedThreshold = 0.1f;

		/// <summary>
		/// Setup audio objects and component bindings for playing collision audio
		/// </summary>
		private void Start()
		{
			//setup the audio game object to represent this game object
			audioObject = AudioObjectManager.Register(gameObject);
			
			//create the dynamic sound asset for the collision event, so we can fire it on demand
			dynamicCollisionEventAsset = SoundAssetUtils.CreateDynamicSoundAsset(collisionEvent);
			
			//get this component's rigidbody for evaluating velocity at rolling/sliding points
			body = GetComponent<Rigidbody>();

			scrapePlaybackWrapper = new ThresholdSoundPlaybackWrapper {
				comparison = AudioThresholdCompareType.GreaterThan,
				audioObjectHandle = audioObject.handleId,
				threshold = scrapeSpeedThreshold,
				absoluteValue = false,
				soundAsset = SoundAssetUtils.CreateDynamicSoundAsset(scrapeEvent),
			};
			
			rollPlaybackWrapper = new ThresholdSoundPlaybackWrapper {
				comparison = AudioThresholdCompareType.GreaterThan,
				audioObjectHandle = audioObject.handleId,
				threshold = rollAngularSpeedThreshold,
				absoluteValue = false,
				soundAsset = SoundAssetUtils.CreateDynamicSoundAsset(rollEvent),
			};

			StartCoroutine(DelayedInit());
		}

		private bool isAllowedToPlay = false;

		/// <summary>
		/// Sounds stay muted for initDelay seconds after Start so contacts at spawn make no noise.
		/// </summary>
		private IEnumerator DelayedInit()
		{
			yield return new WaitForSeconds(initDelay);
			isAllowedToPlay = true;
		}

		private void OnDestroy()
		{
			StopAllCoroutines();
			AudioObjectManager.Unregister(gameObject);
			audioObject = null;
		}

		/// <summary>
		/// Determine whether we should process a collider as the other used in a collision
		/// </summary>
		/// <param name="collider"></param>
		/// <returns></returns>
		private bool ShouldAllowOtherCollider(Collider collider)
		{
			//check whether we're ignoring character controller collisions
			if (ignoreCharacterControllerCollisions && collider is CharacterController)
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Determine whether we process a collider as the this behaviour's collider
		/// </summary>
		/// <param name="collider"></param>
		/// <returns></returns>
		private bool ShouldAllowThisCollider(Collider collider)
		{
			//check whether we're using allowed colliders to restrict which ones we check for collisions on
			if (allowedColliders == null || allowedColliders.Length == 0)
				return true;

			for (int i = 0, count=allowedColliders.Length; i < count; i++)
				if (allowedColliders[i] == collider)
					return true;

			return false;
		}

		/// <summary>
		/// Unity message invoked when monobehaviour begins collision with another collider
		/// </summary>
		/// <param name="collision">The collision information indicating the velocity and the affected contact points</param>
		private void OnCollisionEnter(Collision collision)
		{
			if (audioObject == null)
				return;
			
			if (!isAllowedToPlay)
				return;
			
			// Only the first contact decides the filters and surface material.
			var contact = collision.GetContact(0);
			if (!ShouldAllowOtherCollider(contact.otherCollider) || !ShouldAllowThisCollider(contact.thisCollider))
				return;
			
			var vel =  collision.relativeVelocity.magnitude;
			// Speeds equal to the threshold are ignored; the default needs more than 0.5 relative
			// speed.
			if (vel <= collisionSpeedThreshold)
				return;

			//check whether we should detect a surface material switch before playing the collision sound
			if (useSurfaceMaterials)
			{
				if (SurfaceMaterialManager.QuerySurfaceMaterial(contact.otherCollider, out var surface))
				{
					//post the material switch and if invalid post the default covering the situation
					if (surface.AudioSurfaceMaterial.IsValid())
						surface.AudioSurfaceMaterial.SetValue(audioObject.gameObject);
					else if (defaultSurfaceSwitch.IsValid())
						defaultSurfaceSwitch.SetValue(audioObject.gameObject);
				}
				else if (defaultSurfaceSwitch.IsValid())
					defaultSurfaceSwitch.SetValue(audioObject.gameObject);
			}

			SetRTPC.SetValueWithParameters(vel, collisionSpeedParameter, false, audioObject);
			// Committed before posting so the event starts with this impact's speed.
			audioObject.CommitRtpcValues();
			//play the audio event
			SoundManager.PlaySound(dynamicCollisionEventAsset, audioObject.handleId);
		}
		
		/// <summary>
		/// Called once per frame until the collider becomes disconnected
		/// Used for per frame sliding scenarios
		/// </summary>
		/// <param name="collision"></param>
		private void OnCollisionStay(Collision collision)
		{
			// No null check on the audio object here, unlike OnCollisionEnter.
			if (!isAllowedToPlay)
				return;

			float vel = 0.0f;
			for (int i = 0; i < collision.contactCount; i++)
			{
				var contact = collision.GetContact(i);
				var contactVelocity = body.GetPointVelocity(contact.point);
				// Keeps the largest squared contact speed and takes one square root after the
				// loop.
				vel = Mathf.Max(contactVelocity.sqrMagnitude, vel);
			}

			vel = Mathf.Sqrt(vel);

			// Scraping Handling
			if (scrapeEvent.IsValid())
			{
				//handle sliding audio
				SetRTPC.SetValueWithParameters(Mathf.Max(vel - scrapeSpeedThreshold, 0), scrapeSpeedRtpc, false, audioObject);
				scrapePlaybackWrapper.Update(vel);
			}
			
			// Rolling Handling
			if (rollEvent.IsValid())
			{
				var oldVelMagnitude = body.velocity.magnitude;
				// Roll is detected when the contact points move slowly relative to the body;
				// example: contact speed 0.05 with body speed 2 gives 0.025, below 0.1.
				var ratio = oldVelMagnitude > 0 ? vel / oldVelMagnitude : 0;
				if (ratio < rollContactMaxSpeed)
				{
					var angularVel = body.angularVelocity.magnitude;
					SetRTPC.SetValueWithParameters(Mathf.Max(angularVel - rollAngularSpeedThreshold, 0), rollSpeedRtpc, false, audioObject);
					rollPlaybackWrapper.Update(angularVel);
				}
				else
				{
					SetRTPC.SetValueWithParameters(0, rollSpeedRtpc, false, audioObject);
					// Zero stops the roll loop when the contact slides instead of rolling.
					rollPlaybackWrapper.Update(0);
				}
			}
		}

		/// <summary>
		/// Called when the collider contact ends, ensures that the sliding sound time counter is reset
		/// </summary>
		/// <param name="collision"></param>
		private void OnCollisionExit(Collision collision)
		{
			if (!isAllowedToPlay)
				return;
			
			// Loops stop only when the last contact ends; partial exits leave them as they are.
			if (collision.contactCount == 0)
			{
				if (scrapeEvent.IsValid())
				{
					SetRTPC.SetValueWithParameters(0, scrapeSpeedRtpc, false, audioObject);
					scrapePlaybackWrapper.Update(0);
				}
				
				if (rollEvent.IsValid())
				{
					SetRTPC.SetValueWithParameters(0, rollSpeedRtpc, false, audioObject);
					rollPlaybackWrapper.Update(0);
				}
			}
		}
	}
}
