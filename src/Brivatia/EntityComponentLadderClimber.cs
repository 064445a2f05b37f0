using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif


namespace brivatia
{
#if UNITY_EDITOR
	using UnityEditor;
#endif

	public class EntityComponentLadderClimber : EntityComponent
	{
		public bool showLadderDebug;

		[Header("EntityComponentLadderClimber")]
		public bool requireUserInputToStartLadderClimbUp = true;
		public bool requireUserInputToStartLadderClimbDown = false;	// If true Down is as hard as Up to start

		[Space]
		public Rigidbody owningRigidBody;
		public StateDrivenCharacterBase stateDrivenCharacterBase;

		//	Position and dimensions data.
		//
		[Header("Disable side climb ?")]
		public bool _sideClimbDetectionAllowed = true;

		Vector3 ladderBottomDetectorOffset = new Vector3(0, 0.5f,  0);
		Vector3 ladderTopDetectorOffset    = new Vector3(0,-0.5f, 0.75f);

		Vector3 ladderTopDetectorSideOnOffset = new Vector3(0, -0.5f, -1.25f);

		float LadderHeight { get; set; } = -1;
		Vector3 LadderBase { get; set; }	// Base of ladder in centre.

		[Header("How long we lerp to position/rotation during mounts")]
		public float getOnLadderBottomLerpPeriod = 0.2f;
		public float getOnLadderTopLerpPeriod = 0.2f;
		public float distanceFromZoneFrontWhenOnLadder = -0.6f;

		//	Position and dimensions data.
		//
		public Vector3 idealTopDismountOffset = new Vector3(0,0, 1.5f);         //	The ideal position where the centre point of the player should be.
		public Vector3 idealBottomDismountOffset = new Vector3(0, 0, 0);        //	The reasnably ideal point from where we'd like to move the player off onto the ground.


		public float ladderDismountAtBottomPeriod = 0.4f;
		const float _ladderDismountAtBottomSnapToFloorTime = 0.23333333f;
		const float __earlyClimbPeriod = 0.2f;
		const float __getOnLadderBottomPeriodAnimPeriod = 0.667f;
		const float __getOnLadderTopPeriodAnimPeriod = 1.5f;

		[Header("Height at which player will dismount ladder at bottom")]
		public float ladderBottomDismountHeight = 0.9F;

		const float _ladderDismountAtTopPeriod = 1.4166666f;

		[Header("Height from top at which player will dismount ladder at top")]
		public float ladderTopDismountHeight = 1.5F;

		[Header("How quickly to lerp onto the ladder axis")]
		public float tlerpPositionToLadderRate = 10f;
		public float tlerpRotateToLadderRate = 1080;

		const float maxFacingWithinAngle = 91;

		public float playerRungOffsetY = 0.18f;

		//	Position and dimensions data.
		//

		eMode mode = eMode.Ready;
		float modeTimer;
		public enum eMode
		{
			None=0,
			Ready,
			GetOnLadderTop,
			GetOnLadderBottom,
			OnLadder,
			ExitingAtTop,
			ExitingAtBottom,
			LadderDisappears,
			Finish
		}

		ShapePrimitive ladderShape;

		Vector3 ladderLerpStartPosition;
		Quaternion ladderLerpStartRotation;

		EntityComponentPathFollower pathFollower;
		EntityComponentSedimentMovementInhibitor sedimentMovementInhibitor;


		//	Animation data
		//
		[Header("Animation Data")]
		public string animTriggerLadderActionStart = "trigger_start_ladder_action";
		public string animTriggerLadderActionEnd = "trigger_end_ladder_action";

		public string animTriggerLadderUp = "intend_up";
		public string animTriggerLadderDown = "intend_down";
		public string animContextIntLadderMount = "ladder_context_int";

		public int animContextMountTop = 1;     // Must match expectations in anim
		public int animContextMountBottom;

		public int animContextExitTop;
		public int animContextExitBottom = 1;


		float totalTimeOnLadder;
		bool weMountedLadderAtBottom;


		private void DoReset()
		{

		}


		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			pathFollower = owner.GetEntityComponent<EntityComponentPathFollower>();
			sedimentMovementInhibitor = owner.GetEntityComponent<EntityComponentSedimentMovementInhibitor>();

