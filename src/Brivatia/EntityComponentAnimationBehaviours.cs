/*
 * Defines the AI command types as ScriptableObjects, and a behaviour component that carries out
 * animator-control commands. Other command types go to the base behaviour chain. When a command's
 * AsyncCommand flag is off, the component holds it until the animator reports the reaction
 * animation finished, then calls its onCommandComplete callback once from OnUpdate. Each command
 * type builds its debug text through a shared helper that adds colour tags. TargetPositionList
 * picks the nearest active resolved transform, and APCTargetData is a plain settings holder read
 * by the command that references it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brivatia;
using UnityEngine.Scripting;
using System;
using UnityEngine.Events;

namespace brivatia
{
	public class EntityComponentAnimationBehaviours : EntityComponentAIBaseBehaviours
	{
		/// <summary>
		/// Fetched from the owner in OnOwnerInitialised. It may be missing, in which case
		/// parameters are not set and pending commands finish on the next update.
		/// </summary>
		public EntityComponentAnimatorControl animatorControl;

		/// <summary>
		/// Holds at most one command waiting for its animation to end. A later non-async animator
		/// command replaces it, and only the replacing command's callback is then fired from
		/// OnUpdate.
		/// </summary>
		protected EntityAICommand pendingAnimCommand;

		/// <summary>
		/// Clears the callback before dropping the reference, so a command still held elsewhere
		/// cannot be completed later through this component.
		/// </summary>
		public void KillAllPendingCommands()
        {
			// Uses Unity's object truthiness, which is false for null and for destroyed
			// ScriptableObjects.
			if (pendingAnimCommand)
            {
				pendingAnimCommand.onCommandComplete = null;
				pendingAnimCommand = null;
            }
        }

		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
			animatorControl = owner.GetEntityComponent<EntityComponentAnimatorControl>();
		}

		public override bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug = false)
		{
			bool commandRan = false;
			// A command that is not ReadyToFire skips this block and goes straight to the base
			// chain. In debug mode, ReadyToFire is ignored.
			if (command.ReadyToFire || debug)
			{
				if (!debug)
				{
					// no debug
					EntityAICommandAnimatorControl cmdAnimControl = command as EntityAICommandAnimatorControl;
					if (cmdAnimControl != null)
					{
						if (animatorControl)
						{
							// The command carries both a float and a bool value. Which one applies
							// to paramName is left to SetAnimParam.
							animatorControl.SetAnimParam(cmdAnimControl.paramName, cmdAnimControl.valueIfFloat, cmdAnimControl.valueIfBool);
						}

						// Counts as handled even when no animator component exists, so the base
						// chain never sees animator commands.
						commandRan = true;
						if (!command.AsyncCommand)
						{
							pendingAnimCommand = command;
						}
						// Async commands are reported as instant and never tracked. Non-async ones
						// report false here and complete later via OnUpdate.
						instantCommand = command.AsyncCommand;
					}
				}
				else
				{
					// debug
					if (command is EntityAICommandAnimatorControl)
					{
						// Debug only checks that this component could handle the type. Nothing is
						// applied to the animator.
						commandRan = true;
					}
				}
			}

			if (!commandRan)
			{
				// Reached for every command type other than EntityAICommandAnimatorControl, and
				// for any command that was not ready.
				commandRan = base.RunAICommand(command, ref instantCommand, debug);
			}

			return commandRan;
		}

		bool HasAnimFinishedPlaying
        {
			get
            {
				// Treats a missing animator as finished, so commands do not wait forever without
				// one.
				return !animatorControl || animatorControl.FinishedReactionAnim();
            }
        }

		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			// Checked once per update after the base update runs, so completion lags the animation
			// end by up to one frame.
			if (pendingAnimCommand && HasAnimFinishedPlaying)
			{
				EntityAICommand command = pendingAnimCommand;
				// Cleared before the callback runs, so a callback that immediately issues another
				// animator command can store a new pending command without it being wiped.
				pendingAnimCommand = null;

				owner.GetEntityComponent<EntityComponentAnimatorControl>();

				command.onCommandComplete.Invoke(command);
				command.onCommandComplete = null; // make sure its only called once
			}

			
		}

		public override void DoEditorOnlyDebugRender()
		{

		}
	}

	public class EntityComponentPCNavigationInteractionBehaviours : EntityComponentAINavigationInteractionBehaviours
    {
		public StateDrivenCharacterBase stateDrivenCharacter;
	}

	/// <summary>
	/// Base for all AI command data. AllowAsyncControl decides whether AsyncCommand is shown in the
	/// inspector. Subclasses either enable that choice or fix AsyncCommand to true in their
	/// constructors.
	/// </summary>
	[Serializable]
	public class EntityAICommand : ScriptableObject
	{
		public delegate void OnCommandComplete(EntityAICommand command);

		[HideInInspector]
		public bool AllowAsyncControl = false;

		[ConditionalHide("AllowAsyncControl")]
		public bool AsyncCommand = false;
		public bool AdvancedSettings = false;

		public bool ReadyToFire { get; set; } = true; // at start we are free to process it

		public OnCommandComplete onCommandComplete;

		/// <summary>
		/// The virtual call dispatches to the most derived override, which runs before the derived
		/// constructor body. Derived constructor settings such as AllowAsyncControl are therefore
		/// not yet applied when it runs.
		/// </summary>
		public EntityAICommand()
        {
			OnUserEditsCommand();
		}

        virtual public bool OnUserEditsCommand()
        {
			return false;
        }

		virtual public void Awake()
        {

        }

		virtual public string DebugGetAsHumanReadable()
        {
			return GetType().ToString();
        }

		/// <summary>
		/// Produces two leading spaces, the coloured command name, then the coloured data in
		/// parentheses. For example, an animator command with paramName Run, valueIfBool true and
		/// valueIfFloat 1 gives AnimatorControl(Run,True,1) with colour tags.
		/// </summary>
		public string DebugGetAsHumanReadable(string command, string data)
		{
			return $"  {UnityUtils.AddRichTextColourTag(command, AIControlBox.CommandInstructionColour)}({UnityUtils.AddRichTextColourTag(data, AIControlBox.CommandDataColour)})";
		}
	}

	[Serializable]
	public class EntityAICommandAnimatorControl : EntityAICommand
	{
		public string paramName;
		public bool valueIfBool;
		public float valueIfFloat;

		public EntityAICommandAnimatorControl() : base()
		{
			AllowAsyncControl = true;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				"AnimatorControl",
				$"{paramName},{valueIfBool},{valueIfFloat}");
		}
	}

	[Serializable]
	public class EntityAICommandDelayNextCommand : EntityAICommand
	{
		public float delayPeriod = 2.0f;
		public float additionalRandomDelay = 0.0f;
		public override string DebugGetAsHumanReadable()
		{
			// With delayPeriod 2 and additionalRandomDelay 1.5 this shows 2.0->3.5s. With no extra
			// delay it shows 2.0s.
			if(additionalRandomDelay > 0.0f)
            {
				return DebugGetAsHumanReadable("Delay", $"{delayPeriod:0.0}->{delayPeriod + additionalRandomDelay:0.0}s");
			}
			return DebugGetAsHumanReadable("Delay", $"{delayPeriod:0.0}s");
		}
	}

	[Serializable]
	public class EntityAICommandFireEvent : EntityAICommand
	{
		public EventData m_Event;

		public EntityAICommandFireEvent() : base()
		{
			// Fixed as async. AllowAsyncControl stays false, so the flag is not offered for
			// editing.
			AsyncCommand = true;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable("FireEvent", m_Event ? m_Event.name : "n/a");
		}
	}

	[Serializable]
	public class EntityAICommandFollowTarget : EntityAICommand
	{
		public enum eFollowStyle
		{
			AtTargetPosition,// intended to be close to target
			FollowOffsetA,
			FollowOffsetB,
			FollowOffsetC,
			FollowOffsetD,
			FollowBehind2m,
			FollowBehind4m,
			BentoFamilyFollowPosition,
			MaintainMinimumDistanceFromTarget,
			WhereWeAreNow, // follows the target with no offset and without turning the offset with it
		}

		/// <summary>
		/// Static, so one offset value is shared by every follow command.
		/// </summary>
		public static Vector3 BentoFamilyFollowOffset = new Vector3(-1.0f, 0.0f, 1.0f);

		[AddButton(AddTo.NewChild)]
		public UnityEngine.Object Target;
		public eFollowStyle style;

		/// <summary>
		/// Style value 8 is MaintainMinimumDistanceFromTarget, so the distance field is tied to
		/// that style.
		/// </summary>
		[ConditionalHide("style", 8)]
		public float minimumDistanceFromTarget;

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				"Follow",
				Target ? Target.name : "n/a");
		}
	}

	[Serializable]
	public class EntityAICommandGameObjectCommand : EntityAICommand
	{
		public enum eCommand
		{
			Enable,
			Disable,
			Destroy,
		};
		public eCommand command;
		[AddButton(AddTo.NewChild)]
		public UnityEngine.Object Target;

		public EntityAICommandGameObjectCommand() : base()
		{
			AsyncCommand = true;
			// Set explicitly, so this type is always async and not user-switchable.
			AllowAsyncControl = false;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				command.ToString(),
				Target ? Target.name : "n/a");
		}
	}

	[Serializable]
	public class EntityAICommandGoToTarget : EntityAICommand
	{
		public enum eGotoStyle
		{
			ExactlyAtTargetPosition,
			InFrontOfTarget,//Positive Z
			BehindTarget,//Negative Z
			LeftSideOfTarget,//Positive X
			RightSideOfTarget,//Negative X
			BestPositionForShowingMyCommunicationToTarget, // will offset to world left or right depending where the target is
			WorldLeftForCommunication,
			WorldRightForCommunication,
			WithinDistanceOfTargetPosition,
			EndUpFacingTargetsWayButStandOnPlayer, // no side offset: goes to the target itself, optionally ending on its yaw
		}
		[AddButton(AddTo.NewChild)]
		public UnityEngine.Object Target;
		public eGotoStyle style;
		public bool EndUpFacingTargetYaw;
		/// <summary>
		/// Style value 8 here is WithinDistanceOfTargetPosition, the only style that uses an
		/// allowance range.
		/// </summary>
		[ConditionalHide("style", 8)]
		public float AllowanceRange;
		public EntityAICommandGoToTarget() : base()
		{
			AllowAsyncControl = true;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				"Goto",
				$"{(Target ? Target.name : "n/a")}{(EndUpFacingTargetYaw ? " (Yaw)" : "")}");
		}
	}

	[Serializable]
	public class EntityAICommandGroupCommand : EntityAICommand
	{
		public enum eMode
		{
			JoinHiveMindGroup,
			LeaveHiveMindGroup,
		}
		public EntityAICommandGroupCommand.eMode mode;
		[AddButton(AddTo.NewChild)]
		public HiveMind hiveMind;

		public EntityAICommandGroupCommand() : base()
		{
			AsyncCommand = true;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				mode.ToString(),
				"");
		}
	}

	[Serializable]
	public class EntityAICommandInteraction : EntityAICommand
	{
		public enum eMode
		{
			StartInteracting,
			StopInteracting,
			SetInteractionToValueThenFinish,
		}
		public EntityAICommandInteraction.eMode mode;
		public UnityEngine.Object Target;

		/// <summary>
		/// Keyed on mode value 1 (StopInteracting), with Inverse set on the attribute.
		/// </summary>
		[ConditionalHide("mode",1, Inverse = true)]
		public float SetInteractionValue = -1;

		public EntityAICommandInteraction() : base()
		{
			AllowAsyncControl = true;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				mode.ToString(),
				Target ? Target.name : "");
		}
	}

	[Serializable]
	public class EntityAICommandSetLeadingMode : EntityAICommand
	{
		public enum eMode
		{
			NormalMovement,
			LeadingTarget,
		}

		public enum eSubmode
		{
			LeadTargetOnFlatTerrain,
			LeadTargetUpwards,
		}

		public EntityAICommandSetLeadingMode.eMode mode = eMode.LeadingTarget;
		public EntityAICommandSetLeadingMode.eSubmode subMode;
		/// <summary>
		/// These fields only relate to the LeadingTarget mode and are keyed on its integer value.
		/// </summary>
		[ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, (int)eMode.LeadingTarget)]
		public UnityEngine.Object target;

		[Header("Normally AI will slow up when running into a wall")]
		public bool _dontSlowDownForBlockers = true;
		[ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, (int)eMode.LeadingTarget)]
		public float slowWhenTargetThisFarAway = 6.0f;
		[ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, (int)eMode.LeadingTarget)]
		public float stopWhenTargetThisFarAway  = 8.0f;
		[ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, (int)eMode.LeadingTarget)]
		public bool onlyWhenTargetBehind = true;


		public EntityAICommandSetLeadingMode() : base()
		{
			
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				mode.ToString(), subMode.ToString());
		}
	}

	[Serializable]
	public class EntityAICommandSetLook : EntityAICommand
    {
        public enum eAction
        {
			SetLookAt,
			CancelLookAt,
			LookAtPlayerAndPlayerLookAtMe,
			CancelLookAtPlayerAndPlayerLookAtMe,
			DisableLookingAtPOIs,
			EnableLookingAtPOIs,
			SetQuickLooking,
			SetNormalLooking,
        }

		public eAction action;
		[AddButton(AddTo.NewChild)]
		[ConditionalHide("action", (int)eAction.SetLookAt)]
		public UnityEngine.Object Target;

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				action.ToString(),
				Target ? Target.name : "n/a");
		}
	}

	[Serializable]
	public class EntityAICommandSetSpeedLimit : EntityAICommand
    {
        public enum eMode
        {
			WalkOnly,
			NormalMovement,
			SetCustomMovementScale,
			GoFasterThanNormal,
		}

		public eMode mode;
		[ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, (int)eMode.SetCustomMovementScale)]
		public float transitionPeriod;
		[ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, (int)eMode.SetCustomMovementScale)]
		public float movementScale = 1.0f; // normally we dont have to use this and can set through the mode

		/// <summary>
		/// The scale suffix, for example x1.5, appears only for SetCustomMovementScale. Other modes
		/// pass empty data.
		/// </summary>
		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				mode.ToString(),
				mode== eMode.SetCustomMovementScale ? $"x{movementScale:0.0}" : "");
		}
	}

	[Serializable]
	public class EntityAICommandTeleport : EntityAICommand
	{
		[AddButton(AddTo.NewChild)]
		public UnityEngine.Object Target;
		public bool SetTargetRotation = true;
		public EntityAICommandTeleport() : base()
		{
			AsyncCommand = true;
		}

		public override string DebugGetAsHumanReadable()
		{
			return DebugGetAsHumanReadable(
				"Teleport",
				Target ? Target.name : "n/a");
		}
	}

	public class TargetPositionList : MonoBehaviour
	{
		public List<Transform> targets;

		/// <summary>
		/// Returns false with a null transform when no entry qualifies, including an empty list.
		/// </summary>
		public bool GetBestTarget(Vector3 position, out Transform bestTransform)
        {
			Transform foundBestEntity = null;
			float distanceToBestTarget = 0.0f;
			for (int i = 0; i < targets.Count; i++)
			{
				// Inactive entries are skipped before resolution, so a disabled marker is never
				// chosen.
				if (targets[i].gameObject.activeInHierarchy)
				{
					Transform resolvedTarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targets[i].gameObject, false);
					if (resolvedTarget)
					{
						// Squared distance keeps the same ordering as true distance without a
						// square root. From the origin, targets at (3,0,0) and (0,2,0) score 9 and
						// 4, so the second wins.
						float distance = (position - resolvedTarget.position).sqrMagnitude;
						// The first resolved target is always accepted, so the starting value of 0
						// never blocks it. On equal distances the earlier entry is kept.
						if (!foundBestEntity || distance < distanceToBestTarget)
						{
							foundBestEntity = resolvedTarget;
							distanceToBestTarget = distance;
						}
					}
				}
			}
			bestTransform = foundBestEntity ? foundBestEntity : null;
			return foundBestEntity != null;
		}
	}

	public class APCTargetData : MonoBehaviour
	{
		// stuff not suitable for AIControlBox but for an environmental thing (e.g. an APC) which will use a control box but have it's own settings
		public List<Transform> targets;
		/// <summary>
		/// Read alongside targets by the user of this data. The lists are separate, so their
		/// lengths are not tied together here.
		/// </summary>
		public List<float> timeToSpendAtTargets;

		
		[Header("Leave a value of 0 to use the default speed when going to target")]
		public List<float> speedToApproachTargets;

		[Header("Do we beam anything up e.g. Drones?")]
		public bool beamUpEntitiesWeComeAcross = false;
		public AssetTagID beamUpEntities;
		
		[Header("To make the APC loop through target forward and then back set this")]
		public bool pingPongThroughTargets = true;
		public bool pauseBeamIfTargetFound = true;
		
		[Header("How we deal with the player")]
		public bool enableKillingPlayer = true;
		public float timeInBeamTillPlayerLosesInput = 2.0f;
		public float timeInBeamTillPlayerKilled = 2.0f;

		[Header("Here we specify how the beam moves to targets")]
		public EaseTypes movementStyle = (EaseTypes)9;
		public float _defaultSpeed = 10.0f;
		[Header("How long the beam stops for once a beam up is triggered")]
		public float pausePeriodAfterBeamingUp = 1.0f;
		[Header("How long the beam stays another colour for once a beam up is triggered")]
		public float changeBeamColourPeriodAfterBeamingUp = 1.0f;
	}

	[Serializable]
	public class EntityAICommandSetAPCCommand : EntityAICommand
	{
		public enum eCommand
		{
			DisableBrain,
			DoBeamSearch,
		}
		public EntityAICommandSetAPCCommand.eCommand command;

		[AddButton(AddTo.NewChild)]
		public APCTargetData targetData;

		/// <summary>
		/// The transition period applies only to the DoBeamSearch command.
		/// </summary>
		[ConditionalHide("command", (int)eCommand.DoBeamSearch)]
		public float beamTransitionPeriod = 1.0f;
	}

}
