using UnityEngine;
using System.Collections;

namespace brivatia
{
	/// <summary>
	/// Allows an animation on an interaction to play even when the interaction is not being used.
	/// (e.g. door closing after being opened, animation playing when object has been fully charged...)
	/// </summary>
	public class InteractionAutoMover : MonoBehaviour
	{
		/// <summary>
		/// Attach to an object with a character item interaction to automatically move the interaction forward or backward under certain conditions
		/// </summary>
		public enum ActivationStyle 
		{ 
			// only moves when the entity using the interaction is not providing input
			WhenNoStickInput,

			// only moves when nothing is using this item
			WhenNotInteracting, 

			// persistent movement, no matter which entity is nearby
			Always 
		}

		// when to activate this move
		public ActivationStyle activation;

		// what value we're trying to reach
		[Range(0f,1f)]
		public float targetValue;

		// the range this interaction can currently automove within
		[MinMax(0f, 1f)]
		public Vector2 activeRange = new Vector2(0f, 1f);
		
		[Space]
		// how long to wait before starting to automove
		public float delayBeforeMovement;
		
		[Space]
		// how long to take to move to the next position
		public float movementDuration = 0.5f;

		/// <summary>
		/// If true we'll delay the automove until the door is not complete.
		/// Then when it reaches an auto-point it will take the delay into account.
		/// </summary>
		[ConditionalHide(nameof(delayBeforeMovement), ConditionalHideAttribute.Comparer.NotEqual, 0)]
		public bool onlyDelayIfComplete = true;

		// state monitoring
		private bool currentlyActive;
		private float timer;

		/// <summary>
		/// Convenience method to calculate the new value of any interactions tied to this script
		/// </summary>
		/// <param name="interaction">The interaction being tracked</param>
		/// <param name="hasStickInput">True if that interaction has some input this frame</param>
		/// <param name="currentValue">What the interaction's value is before this script's non-input-driven effect</param>
		/// <param name="deltaTime">The amount of time that has passed since the last update tick</param>
		/// <returns>Null if the interaction should not change this update, otherwise the new value for the interaction</returns>
		public float? UpdateValue(CharacterItemInteractionBase interaction, bool hasStickInput, float currentValue, float deltaTime)
		{
			// first keep track of active time no matter what so we can apply a delay if needed
			bool isActiveNow = IsActive(interaction, hasStickInput, currentValue);

			// The timer measures time in the current active or inactive state. Any flip restarts
			// the delay.
			if (currentlyActive != isActiveNow)
			{
				currentlyActive = isActiveNow;
				timer = 0f;
			}

			if (isActiveNow)
			{
				// accumulate active time
				timer += deltaTime;

				// delay the base movement until the interactable is fully "on" or off
				// or if we are just ignoring the delay
				if ((onlyDelayIfComplete && currentValue < 1f)
					|| timer >= delayBeforeMovement)
				{
					// use duration to calc the change speed
					float speed = 1f / movementDuration;

					// return a new value
					return currentValue = Mathf.MoveTowards(currentValue, targetValue, speed * deltaTime); 
				}
			}
			
			// no effect on the value
			return null;
		}

		/// <summary>
		/// Reports whether this script affects the value of the underlying interaction this frame
		/// </summary>
		/// <param name="interaction">The interaction being tracked</param>
		/// <param name="hasStickInput">True if that interaction has some input this frame</param>
		/// <param name="currentValue">What the interaction's value is before this script's non-input-driven effect</param>
		/// <param name="deltaTime">The amount of time that has passed since the last update tick</param>
		/// <returns>True if the interaction's value should be overridden this frame</returns>
		public bool IsImpactingInteraction(CharacterItemInteractionBase interaction, bool hasStickInput, float currentValue, float deltaTime)
		{
			// first keep track of active time no matter what so we can apply a delay if needed
			bool isActiveNow = IsActive(interaction, hasStickInput, currentValue);

			if (currentlyActive != isActiveNow)
			{
				currentlyActive = isActiveNow;
				timer = 0f;
			}

			if (isActiveNow)
			{
				// accumulate active time
				timer += deltaTime;

				// delay the base movement until the interactable is fully "on" or off
				// or if we are just ignoring the delay
				if ((onlyDelayIfComplete && currentValue < 1f)
					|| timer >= delayBeforeMovement)
				{
					return true;
				}
			}
			
			// no effect on the value
			return false;
		}

		/// <summary>
		/// The range limits are inclusive. Outside the range the mover is never active, whatever
		/// the activation style.
		/// </summary>
		private bool IsActive(CharacterItemInteractionBase interaction, bool hasStickInput, float currentValue)
		{
			// in the midst of a move
			if (currentValue >= activeRange.x && currentValue <= activeRange.y)
			{
				// what are the circumstances this interaction should obey?
				switch (activation)
				{
					case ActivationStyle.Always:
						return true;
					
					case ActivationStyle.WhenNoStickInput:
						return !hasStickInput;
						
					case ActivationStyle.WhenNotInteracting:
						// The interaction must be non-null for this style.
						return !interaction.IsInUse;
				}
			}
			
			return false;
		}
	}

}
