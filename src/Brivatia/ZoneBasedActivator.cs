/*
 * Each frame, once the app manager allows the chosen execute mode, checks whether a target is
 * inside triggerZone and switches objects and particle systems to match. By default the target is
 * the player's position tracker; otherwise it is resolved from targetUser, either as every entity
 * sharing an AssetTagID or as a single Transform. The zone test can be combined with a required
 * player state, and it must then hold for optionalDelay seconds before it counts. WhenInside and
 * WhenNotInside follow the result both ways, while OnEnter and OnExit act only when it passes.
 */
using System.Collections.Generic;
using UnityEngine;
using BrivaTiaComponentExtensions;
using UXMLUtils;


namespace brivatia
{
	public class ZoneBasedActivator : MonoBehaviour
	{
		public AppManagerSomerville.eExecuteMode mode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;
		[Header("Leave null to use player")]
		public Object targetUser;
		[Header("If this is the player - we can also require a special condition?")]
		public ePlayerCondition requiredCondition;
		[Space]
		public ZoneBase triggerZone;
		[Header("Do we test player is in or out of zone?")]
		public eTest test;
		public float optionalDelay;
		[Header("And what objects will be affected")]
		public List<GameObject> activateObjects;
		public List<GameObject> disableObjects;
		[Header("And what particlesystems will be affected")]
		public List<ParticleSystem> playParticles;
		public List<ParticleSystem> stopParticles;


		public enum ePlayerCondition
		{
			None,
			OnFoot,
			Swimming,
			ClimbingLadder,
			Sidling,
			SlipSlide,
			Mantelling,
			Crouching,
			Crawling,
			StuckInPlace,
			Falling,
			RecoveryAfterFall
		}

		public enum eTest
		{
			WhenInside,
			WhenNotInside,
			OnEnter,
			OnExit
		}

		private Transform targetTransform;
		private Transform[] targetTransforms;

		private void OnValidate()
		{
			if (!triggerZone)
			{
				triggerZone = GetComponentInChildren<ZoneBase>();
			}
		}

		private void Update()
		{
			float deltaTime = Time.deltaTime;
			
			if (AppManagerSomerville.CanExecute(mode))
			{
				if (triggerZone)
				{
					// With no targetUser, the player's tracker is fetched again every frame; a
					// resolved targetUser is kept until its Transform goes null.
					if (targetUser == null)
					{
						targetTransform = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
					}
					else
					{
						if (!targetTransform && targetUser)
						{
							GameObject gameObject = targetUser as GameObject;

                            AssetTagID targetAssetTagID = targetUser as AssetTagID;
                            if (!targetAssetTagID && gameObject)
                            { 
								targetAssetTagID = gameObject.GetComponent<AssetTagID>();
                            }


							if (targetAssetTagID)
							{
								List<EntityBase> entities =	AppManagerSomerville.singleton.gameStatus.entityManager.FindEntities(targetAssetTagID);
								int count = entities.Count;
								targetTransforms = new Transform[count];

								// If no entities match, targetTransform stays null, so resolution
								// is tried again next frame.
								if (count > 0)
								{
									for(int index = 0; index < count; index++)
									{ 
										targetTransforms[index] = entities[index].PositionTracker;
									}
									targetTransform = targetTransforms[0];
								}
							}
							else
							{ 
								targetTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetUser);
							}
                        }
					}

					// Even enum values test for inside and odd ones for outside: WhenInside 0 and
					// OnEnter 2 give true, WhenNotInside 1 and OnExit 3 give false.
					bool isTrueIfInside = ((int)test % 2) == (int)eTest.WhenInside;

					bool testPassed = IsInside() == isTrueIfInside;
                    if (testPassed)
                    {
                        testPassed = IsRequiredConditionMet();
                    }

					if (!testPassed)
					{
						activeTimer = 0;
					}

                    if (testPassed && optionalDelay > 0)
					{
						if (activeTimer < optionalDelay)
						{
							// The timer is capped at the delay and reset whenever the test fails.
							// With a 0.5 s delay and 0.2 s frames it reads 0.2, 0.4, 0.5, passing
							// on the third frame. It uses scaled time, so it doesn't advance while
							// time scale is zero.
							activeTimer = Mathf.Min(optionalDelay, activeTimer + deltaTime);
						}

						testPassed = activeTimer >= optionalDelay;
					}

					SetItemsWanted(testPassed);
				}
			}

		}

		float activeTimer;


		private bool IsInside()
		{
			// Passes if any one entity target is inside; destroyed entries are skipped, and the
			// single targetTransform is checked last.
			if (targetTransforms != null)
			{
				int count = targetTransforms.Length;

                for (int index = 0; index < count; index++)
				{
                    if (targetTransforms[index] && triggerZone.IsInside(targetTransforms[index].position))
                    {
                        return true;
                    }
				}
            }

            return targetTransform && triggerZone.IsInside(targetTransform.position);
		}

        private bool IsRequiredConditionMet()
		{
			// No condition passes even when no player character exists; any other condition fails
			// without one.
			if (requiredCondition == ePlayerCondition.None)
			{
				return true;
			}
			if (!AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
			{
				return false;
			}

			StateDrivenCharacterBase.eHighLevelAction highLevelAction = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.CurrentHighLevelAction;

			switch (requiredCondition)
			{
				case ePlayerCondition.OnFoot:
					return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.OnFoot;
                case ePlayerCondition.Swimming:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.Swimming;
                case ePlayerCondition.ClimbingLadder:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder;
                case ePlayerCondition.Sidling:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.Sidling;
                case ePlayerCondition.SlipSlide:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.SlipSlide;
                case ePlayerCondition.Mantelling:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.Mantelling;
                case ePlayerCondition.Crouching:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.Crouching;
                case ePlayerCondition.Crawling:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.Crawling;
                case ePlayerCondition.StuckInPlace:
                    return highLevelAction == StateDrivenCharacterBase.eHighLevelAction.StuckInPlace;
                // Falling and fall recovery are read from the character's own flags rather than
                // from its high-level action.
                case ePlayerCondition.Falling:
                    return AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.IsFalling;
                case ePlayerCondition.RecoveryAfterFall:
                    return AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.InLandingRecoveryAfterFall;
			}

			return false;
        }

		private bool lockParticle;

		void SetItemsWanted(bool testPassed)
		{
			// For OnEnter and OnExit, a failing test leaves objects and particles as they are, so
			// whatever a pass switched stays switched; it only rearms the play-once latch.
			if(!testPassed && ((int)test > 1))
			{
				lockParticle = false;
				return;	//this is a single shot test
            }

			foreach (GameObject item in activateObjects)
			{
				item.EnsureActive(testPassed);
			}
			foreach (GameObject item in disableObjects)
			{
				item.EnsureActive(!testPassed);
			}


			if (testPassed)
			{
				// lockParticle makes playParticles start once per unbroken run of passing frames
				// instead of restarting them every frame.
				if (!lockParticle)
				{
					lockParticle = true;
					foreach (ParticleSystem item in playParticles)
					{
						if (item)
						{
							item.Play();
						}
					}
				}
				foreach (ParticleSystem item in stopParticles)
				{
					if (item)
					{
						if (item.isPlaying)
						{ 
							item.Stop();
						}
                    }
                }
            }
			else
			{
                // Only WhenInside and WhenNotInside reach here on a failure, stopping the
                // particles a pass started.
                foreach (ParticleSystem item in playParticles)
				{
					if (item)
					{
						if (item.isPlaying)
						{ 
							item.Stop();
						}
					}
				}

				lockParticle = false;
            }
		}
	}
}
