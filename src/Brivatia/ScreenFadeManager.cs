using UnityEngine;
using UnityEngine.UI;
using System;

namespace brivatia
{
	/// <summary>
	/// Drives a full-screen overlay from currentFadeValue, which moves toward targetFadeValue (0
	/// clear, 1 fully covered) at a rate set by the period of the current direction.
	/// </summary>
	public class ScreenFadeManager : MonoBehaviour
	{
		public Image screenOverlayImage;

		Color fadeColour;
		public AnimationCurve alphaCurve;
		public AnimationCurve alphaCurveFadeOut;
		public float standardFadeInPeriod = 1.0f;
		public float standardFadeOutPeriod = 1.0f;
		private float currentFadeOutPeriod = 0.0f;
		private float currentFadeInPeriod = 0.0f;

		private float targetFadeValue = 0.0f;				// Where we're heading, 1 = completely black and 0 = completely clear
		public float currentFadeValue { get; private set; } // This is the value that drives the UI fade, the above aren't changed until complete, and are what you query
		public event Action fadeOutStarted; // black
		public event Action fadeInStarted; // no black

		private void Start()
		{
			currentFadeOutPeriod = standardFadeOutPeriod;
			currentFadeInPeriod = standardFadeInPeriod;

			// The overlay's own colour is kept, and only its alpha is replaced each frame.
			fadeColour = screenOverlayImage.color;

			UpdateVisuals();
		}

		public bool isFadeComplete { get { return Mathf.Approximately(currentFadeValue, targetFadeValue); } }
		public bool isFadeInProgress { get { return !isFadeComplete; } }

		bool IsFadingOut { get { return targetFadeValue == 1.0f; } }

		void Update()
		{
			float deltaTime = Time.deltaTime;
			// The value moves by deltaTime/period per frame. With a 2 second period at 60fps, each
			// step is about 0.0083, so a full fade takes 2 seconds. A period of zero or less snaps
			// straight to the target.
			float fadePeriod = IsFadingOut ? currentFadeOutPeriod : currentFadeInPeriod;
			if (fadePeriod <= 0.0f)
			{
				currentFadeValue = targetFadeValue;
			}
			else
			{
				// Update our screen fade value
				currentFadeValue = Utils.ApproachPerFrame(currentFadeValue, targetFadeValue, deltaTime / fadePeriod); // limits to target fade
			}
			UpdateVisuals();
		}

		private void UpdateVisuals()
		{
			// Same as the overlays visibility
			bool visible = currentFadeValue > 0.0f;
			// At a value of 0 the overlay object is switched off entirely. It is only toggled when
			// its state differs.
			if (screenOverlayImage.gameObject.activeSelf != visible)
			{
				screenOverlayImage.gameObject.SetActive(visible);
			}

			// This drives the color value, may set it to the same value, which is fine
			if (visible)
			{
				Color visibleFadeColor = fadeColour;
				// The curve maps fade progress to alpha, so the alpha need not change linearly.
				// Each direction has its own curve.
				AnimationCurve curve = IsFadingOut ? alphaCurveFadeOut : alphaCurve;
				float time = currentFadeValue;
				visibleFadeColor.a = curve.Evaluate(time);
				screenOverlayImage.color = visibleFadeColor;
			}
		}

		// Initialise us faded in or out
		public void Initialise(bool fade)
		{
			// Setting both values makes the fade complete at once, and no events are raised.
			targetFadeValue = currentFadeValue = fade ? 1 : 0;
		}

		// I suppose we could just set this by using our properties, but this seems nicer
		public void RequestFade(bool fade, float optionalFadeTime = -1)
		{
			// While the game is ending, fade-in requests are dropped so the screen stays covered.
			if (!fade && AppManagerSomerville.singleton.IsCurrentGameEnding) //catch eg destroy root screen fade in request after app quit
			{
				DebugManager.PostMessage("Ignoring fade in request whilst game is ending ...");
				return;
			}

			if (AppManagerSomerville.IsGameReady && AppManagerSomerville.singleton.gameStatus.InSpecialState == MasterGameStatus.eSpecialState.PlayerKilledFadeOut) // this flag means the screen has faded out due to the main player dying, we screen fade out over a longer period
			{
				optionalFadeTime = AppManagerSomerville.singleton.gameSettings._fadePeriodOnPlayerDeath;
			}
			// This comes after the death override so that, on a fade-in after a restart, the
			// faster period wins.
			if (!fade && AppManagerSomerville.singleton.StartingNewGameAfterPlayerDied) // this means player has started new game after previously dying, so fade up faster
			{
				// The flag is cleared so only the first fade-in after the restart uses the faster
				// period.
				AppManagerSomerville.singleton.StartingNewGameAfterPlayerDied = false;
				optionalFadeTime = AppManagerSomerville.singleton.gameSettings._fadeUpPeriodOnRestartAfterPlayerDeath;
			}

			targetFadeValue = fade ? 1 : 0;

			if (fade)
			{
				// Events fire only when starting from the fully settled opposite end, not when
				// reversing a fade partway through.
				if (IsCompletelyFadedIn() && fadeOutStarted != null)
					fadeOutStarted();
				
				// -1 means no period was given, so the standard one is used.
				currentFadeOutPeriod = (optionalFadeTime == -1) ? standardFadeOutPeriod : optionalFadeTime;
			}
			else
			{
				if (IsCompletelyFadedOut() && fadeInStarted != null)
					fadeInStarted();

				currentFadeInPeriod = (optionalFadeTime == -1) ? standardFadeInPeriod : optionalFadeTime;
			}
		}

		// Not a property so it's obvious we're checking the current value
		public bool IsCompletelyFadedOut()
		{
			return currentFadeValue == 1.0f;
		}

		public bool IsCompletelyFadedIn()
		{
			return currentFadeValue == 0.0f;
		}

		public bool IsFadedInOrAlreadyFadingIn()
		{
			return targetFadeValue == 0.0f;
		}

		public bool IsFadingOutOrAlreadyFadedOut()
		{
			return targetFadeValue == 1.0f;
		}

		/// <summary>
		/// Volume falls as the screen covers: a fade value of 0.25 gives 0.75.
		/// </summary>
		public float AudioVolumeScale { get { return 1.0f - currentFadeValue; } }
	}
}
