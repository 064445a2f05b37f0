/*
 * Simulates a cursor that moves in a unit-radius space under colour inputs and a pull back to the
 * centre, and places a transform at that position scaled to local units. Callers add colours
 * during Update, and LateUpdate blends their directions, moves the cursor, then clears the input,
 * so input must be resent every frame. GetCurrentPosition returns the unscaled position, which is
 * the space the manager uses for points. Trails appear only when the manager's static DebugVisuals
 * is set, and a new renderer starts each time the colour changes.
 */
using UnityEngine;

namespace brivatia
{
	public class MomentumCommunicationCursor : MonoBehaviour
	{
		public enum Colour
		{
			None,
			Yellow,
			Orange,
			Red,
			Purple,
			Blue,
			Green,
		}

		/// <summary>
		/// Unit-length directions 60 degrees apart, one per colour. Purple points straight down and
		/// yellow straight up.
		/// </summary>
		[Header("Reference Vectors")]
		public Vector3 purple = new(0, -1, 0);
		public Vector3 yellow = new(0, 1, 0);
		public Vector3 blue = new(
			-0.8660254f, -0.5f, 0);
		public Vector3 red = new(
			0.8660254f, -0.5f, 0);
		public Vector3 green = new(
			-0.8660254f, 0.5f, 0);
		public Vector3 orange = new(
			0.8660254f, 0.5f, 0);

		/// <summary>
		/// Local units per unit of cursor space: a position of length 1 maps to 300 units from the
		/// parent, before localScaleMultiplier is applied.
		/// </summary>
		public const float localRadius = 300f;
		const float SQRT3 = 1.7320508f;
		const float HALFSQRT3 = SQRT3 / 2f;
		[EditorConst] public const float speed = 4f;
		[EditorConst] public const float gravityForce = 10f;
		[EditorConst] public const float catchUpSpeed = 0.5f;
		[EditorConst] public const float resetCatchUpSpeed = 0.8f;
		[EditorConst] public const float baseResetSpeed = 10f;
		[EditorConst] public const float resetIntensityModifier = 0.7f;

		[SerializeField] private Transform cursor;
		[Header("Trails")]
		[SerializeField] TrailRenderer trailPrefab;
		[SerializeField] private Material blueTrailMat;
		[SerializeField] private Material redTrailMat;
		[SerializeField] private Material purpleTrailMat;
		[SerializeField] private Material orangeTrailMat;
		[SerializeField] private Material greenTrailMat;
		[SerializeField] private Material yellowTrailMat;
		[Space]
		public bool clampDistance = true;
		public float localScaleMultiplier = 1f;

		private Vector3 currentPos;
		private Vector3 currentForce;
		private Vector3 gravity;

		private Vector3 input;
		private int inputCount;
		private TrailRenderer currentTrail;
		private Colour currentColour;

		/// <summary>
		/// Damping of the drift back to the centre. It eases toward baseResetSpeed, and toward a
		/// lower value while several colours are pressed together.
		/// </summary>
		private float resetSpeed = baseResetSpeed;

		private void LateUpdate()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return;

			float deltaTime = Time.deltaTime;
			float resetCandidate = baseResetSpeed;
			// Several colours at once weaken the reset. The candidate is baseResetSpeed multiplied
			// by resetIntensityModifier once for each extra colour, so two colours give 10 × 0.7 =
			// 7.
			if (input.sqrMagnitude > 0)
			{
				for (int i = 1; i < inputCount; i++)
					resetCandidate *= resetIntensityModifier;

				resetSpeed = Mathf.MoveTowards(resetSpeed, resetCandidate, resetCatchUpSpeed * deltaTime);

				// While steering, gravity simply points from the cursor back to the centre.
				// Averaging the inputs keeps two pressed colours from doubling the push.
				gravity = -currentPos;
				if (clampDistance)
					input /= inputCount;
			}
			else
			{
				resetSpeed = Mathf.MoveTowards(resetSpeed, resetCandidate, resetCatchUpSpeed * deltaTime);
				// Without input, the pull decays at resetSpeed and grows with distance from the
				// centre times gravityForce. It is then capped at length 1.
				gravity -= (resetSpeed * gravity + currentPos * gravityForce) * deltaTime;
				if (gravity.sqrMagnitude > 1)
					gravity = gravity.normalized;
			}

			// Force changes by at most catchUpSpeed per second, so a new input turns the cursor
			// gradually. The position then moves at speed times that force.
			currentForce = Vector3.MoveTowards(currentForce, input + gravity, catchUpSpeed * deltaTime);
			currentPos += currentForce * speed * deltaTime;

			// Clearing here means each frame starts with no input, so only the next Update's
			// AddColour calls count.
			input = Vector3.zero;
			inputCount = 0;
			currentColour = Colour.None;

			cursor.localPosition = currentPos * localRadius * localScaleMultiplier;
		}

		public Vector3 GetCurrentPosition() => currentPos;

		public void AddColour(Colour colour)
		{
			input += ColourToVector(colour);
			inputCount++;
			currentColour = colour;
			Material colourMat = ColourToTrailMaterial(colour);

			// A trail is started when none is attached or when its material differs from this
			// colour's, so holding one colour keeps one trail.
			if (!currentTrail || currentTrail.sharedMaterial != colourMat)
				NewTrail(colourMat);
		}

		public void NoInput()
		{
			// Unparenting leaves the finished trail in place in the world while the cursor moves
			// on, and the next AddColour starts a new one.
			if (currentTrail)
			{
				currentTrail.transform.parent = null;
				currentTrail = null;
			}
		}

		public Vector3 ColourToVector(Colour colour)
		{
			switch (colour)
			{
				case Colour.Yellow:
					return yellow;
				case Colour.Orange:
					return orange;
				case Colour.Red:
					return red;
				case Colour.Purple:
					return purple;
				case Colour.Blue:
					return blue;
				case Colour.Green:
					return green;
				case Colour.None:
				default:
					// None and unknown values add nothing to the input, but AddColour still counts
					// them in inputCount.
					return Vector2.zero;
			}
		}

		public Material ColourToTrailMaterial(Colour colour)
		{
			switch (colour)
			{
				case Colour.Yellow:
					return yellowTrailMat;
				case Colour.Orange:
					return orangeTrailMat;
				case Colour.Red:
					return redTrailMat;
				case Colour.Purple:
					return purpleTrailMat;
				case Colour.Blue:
					return blueTrailMat;
				case Colour.Green:
					return greenTrailMat;
				case Colour.None:
				default:
					return null;
			}
		}

		void NewTrail(Material mat)
		{
			// Trails only exist with debug visuals on. Otherwise currentTrail stays null and
			// AddColour calls this again each frame.
			if (!MomentumCommunicationManager.DebugVisuals)
				return;

			if (currentTrail)
			{
				currentTrail.transform.parent = null;
				currentTrail = null;
			}

			currentTrail = Instantiate(trailPrefab, cursor);
			currentTrail.sharedMaterial = mat;
		}
	}
}