			DoReset();
		}
		public override void OnReset()
		{
			DoReset();
		}
		public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
		{
			DoReset();
		}
		public override void OnUpdate(float elapsed)
		{
			EntityPlayer entityPlayer = owner as EntityPlayer;

			PlayerCharacterInputState input = stateDrivenCharacterBase.GetHistoricInput(0);

			{
				bool resetInput = false;

				if (!stateDrivenCharacterBase.IsUserInputAllowed())      // Are we allowed to read input from the owner ?
				{
					resetInput = true;
				}

				if (sedimentMovementInhibitor && sedimentMovementInhibitor.shouldMovementBeInhibited)
				{
					resetInput = true;
				}
	
				if (resetInput)
					input.Reset();
			}

			UpdateLadderClimb(elapsed, entityPlayer, input);
		}
		bool ClimbStartUserInputActive(PlayerCharacterInputState input)
		{
			return input.actionAHeld || input.actionBHeld;
		}
		bool InputIntendUp(PlayerCharacterInputState input)
		{
			return input.primaryY > 0.5f;
		}
		bool InputIntendDown(PlayerCharacterInputState input)
		{
			return input.primaryY < -0.5f;
		}
		Vector3 LadderBottomDetectionPoint()
		{
			return OwnerPositionTracker.rotation * ladderBottomDetectorOffset + OwnerPositionTracker.position;
		}
		Vector3 LadderTopDetectionPoint()
		{
			return OwnerPositionTracker.rotation * ladderTopDetectorOffset + OwnerPositionTracker.position;
		}

		Vector3 LadderTopDetectionSideOnPoint()
		{
			Quaternion camRot = AppManager.MainCamera.transform.rotation;

			return camRot * ladderTopDetectorSideOnOffset + OwnerPositionTracker.position;
		}
		bool IsInNoDismountZone()
		{
			if (ShapeManager.IsInside("no_dismount_ladder_zone", OwnerPositionTracker.position))
			{
				return true;
			}

			return false;
		}
		bool hasSeenAnimTag;
		const string animTag = "LADDER_MOUNT";
		void CheckAnimTag()
		{
			if (!hasSeenAnimTag)
			{
				if (Utils.CheckAnimatorTag(stateDrivenCharacterBase.ikManager.owningAnimator, 0, animTag))
				{
					hasSeenAnimTag = true;
				}
			}
		}
		bool showTagError = true;
		void UpdateLadderClimb(float elapsed, EntityPlayer entityPlayer, PlayerCharacterInputState input)
		{
			bool updateMoveUp = false;
			bool updateMoveDown = false;

			eMode newMode = eMode.None;

			if (mode == eMode.OnLadder || mode == eMode.GetOnLadderBottom || mode == eMode.GetOnLadderTop)
			{
				totalTimeOnLadder += elapsed;
			}
			else
			{
				totalTimeOnLadder = 0;
			}

			switch (mode)
			{
				case eMode.Ready:
					{
						hasSeenAnimTag = false;
						showTagError = true;

						if (showLadderDebug)
						{
							DebugManager.DrawArrow(OwnerPositionTracker.position, LadderBottomDetectionPoint(), Color.blue);
							DebugManager.DrawArrow(OwnerPositionTracker.position, LadderTopDetectionPoint(), Color.green);
							DebugManager.DrawArrow(OwnerPositionTracker.position, LadderTopDetectionSideOnPoint(), Color.red);
						}

						if (IsClimbLadderAllowed())
						{
							if (ShapeManager.IsInside("ladder_zone", LadderBottomDetectionPoint(), out ladderShape))   // Is the bottom of the ladder covering the player ?
							{
								bool performClimb = false;

								if (requireUserInputToStartLadderClimbUp)
								{
									performClimb = ClimbStartUserInputActive(input);
								}
								else
								{
									performClimb = true;
								}

								if (performClimb)
								{
									if (IsFacingTarget(maxFacingWithinAngle))
									{
										stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerLadderActionEnd);
										stateDrivenCharacterBase.ikManager.owningAnimator.SetInteger(animContextIntLadderMount, animContextMountBottom);
										stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animTriggerLadderActionStart);

										entityPlayer.SetPhysicsWanted(false);

										ladderLerpStartPosition = entityPlayer.WorldPosition;
										ladderLerpStartRotation = entityPlayer.WorldRotation;

										OnStartOrEnd(true);
										weMountedLadderAtBottom = true;

										newMode = eMode.GetOnLadderBottom;
									}
								}
							}

							if (newMode == eMode.None)
							{
								bool performClimb = false;

								if (requireUserInputToStartLadderClimbDown)
								{
									performClimb = ClimbStartUserInputActive(input);
								}
								else
								{
									performClimb = true;
								}

								if (performClimb)
								{
									if ((ShapeManager.IsInside("ladder_zone", LadderTopDetectionPoint(), out ladderShape) && IsFacingTarget(maxFacingWithinAngle, true)) ||		// Is the top of the ladder covering the player?
										(_sideClimbDetectionAllowed && ShapeManager.IsInside("ladder_zone", LadderTopDetectionSideOnPoint(), out ladderShape)))				// Side-on climbing from the top ?
									{
										float height;
										float distanceFromTop;

										HeightUpLadder(ladderShape, OwnerPositionTracker.position, out height, out distanceFromTop);

										if (distanceFromTop <= 1.0f)		// We don't want him to get on the ladder if he's already really close to the top.
										{
											stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerLadderActionEnd);
											stateDrivenCharacterBase.ikManager.owningAnimator.SetInteger(animContextIntLadderMount, animContextMountTop);
											stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animTriggerLadderActionStart);

											entityPlayer.SetPhysicsWanted(false);

											ladderLerpStartPosition = entityPlayer.WorldPosition;
											ladderLerpStartRotation = entityPlayer.WorldRotation;

											OnStartOrEnd(true);
											weMountedLadderAtBottom = false;

											newMode = eMode.GetOnLadderTop;
										}
									}
								}
							}

