/*
 * Runs scripted AI commands for an entity. RunAICommand checks that a command is ready, or that
 * debug is set, and sorts it into one of three kinds: delay, game-object or fire-event. It acts on
 * the command only when debug is off. A delay command is parked in activeDelayCommand with a
 * countdown. OnUpdate reduces that countdown each frame and, when it runs out, invokes and clears
 * the command's completion callback. In debug mode the method only reports whether the command
 * would run, with no side effects.
 */
using System;
using UnityEngine;
using Obi;

namespace brivatia
{
	[AddComponentMenu("brivatia/Entity/EntityComponentAIBaseBehaviours")]
	public class EntityComponentAIBaseBehaviours : EntityComponent
	{
		/// <summary>
		/// Seconds left before the parked delay command completes; it is only meaningful while
		/// activeDelayCommand is set.
		/// </summary>
		protected float delayNextCommandCountdown = 0;
		protected EntityAICommandDelayNextCommand activeDelayCommand = null;

		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			UpdateDelayCommands(elapsed);
		}

        void UpdateDelayCommands(float elapsed)
        {
            // Nothing happens unless a delay is pending. A delayPeriod of zero therefore completes
            // on the first update after the command is run.
            if(activeDelayCommand)
            {
                // The countdown can overshoot below zero in one step: 0.05 left with an elapsed of
                // 0.1 gives -0.05, and the command completes that same frame.
                if (delayNextCommandCountdown > 0.0f)
                    delayNextCommandCountdown -= elapsed;

                if(delayNextCommandCountdown <= 0.0f)
                {
                    // The field is cleared before the callback runs, so a callback that starts a
                    // new delay through RunAICommand is not wiped out afterwards.
                    var completedCommand = activeDelayCommand;
                    activeDelayCommand = null;
                    completedCommand.onCommandComplete(completedCommand);
                    // Dropping the subscribers stops a reused command asset from firing stale
                    // callbacks or piling up handlers added by the wrapper overload.
                    completedCommand.onCommandComplete = null;
                }
            }
        }

		/// <summary>
		/// This is an empty hook for subclasses.
		/// </summary>
		public virtual void OnAIControlBoxCancelled(AIControlBox box)
		{
		}

		/// <summary>
		/// This is a scratch target for the ref parameter when the caller doesn't need the instant
		/// flag; each call overwrites it.
		/// </summary>
		private bool tempInstantCommandRef = false;
		public bool RunAICommand(EntityAICommand command, bool debug = false, EntityAICommand.OnCommandComplete runMethodOnCompletion = null)
		{
			if (runMethodOnCompletion != null)
			{
				// The += adds a subscriber on every call. In this class, subscribers are cleared
				// only when a delay command completes.
				command.onCommandComplete += runMethodOnCompletion;
			}

			return RunAICommand(command, ref tempInstantCommandRef, debug);
		}

        public virtual bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug = false)
        {
            bool commandRun = false;
            // The flag defaults to the command's AsyncCommand value. Fire-event commands force it
            // to true.
            instantCommand = command.AsyncCommand;
            // Debug bypasses ReadyToFire, and any command kind other than the three listed returns
            // false.
            if (command.ReadyToFire || debug)
            {
                if (command is EntityAICommandDelayNextCommand)
                    commandRun = true;
                else if (command is EntityAICommandGameObjectCommand)
                    commandRun = true;
                else if (command is EntityAICommandFireEvent)
                {
                    commandRun = true;
                    instantCommand = true;
                }

                if (!debug)
                {
                    if (command is EntityAICommandDelayNextCommand)
                    {
                        var delayCommand = command as EntityAICommandDelayNextCommand;
                        activeDelayCommand = delayCommand;
                        delayNextCommandCountdown = delayCommand.delayPeriod;
                        // With delayPeriod 2, additionalRandomDelay 1 and Random.value 0.5, the
                        // countdown becomes 0.5 + 2 = 2.5 seconds.
                        if (delayCommand.additionalRandomDelay > 0.0f)
                            delayNextCommandCountdown = (UnityEngine.Random.value * delayCommand.additionalRandomDelay) + delayCommand.delayPeriod;                        
                    }
                    else if (command is EntityAICommandGameObjectCommand)
                    {
                        OnGameObjectCommand(command as EntityAICommandGameObjectCommand);
                    }
                    else if (command is EntityAICommandFireEvent)
                    {
                        var fireEventCommand = command as EntityAICommandFireEvent;
                        // The event is raised on the owning entity's game object.
                        EventManager.FireEvent(owner.gameObject, fireEventCommand.m_Event);
                        instantCommand = true;
                    }
                }
            }

            // This runs for every call. It logs only real runs, not debug checks or rejected
            // commands.
            DoDebugHouseKeeping(debug, commandRun, command);

            return commandRun;
        }

		protected void DoDebugHouseKeeping(bool debug, bool commandRun, EntityAICommand command)
		{
			// Logging is gated by the editor debug setting, so it costs nothing otherwise.
			if (!HelperEditorSettings.DebugShowEntityDebug)
				return;

			if (!debug && commandRun)
			{
                string str = command.DebugGetAsHumanReadable();
				owner.AddDebugAICommandLogging(str);
			}
		}

        /// <summary>
        /// This is an empty validation hook for subclasses, given the owner's name.
        /// </summary>
        public virtual void ValidateActions(string entityOwnerName)
        {
        }

        void OnGameObjectCommand(EntityAICommandGameObjectCommand gameObjectCommand)
        {
            // If the target can't be resolved, the command silently does nothing.
            var transform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(gameObjectCommand.Target);
            if (transform)
            {
                switch (gameObjectCommand.command)
                {
                    case EntityAICommandGameObjectCommand.eCommand.Enable:
                        transform.gameObject.EnsureActive(true);
                        break;
                    case EntityAICommandGameObjectCommand.eCommand.Disable:
                        transform.gameObject.EnsureActive(false);
                        break;
                    case EntityAICommandGameObjectCommand.eCommand.Destroy:
                        // Destruction is routed through the entity manager rather than done
                        // directly.
                        AppManagerSomerville.singleton.gameStatus.entityManager.TriggerDestroyGameObject(transform.gameObject);
                        transform = null;
                        break;
                }
            }
        }
	}
}
