/*
 * Waits until both linked spawners have produced their items, then wires the items together once.
 * Their free rigidbodies are frozen, their electrical conduits joined, and optional tethers added
 * to each, anchored to the other, with a length taken from the cord path. When a rope definition
 * is set, one or two runtime rope creators are built between attach points. When a rope reports
 * creation, OnRopeCreated unfreezes items not attached to a placement goal, hands rigidbodies and
 * interactions to the rope's triggered shape and connects the extra conduits. The cord path runs
 * from the main spawner through the children of cordNodes to the plug spawner, and the editor also
 * draws it as gizmos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
	public class CordedItemSpawner : MonoBehaviour
	{
		[Header("If you want to name the rope a specific name set this")]
		public string optionalRopeName = "";
		
		[Header("Use a specific update mode?")]
		public RuntimeRopeCreator.eRopeMode updateMode;
		
		[Header("If no zone then supply a distance from player when rope will be active")]
		public float activeRange = 8f;
		
		[Header("Set this to override distance at which rope will spawn")]
		public float __spawnPlayerRange = 0f;
		
		[Header("To restrain the player if cord gets too long set this")]
		public bool addTetherToMainItem = true;
		public bool addTetherToPlugItem = true;
		
		[Space]
		public TetherToObject.eTetherType _SpecifyTetherType;

		public BaseSpawner mainItemSpawner;
		public BaseSpawner plugSpawner;
		
		[Header("Is there a specific region where the rope is active?")]
		public ZoneBase optionalActiveZone;

		[Header("Should this rope wake up when something specific moves in the scene?")]
		public Transform wakeRopeOnMovement;
		public Transform wakeRopeOnMovementExtra;
		public Transform wakeRopeOnMovementExtra2;

		[Header("Should this rope wake up when another interaction is in use?")]
		public UnityEngine.Object wakeOnExternalInteractionUse;
		public UnityEngine.Object wakeOnExternalInteractionUseExtra;
		public UnityEngine.Object wakeOnExternalInteractionUseExtra2;

		[Header("Supply a rope definition to automatically create rope between items - note items need a JSAttachPoint in them")]
		public JSObiDefinition obiDefinition;


		[Header("Optionally add nodes to specify the cord layout")]
		public GameObject cordNodes;

		/// <summary>
		/// Rigidbodies that were non-kinematic when found; they are frozen during setup and made
		/// dynamic again in OnRopeCreated.
		/// </summary>
		List<Rigidbody> mainItemRigidbodies = new List<Rigidbody>();
		List<Rigidbody> plugItemRigidbodies = new List<Rigidbody>();

		[Header("Are there rigidbodies in this that are disabled until rope has been created?")]
		public List<Rigidbody> enableAfterCreation;

		public List<ElectricalConduit> connectElectrically;
		
		[Header("Here you can override how much the rope gets stretched before character is stopped - careful not to allow too much as rope may slip through colliders")]
		public float overrideTetherWhenAtStretch = 0f;
		
		[Header("If 2 sets of attachment points are found then 2 ropes are created - set this to make the 2nd rope have a different appearance etc")]
		public JSObiDefinition optionalDefinitionForSecondRope;

		/// <summary>
		/// Set when setup runs; the component also disables itself then, so setup happens at most
		/// once.
		/// </summary>
		bool isFinished;

		void OnValidate()
		{
			if (UnityUtils.CanValidateObjectNow(gameObject) == false)
			{
				return;
			}
			// Gives a default name only to objects still unnamed or called GameObject.
			if (string.IsNullOrEmpty(name) || name == "GameObject")
			{
				name = string.Format("cordedItemSpawner");
			}
		}
		
		/// <summary>
		/// Sums straight-line segment lengths along the cord path. Example: main at the origin, one
		/// node at (3,0,0) and plug at (3,4,0) give 3 + 4 = 7. A zero total, such as endpoints in
		/// the same place with no nodes, falls back to 1.
		/// </summary>
		float CalcCableLengthFromNodes()
		{
			List<Transform> nodes = GetCoordNodes(mainItemSpawner.transform, plugSpawner.transform);

			float cableLength = 0;
			for (int i = 1, len = nodes.Count; i < len; i++)
			{
				cableLength += (nodes[i - 1].position - nodes[i].position).magnitude;
			}

			if (cableLength == 0)
			{
				cableLength = 1f;
			}
			return cableLength;
		}
		
		/// <summary>
		/// Searches the parent itself as well as its children. Components that are already
		/// kinematic are left out, so only those collected here are later unfrozen.
		/// </summary>
		List<Rigidbody> FindNonKinematicRigidBodies(GameObject parent)
		{
			List<Rigidbody> rigidbodies = new List<Rigidbody>();
			Rigidbody[] allRbs = parent.GetComponentsInChildren<Rigidbody>();
			for (int i = 0; i < allRbs.Length; i++)
			{
				if (allRbs[i].isKinematic == false)
				{
					rigidbodies.Add(allRbs[i]);
				}
			}
			return rigidbodies;
		}
		
		void Update()
		{
			// Setup waits for a running frame, both spawners, the rope runtime parent and both
			// spawned items, retrying every update until all exist.
			if (Time.deltaTime <= 0f)
			{
				return;
			}
			if (!mainItemSpawner || !plugSpawner)
			{
				return;
			}
			if (JSObiManager.RuntimeObiParent() == null)
			{
				return;
			}

			var main_item = SpawnDatabase.FindLastSpawnedItem<Transform>(mainItemSpawner.gameObject);
			var plug_item = SpawnDatabase.FindLastSpawnedItem<Transform>(plugSpawner.gameObject);
			
			if (main_item && plug_item && isFinished == false)
			{
				isFinished = true;
				mainItemRigidbodies = FindNonKinematicRigidBodies(main_item.gameObject);
				plugItemRigidbodies = FindNonKinematicRigidBodies(plug_item.gameObject);
				
				var all_rigidbodies = new List<Rigidbody>(mainItemRigidbodies);
				all_rigidbodies.AddRange(plugItemRigidbodies);
				// Freezes both items so they hold still until a rope reports creation.
				for (int i = 0; i < all_rigidbodies.Count; i++)
				{
					all_rigidbodies[i].isKinematic = true;
				}
				
				for (int i = 0, len = enableAfterCreation.Count; i < len; i++)
				{
					if (enableAfterCreation[i])
					{
						enableAfterCreation[i].isKinematic = true;
					}
				}
				
				TryConnectElectrically(main_item, plug_item);

				TetherToObject main_tether = null;
				TetherToObject plug_tether = null;
				
				float cableLength = CalcCableLengthFromNodes();
				
				if (addTetherToMainItem)
				{
					main_tether = main_item.gameObject.AddComponent<TetherToObject>();
					if (main_tether)
					{
						main_tether.TetherType = _SpecifyTetherType;
						main_tether.ItemAnchor = plug_item.gameObject;
						// The tether range runs from the path length to 20% more; a 7-unit path
						// gives 7 to 8.4.
						main_tether.tetherRange.x = cableLength;
						main_tether.tetherRange.y = cableLength * 1.2f;
						if (overrideTetherWhenAtStretch > 0f)
						{
							main_tether.tetherWhenAtStretch = overrideTetherWhenAtStretch;
						}
					}
				}
				
				if (addTetherToPlugItem)
				{
					plug_tether = plug_item.gameObject.AddComponent<TetherToObject>();
					if (plug_tether)
					{
						plug_tether.TetherType = _SpecifyTetherType;
						plug_tether.ItemAnchor = main_item.gameObject;
						plug_tether.tetherRange.x = cableLength;
						plug_tether.tetherRange.y = cableLength * 1.2f;
						if (overrideTetherWhenAtStretch > 0f)
						{
							plug_tether.tetherWhenAtStretch = overrideTetherWhenAtStretch;
						}
					}
				}

				if (obiDefinition)
				{
					var jsAttachPointsMainItem = main_item.GetComponentsInChildren<JSObiAttachPoint>();
					var jsAttachPointsPlugItem = plug_item.GetComponentsInChildren<JSObiAttachPoint>();


					// Two ropes are made only when both items have exactly two attach points;
					// otherwise one rope joins the first attach point of each.
					int num_ropes_to_create = 1;
					if (jsAttachPointsMainItem.Length == 2 && jsAttachPointsPlugItem.Length == 2)
					{
						num_ropes_to_create = 2;
					}
					for (int i = 0; i < num_ropes_to_create; i++)
					{
						string rope_name = optionalRopeName;
						if (string.IsNullOrEmpty(rope_name))
						{
							// Example: spawners named Lamp and Plug give Corded_Lamp+Plug, and the
							// second rope gets Corded_Lamp+Plug_#2.
							rope_name = string.Format("Corded_{0}+{1}{2}", mainItemSpawner.name, plugSpawner.name,
								i > 0 ? "_#2" : "");
						}

						var go_parent = new GameObject(rope_name);
						// The rope object sits beside this spawner in the hierarchy, at its
						// position.
						go_parent.transform.SetParent(transform.parent);
						go_parent.transform.transform.position = transform.position;

						var ropeCreator = go_parent.AddComponent<RuntimeRopeCreator>();
						if (__spawnPlayerRange > 0f)
						{
							ropeCreator.__spawnPlayerRange = __spawnPlayerRange;
						}
						ropeCreator.updateMode = updateMode;
						ropeCreator.definition = obiDefinition;

						if (i > 0 && optionalDefinitionForSecondRope)
						{
							ropeCreator.definition = optionalDefinitionForSecondRope;
						}

						ropeCreator.activeRange = activeRange;
						ropeCreator.optionalActiveZone = optionalActiveZone;
						ropeCreator.wakeRopeOnMovement = this.wakeRopeOnMovement;
						ropeCreator.wakeRopeOnMovementExtra = this.wakeRopeOnMovementExtra;
						ropeCreator.wakeRopeOnMovementExtra2 = this.wakeRopeOnMovementExtra2;
						ropeCreator.wakeOnExternalInteractionUse = this.wakeOnExternalInteractionUse;
						ropeCreator.wakeOnExternalInteractionUseExtra = this.wakeOnExternalInteractionUseExtra;
						ropeCreator.wakeOnExternalInteractionUseExtra2 = this.wakeOnExternalInteractionUseExtra2;
						ropeCreator.JSObiAttachPointA = jsAttachPointsMainItem[i];
						ropeCreator.JSObiAttachPointB = jsAttachPointsPlugItem[i];
						// Null endpoints leave only the intermediate nodes as path points.
						ropeCreator.optionalPathPoints = GetCoordNodes(null, null);
						ropeCreator.enableAfterCreation = enableAfterCreation;
						// Both ropes share the same pair of tethers and the same creation
						// callback.
						ropeCreator.tetherA = main_tether;
						ropeCreator.tetherB = plug_tether;

						ropeCreator.ropeCreatedDelegate = OnRopeCreated;
					}
				}
				
				
				enabled = false;
			}
		}

		void OnRopeCreated(RuntimeRopeCreator creator)
		{
			var spawnedInteractionA = SpawnDatabase.FindLastSpawnedItem<CharacterItemInteractionBase>(mainItemSpawner.gameObject);
			var spawnedInteractionB = SpawnDatabase.FindLastSpawnedItem<CharacterItemInteractionBase>(plugSpawner.gameObject);

			// If both interactions exist, the plug side wins because its check runs second.
			int pick_up_top = -1;
			if (spawnedInteractionA)
			{
				pick_up_top = 0;
				// An item attached to a placement goal stays kinematic.
				if (spawnedInteractionA.IsAttachedToPlacementGoal == false)
				{
					for (int j = 0; j < mainItemRigidbodies.Count; j++)
					{
						mainItemRigidbodies[j].isKinematic = false;
					}
				}
			}
			if (spawnedInteractionB)
			{
				pick_up_top = 1;
				if (spawnedInteractionB.IsAttachedToPlacementGoal == false)
				{
					for (int j = 0; j < plugItemRigidbodies.Count; j++)
					{
						plugItemRigidbodies[j].isKinematic = false;
					}
				}
			}

			if (pick_up_top != -1 && creator.ObiItemShapeTriggered)
			{
				if (pick_up_top == 0)
				{
					creator.ObiItemShapeTriggered.rigidbodies = mainItemRigidbodies;
					creator.ObiItemShapeTriggered.interaction = spawnedInteractionA;
				}
				else
				{
					creator.ObiItemShapeTriggered.rigidbodies = plugItemRigidbodies;
					creator.ObiItemShapeTriggered.interaction = spawnedInteractionB;
					// Only the plug case records the main-side interaction as the other end.
					creator.ObiItemShapeTriggered.interactionOnOtherEnd = spawnedInteractionA;
				}

				// Adds the extra rigidbodies, skipping null entries and ones already present.
				for (int i = 0, len = enableAfterCreation.Count; i < len; i++)
				{
					if (enableAfterCreation[i])
					{
						if (!creator.ObiItemShapeTriggered.rigidbodies.Contains(enableAfterCreation[i]))
						{
							creator.ObiItemShapeTriggered.rigidbodies.Add(enableAfterCreation[i]);
						}
					}
				}
			}
			
			// Each listed conduit becomes the partner of the plug's conduit.
			if (spawnedInteractionB)
			{
				for (int i = 0, len = connectElectrically.Count; i < len; i++)
				{
					var cond = connectElectrically[i];
					if (cond)
					{
						TryConnectElectrically(cond.transform, spawnedInteractionB.transform);
					}
				}
			}
		}

		/// <summary>
		/// Only direct children of cordNodes are used, in hierarchy order; null endpoints are left
		/// out.
		/// </summary>
		List<Transform> GetCoordNodes(Transform main, Transform plug)
		{
			List<Transform> nodes = new List<Transform>();
			if (main)
			{
				nodes.Add(main);
			}

			if (cordNodes)
			{
				List<Transform> optionalCordNodes = new List<Transform>();
				foreach (Transform t in cordNodes.transform)
				{
					optionalCordNodes.Add(t);
				}
				nodes.AddRange(optionalCordNodes);
			}

			if (plug)
			{
				nodes.Add(plug);
			}
			return nodes;
		}

		void OnDrawGizmos()
		{
			// Edit-mode preview of the cord path as red arrows.
			if (Application.isPlaying)
			{
				return;
			}
			if (!mainItemSpawner || !plugSpawner)
			{
				return;
			}
			
			List<Transform> nodes = GetCoordNodes(mainItemSpawner.transform, plugSpawner.transform);
			
			for (int i = 1, len = nodes.Count; i < len; i++)
			{
				DebugManager.DrawArrow(nodes[i - 1].position, nodes[i].position, Color.red);
			}
		}
		
		/// <summary>
		/// Uses the first conduit found under each transform; the second is connected with the
		/// first as its partner. Returns false without changes if either is missing.
		/// </summary>
		bool TryConnectElectrically(Transform main_item, Transform plug_item)
		{
			ElectricalConduit cond1 = main_item.GetComponentInChildren<ElectricalConduit>();
			ElectricalConduit cond2 = plug_item.GetComponentInChildren<ElectricalConduit>();

			if (cond1 && cond2)
			{
				cond2.SetConnection(true, cond1);
				return true;
			}
			return false;
		}
	}
}
