/*
 * Tuning asset for underwater bubbles: the mesh and material to draw, spawn ranges for bubble
 * motion, and timings for limb bubbles on entry, periodic head bubbles and the pool "bubble bath".
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	[CreateAssetMenu(menuName = "_Somerville/BubbleData")]
	public class BubbleData : ScriptableObject
	{
		public Mesh bubbleMesh;
		public Material bubbleMaterial;
		public List<BipedSkeletonDefinition.eBone> bonesToSpawnBubblesFromOnEntry;

		[Header("Bubble Bath - bubbles spawning in swimming zones")]
		public bool enableBubbleBath;

		public bool useBubbles = true;
		public Vector2 lifetimeRange = new Vector2(1, 2); // seconds
		public Vector2 speedRange = new Vector2(1, 2); // how fast the bubbles rise
		public Vector2 initialBubbleSizes = new Vector2(0.1f, 0.2f);
		public Vector2 oscillationPeriod = new Vector2(0.2f, 0.5f);

		[Header("On entry to water we create bubbles on limbs for this long")]
		public float bubblesWhenEnterWaterPeriod = 1;

		[Header("Mouth Breather - bubbles every so often from players head when underwater")]
		public bool mouthBreatherEnabled = true;
		public float mouthBreatherMinimumWaterPeriod = 4.0f;
		public Vector2 mouthBreatherPeriodRange = new Vector2(4, 8); // next bubble splooge period range
		/// <summary>
		/// Fed to the integer Random.Range, whose upper bound is exclusive, so the default draws 3
		/// to 15 bubbles.
		/// </summary>
		public Vector2Int mouthBreatherSpawnRange = new Vector2Int(3, 16);

		/// <summary>
		/// Lengths in seconds that the manager draws for alternate on and off phases of a pool's
		/// bubble stream.
		/// </summary>
		public Vector2 bubbleBathOnPeriod = new Vector2(0, 0.4f);
		public Vector2 bubbleBathOffPeriod = new Vector2(4, 8);
	}
}
