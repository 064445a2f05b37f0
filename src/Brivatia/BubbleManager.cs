/*
 * Spawns, moves and draws every bubble for a scene as instanced geometry. OnInitialise must run
 * first: it registers the static instance, stores the BubbleData and sets up the renderer. Each
 * OnUpdate ages the bubbles and drops the dead ones. It then rebuilds the list of cuboid swimming
 * zones and spawns new bubbles from the player's bones and from one randomly chosen pool. Last, it
 * submits every live bubble to the renderer. The water list built in OnUpdate is what
 * UpdatePoolBubbles reads later in the same frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class BubbleManager
	{
		/// <summary>
		/// Set in OnInitialise, so the most recently initialised manager wins.
		/// </summary>
		private static BubbleManager _Instance;

		List<BubbleBase> activeBubbles = new List<BubbleBase>();
		
		BubbleData bubbleData;
		InstancedGeometryRenderer instancedGeometryRenderer = new InstancedGeometryRenderer();

		float timer;
		float mouthTimer;
		float nextMouthPeriod = 1.0f;
		int mouthSpawnCounter;

		float bubbleBathTimer;
		bool bubbleBathOn = true; // we start on, so carryon for a bit and then turn off
		List<ShapeCuboid> water = new List<ShapeCuboid>();
		float bubbleBathPeriod;
		ShapeCuboid bubbleBath;
		Vector3 bubbleBathEmitPoint;

		public static BubbleManager Instance { get { return _Instance; } }

		public void OnInitialise(BubbleData data)
		{
			_Instance = this;

			bubbleData = data;

			activeBubbles.Clear();
			instancedGeometryRenderer = new InstancedGeometryRenderer();
			instancedGeometryRenderer.Initialise(bubbleData.bubbleMesh, bubbleData.bubbleMaterial);
		}

		public void OnUpdate(float elapsed)
		{
			if (bubbleData == null || !bubbleData.useBubbles)
				return;

			// Dead bubbles are gathered first and removed after the loop, so the index loop never
			// skips an entry while it runs.
			List<BubbleBase> deaths = new List<BubbleBase>();
			for (int i = 0; i < activeBubbles.Count; i++)
			{
				var b = activeBubbles[i];
				b.OnUpdate(elapsed, this);

				if (!b.IsAlive)
					deaths.Add(b);
			}

			foreach (var b in deaths)
				activeBubbles.Remove(b);

			// Gather the cuboid shapes tagged as swimming zones for the bubbles to use
			water.Clear();
			var waterColl = ShapeManager.shapeManagerInstance.FindCollection("simple_swimming_zone");
			if (waterColl != null)
			{
				var cuboidType = typeof(ShapeCuboid);
				// Prep list of bath option for bubbles
				for (int i = 0; i < waterColl.shapes.Count; i++)
				{
					ShapePrimitive s = waterColl.shapes[i];
					// The exact type comparison excludes subclasses of ShapeCuboid, so only plain
					// cuboids become bubble sources.
					if (s != null && s.GetType() == cuboidType)
					{
						var cuboid = s as ShapeCuboid;
						if (cuboid != null)
						{
							water.Add(cuboid);
						}
					}
				}
			}

			AddNewBubbles(elapsed);

			for (int i = 0; i < activeBubbles.Count; i++)
			{
				var bubble = activeBubbles[i];
				var s = bubble.Scale;
				var scale = new Vector3(s, s, s);
				// The renderer flushes a batch whenever its stack fills. RenderFinish then draws
				// the remainder, so it must come after every Add.
				instancedGeometryRenderer.AddAndRenderIfStackFull(bubble.Position, Quaternion.identity, scale);
			}

			instancedGeometryRenderer.RenderFinish();
		}

		/// <summary>
		/// Treats the cuboid as a unit box scaled by localScale. X and Z are drawn across the full
		/// width and depth. Y sits at 0.48 of the height below the centre, just inside the bottom
		/// face. The local point is then rotated and offset into world space.
		/// </summary>
		Vector3 FindRandomSpawnPoint(ShapeCuboid cuboid)
		{
			// Random point on the bath bottom
			float x = (UnityEngine.Random.value - 0.5f) * cuboid.transform.localScale.x;
			float z = (UnityEngine.Random.value - 0.5f) * cuboid.transform.localScale.z;
			float y = -cuboid.transform.localScale.y * 0.48f;

			return cuboid.transform.rotation * new Vector3(x, y, z) + cuboid.transform.position;
		}

		void GenerateBubble(BubbleData data, Vector3 position, float surfaceY)
		{
			var b = new BubbleBase();

			// Size is a 0 to 1 value that BubbleBase maps onto initialBubbleSizes.
			float size = UnityEngine.Random.value;
			float lifetime = UnityEngine.Random.Range(data.lifetimeRange.x, data.lifetimeRange.y);
			b.Create(data, position, size, lifetime, surfaceY);

			activeBubbles.Add(b);
		}

		void AddNewBubbles(float elapsed)
		{
			UpdatePlayerBubbles(elapsed);
			UpdatePoolBubbles(elapsed);
		}

		void SpawnIfUnderWater(GameObject item)
		{
			if (item && ShapeManager.IsInside("simple_swimming_zone", item.transform.position, out ShapePrimitive inside))
			{
				// The surface is taken as the zone's centre Y plus half its Y scale. For example,
				// a zone centred at 1 with a scale Y of 4 gives a surface at 3. Shape rotation is
				// ignored.
				GenerateBubble(bubbleData, item.transform.position, inside.transform.position.y + inside.transform.localScale.y * 0.5f);
			}
		}

		/// <summary>
		/// Setting the timer to the current period makes the next qualifying update start a new
		/// burst of head bubbles at once.
		/// </summary>
		public void TriggerMouthBubblesOnMainPlayer()
        {
			mouthTimer = nextMouthPeriod;
        }

		/// <summary>
		/// Does nothing unless the main player and its fluid swimmer exist. Each spawn point still
		/// has to pass SpawnIfUnderWater, so bones above the water emit nothing.
		/// </summary>
		void UpdatePlayerBubbles(float elapsed) // these bubbles are attached to the character
		{
			if (!AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase || !AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer)
				return;

			bool swimming = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer.IsSwimming;
			if (swimming)
			{
				if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer.TimeSwimming < bubbleData.bubblesWhenEnterWaterPeriod)
				{
					// Players limbs should release some bubbles
					foreach (var bone in bubbleData.bonesToSpawnBubblesFromOnEntry)
					{
						SpawnIfUnderWater(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.bipedSkeletonInstance.GetBone(bone, false));
					}
				}
				else
				{
					// We have been in the water for a while now...
					if (bubbleData.mouthBreatherEnabled && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer.TimeSwimming > bubbleData.mouthBreatherMinimumWaterPeriod)
					{
						// The timer only advances after the minimum time in the water. Each time
						// it reaches nextMouthPeriod, it resets and draws a new period and a burst
						// count.
						mouthTimer += elapsed;
						if (mouthTimer >= nextMouthPeriod)
						{
							mouthTimer = 0;
							nextMouthPeriod = UnityEngine.Random.Range(bubbleData.mouthBreatherPeriodRange.x, bubbleData.mouthBreatherPeriodRange.y);
							// The integer Range is exclusive at the top, so with the defaults the
							// burst is 3 to 15 bubbles.
							mouthSpawnCounter = UnityEngine.Random.Range(bubbleData.mouthBreatherSpawnRange.x, bubbleData.mouthBreatherSpawnRange.y);
						}
						// A burst is spread out as one head bubble per frame until the counter
						// reaches zero.
						if (mouthSpawnCounter > 0)
						{
							// bubbles are coming out of your face!
							mouthSpawnCounter--;
							SpawnIfUnderWater(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head, false));
						}
						// also some feet bubbles while a root motion yaw is pending
						if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.IsPendingRootMotionYaw)
						{
							SpawnIfUnderWater(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftFoot, false));
							SpawnIfUnderWater(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightFoot, false));
						}
					}

				}
			}
		}

		void UpdatePoolBubbles(float elapsed)
        {

			if (!bubbleData.enableBubbleBath)
				return;

			// if we have no bubble baths in play, don't carry out updates
			if (water.Count == 0)
				return;

			bubbleBathTimer += elapsed;
			// bubbleBathPeriod starts at 0, so the first update toggles at once. bubbleBathOn goes
			// from true to false, and an off period is drawn.
			if (bubbleBathTimer >= bubbleBathPeriod)
			{
				bubbleBathTimer = 0.0f;

				bubbleBathOn = !bubbleBathOn;
				if (bubbleBathOn)
				{
					bubbleBathPeriod = UnityEngine.Random.Range(bubbleData.bubbleBathOnPeriod.x, bubbleData.bubbleBathOnPeriod.y);
				}
				else
				{
					bubbleBathPeriod = UnityEngine.Random.Range(bubbleData.bubbleBathOffPeriod.x, bubbleData.bubbleBathOffPeriod.y);
				}

				// The integer Range is exclusive at the top, so the index always falls within the
				// water list.
				var index = UnityEngine.Random.Range(0, water.Count);
				bubbleBath = water[index]; // random pick so we don't end up just working on the 1st element in the pool
				// The emit point is fixed for the whole phase, so a pool's bubbles rise from one
				// spot until the next toggle.
				bubbleBathEmitPoint = FindRandomSpawnPoint(bubbleBath);
			}
			// While a phase is on, one bubble is emitted per frame. The Unity bool check also
			// skips a zone that has been destroyed since it was picked.
			if (bubbleBathOn && bubbleBath)
			{
				GenerateBubble(bubbleData, bubbleBathEmitPoint, bubbleBath.transform.position.y + bubbleBath.transform.localScale.y * 0.5f);
			}
		}
	}
}