							if (ladderShape)
							{
								LadderHeight = ladderShape.transform.localScale.y;
								LadderBase = ladderShape.transform.position + new Vector3(0, -LadderHeight * 0.5f, 0);
							}
						}

						break;
					}

				case eMode.GetOnLadderBottom:
					{
						CheckAnimTag();

						float anim = Mathf.Min(1, modeTimer / getOnLadderBottomLerpPeriod);

						if (modeTimer >= __getOnLadderBottomPeriodAnimPeriod-__earlyClimbPeriod)
						{
							newMode = eMode.OnLadder;
						}

						LerpOnToLadder(anim, true);

						break;
					}
				case eMode.GetOnLadderTop:
					{
						CheckAnimTag();

						float anim = Mathf.Min(1, modeTimer / getOnLadderTopLerpPeriod);

						if (modeTimer >= __getOnLadderTopPeriodAnimPeriod - __earlyClimbPeriod)
						{
							newMode = eMode.OnLadder;
						}

						LerpOnToLadder(anim, true);

						break;
					}

				case eMode.OnLadder:
					{
						if (!hasSeenAnimTag)
						{
							OnStartOrEnd(false);
							newMode = eMode.Finish;
							break;
						}

						if (ladderShape == null || ladderShape.enabled == false)
						{
							newMode = eMode.LadderDisappears;
						}
						else
						{
							float height = ladderShape.transform.localScale.y;
							bool shortLadder = height < 2.5f;

							LerpOnToLadder(1, true);
							{
								bool longEnoughOnLadder = false;

								if (weMountedLadderAtBottom)
								{
									longEnoughOnLadder = totalTimeOnLadder > __getOnLadderBottomPeriodAnimPeriod;
								}
								else
								{
									longEnoughOnLadder = totalTimeOnLadder > __getOnLadderTopPeriodAnimPeriod;
								}

								bool dismountCheck1 = (weMountedLadderAtBottom && !shortLadder) || longEnoughOnLadder;
								bool dismountCheck2 = (!weMountedLadderAtBottom && !shortLadder) || longEnoughOnLadder;

								float heightUp;
								float distanceFromTop;
								HeightUpLadder(ladderShape, OwnerPositionTracker.position, out heightUp, out distanceFromTop);

								float rungHeight = 0.3f;
								Vector3 ladderBase = ladderShape.transform.position + new Vector3(0, -height * 0.5f, 0);
								float playerHeightUp = OwnerPositionTracker.position.y - ladderBase.y;

								int currentRung = 0;
								if (playerHeightUp > 0)
								{
									currentRung = (int)((playerHeightUp + currentRung * 0.5f) / rungHeight);
								}

								if (showLadderDebug)
								{
									Vector3 ladderTopPoint = ladderShape.transform.rotation * idealTopDismountOffset + ladderShape.transform.position;
									ladderTopPoint.y += height * 0.5f;
									DebugManager.DrawStar(Vector3.up, ladderTopPoint, 0.7f, 0.3f, 10, Color.green);

									ladderTopPoint = ladderShape.transform.rotation * idealBottomDismountOffset + ladderShape.transform.position;
									ladderTopPoint.y -= height * 0.5f;
									DebugManager.DrawStar(Vector3.up, ladderTopPoint, 0.7f, 0.3f, 10, Color.yellow);

									ladderTopPoint = ladderBase + new Vector3(0, height - ladderTopDismountHeight, 0);
									DebugManager.DrawArrow(ladderBase, ladderTopPoint, Color.magenta);

									Vector3 p = ladderBase;
									p.y = entityPlayer.WorldPosition.y + playerRungOffsetY;

									Vector3 offs = OwnerPositionTracker.rotation * Vector3.right * __earlyClimbPeriod;
									DebugManager.DrawArrow(p + offs, p - offs, Color.green);	// Player height

									offs = OwnerPositionTracker.rotation * Vector3.right * 0.1f;
									int numRungs = (int)(height / rungHeight) + 1;
									for (int c = 0; c < numRungs; c++)
									{
										float h = rungHeight * c;
										p = ladderBase;
										p.y += h;

										DebugManager.DrawArrow(p + offs, p - offs, currentRung == c ? Color.blue : Color.grey);
									}
								}

								if (dismountCheck1 && longEnoughOnLadder)
								{
									if ((shortLadder || distanceFromTop <= ladderTopDismountHeight))
									{
										if (InputIntendUp(input))
										{
											if (IsInNoDismountZone() == false)
											{
												DoEndTrigger(true);
												newMode = eMode.ExitingAtTop;
											}

											break;
										}
									}
								}

								if (ladderShape.isActiveAndEnabled == false || ((dismountCheck2 && longEnoughOnLadder) && (shortLadder || heightUp <= ladderBottomDismountHeight) && InputIntendDown(input)))
								{
									if (IsInNoDismountZone() == false)
									{
										DoEndTrigger(false);
										newMode = eMode.ExitingAtBottom;
									}
								}
								else
								{
									if (shortLadder == false)
									{
										if ((InputIntendUp(input) && dismountCheck1) == true)
										{
											updateMoveUp = true;
										}

										if ((InputIntendDown(input) && dismountCheck2) == true)
										{
											updateMoveDown = true;
										}
									}
								}
							}
						}

						break;
					}

				case eMode.ExitingAtBottom:
					{
						newMode = DoDismountCheck(ladderDismountAtBottomPeriod);

						if (modeTimer >= _ladderDismountAtBottomSnapToFloorTime)
						{
							Vector3 p = OwnerPositionTracker.position;
							p.y = LadderBase.y;
							owner.MoveToNewPosition(p, false);
						}

					}
					break;

				case eMode.ExitingAtTop:
					{
						newMode = DoDismountCheck(_ladderDismountAtTopPeriod);
					}
					break;

				case eMode.LadderDisappears:
					{
						OnStartOrEnd(false);
						newMode = eMode.Finish;
					}
					break;

				case eMode.Finish:
					{
						stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerLadderActionStart);
						stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerLadderActionEnd);

						entityPlayer.SetPhysicsWanted(true);
						newMode = eMode.Ready;
					}
					break;
			}

			if (newMode != eMode.None)
			{
				mode = newMode;
				modeTimer = 0;
			}
			else
			{
				modeTimer += elapsed;
			}

			stateDrivenCharacterBase.ikManager.owningAnimator.SetBool(animTriggerLadderUp, updateMoveUp);
			stateDrivenCharacterBase.ikManager.owningAnimator.SetBool(animTriggerLadderDown, updateMoveDown);

			UpdateLadderIK(elapsed);

			debug_TimeSinceEndTrigger += elapsed;
		}

		float debug_TimeSinceEndTrigger = 99;
		float debug_TriggerTime;
		void DoEndTrigger(bool atTop)
		{
			debug_TimeSinceEndTrigger = 0;
			debug_TriggerTime = totalTimeOnLadder;

			stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animTriggerLadderActionEnd);
			stateDrivenCharacterBase.ikManager.owningAnimator.SetInteger(animContextIntLadderMount, atTop ? animContextExitTop : animContextExitBottom);
		}
		eMode DoDismountCheck(float animLength)
		{
			if (modeTimer >= animLength)
			{
				OnStartOrEnd(false);
				return eMode.Finish;
			}

			return eMode.None;
		}
		bool IsClimbLadderAllowed()
		{
			return stateDrivenCharacterBase.interactionController == null || stateDrivenCharacterBase.interactionController.IsInteractionPreventingClimbLadder() == false;
		}
		void OnStartOrEnd(bool start)
		{
			if (start)
			{
				if (pathFollower)
				{
					pathFollower.disablePathFollowing++;
				}
			}
			else
			{
				if (pathFollower)
				{
					pathFollower.disablePathFollowing--;
				}
			}
		}
		public bool IsClimbing { get { return mode != eMode.Ready && mode != eMode.Finish; } }

		public static Vector3 CalcIdealUserBasePosition(ShapePrimitive ladderShape, float distanceFromZoneFront)
		{
			return (ladderShape.transform.rotation * new Vector3(0, 0, ladderShape.transform.localScale.z * 0.5f + distanceFromZoneFront)) + ladderShape.transform.position;
		}

		void LerpOnToLadder(float anim, bool lerpRotationToo)
		{
			if (ladderShape == null)
			{
				return;
			}

			Vector3 ladderCharPosition = CalcIdealUserBasePosition(ladderShape, distanceFromZoneFrontWhenOnLadder);

			float oldY = OwnerPositionTracker.position.y;
			Vector3 newPosition = Vector3.Lerp(ladderLerpStartPosition, ladderCharPosition, anim);

			if (lerpRotationToo)
			{
				OwnerPositionTracker.rotation = Quaternion.Lerp(ladderLerpStartRotation, ladderShape.transform.rotation, anim);
			}

			newPosition.y = oldY;
			OwnerPositionTracker.position = newPosition;

			if (showLadderDebug)
			{
				DebugManager.DrawArrow(OwnerPositionTracker.position, newPosition, Color.red);
			}
		}

		bool IsFacingTarget(float maxAllowedAngle, bool invertFacing = false)
		{
			return Vector3.Angle(OwnerPositionTracker.forward, invertFacing ? -ladderShape.transform.forward : ladderShape.transform.forward) <= maxAllowedAngle;
		}

		public static void HeightUpLadder(ShapePrimitive shape, Vector3 position, out float heightUp, out float distanceFromTop)
		{
			if (!shape)
			{
				heightUp = -1;
				distanceFromTop = -1;
				return;
			}

			Vector3 delta = position - shape.transform.position;
			heightUp = delta.y + shape.transform.localScale.y * 0.5F;

			float ladderHeight = shape.transform.localScale.y;
			distanceFromTop = ladderHeight - heightUp;
		}

		public override void DoEditorOnlyDebugRender()
		{
			if (HelperEditorSettings.DebugShowAnimationDebug)
			{
			}
		}

		public override bool GetDebug(out string text)
		{
			if (IsClimbing)
			{
				float heightUp;
				float distanceFromTop;

				HeightUpLadder(ladderShape, OwnerPositionTracker.position, out heightUp, out distanceFromTop);

				text = $"Ladder:[{mode} hgt:{ladderShape.transform.localScale.y:0.0} up:{heightUp:0.0} down:{distanceFromTop:0.0}] ";

				if (totalTimeOnLadder > 0)
				{
					text += $"{(weMountedLadderAtBottom ? "GotOnAtBottom" : "GotOnAtTop")} {totalTimeOnLadder:0.0}s";
				}

				if (debug_TimeSinceEndTrigger < 2)
				{
					text += $"[{UnityUtils.AddRichTextColourTag("END", Color.red)}@{debug_TriggerTime:0.00}s]";
				}

				return true;
			}
			else
			{
				text = "";
				return false;
			}
		}
		void UpdateLadderIK(float elapsed)
		{
		}
		public bool AllowExternalRotation()
		{
			return mode == eMode.None || mode == eMode.Ready || mode == eMode.ExitingAtBottom || mode == eMode.Finish;
		}
	}

}
