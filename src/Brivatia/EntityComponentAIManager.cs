/*
 * Queues AI control boxes for an entity and feeds their commands, one at a time, to the behaviour
 * components found under it. RunAIControlBox places a box in m_ControlBoxQueue according to its
 * onPreviousAction rule. RunAICommand then dispatches the head box's next command and advances in
 * one of two ways: through OnCommandComplete when the command signals completion, or straight away
 * when a behaviour reports async or no behaviour accepts the command. A finished box is removed
 * and the next one starts. OnOwnerInitialised must run before any dispatch, because it creates the
 * _whosWho owner map and collects the behaviours.
 */
using UnityEngine;
using System.Collections.Generic;
using Brivatia;

namespace brivatia
{
   /// <summary>
   /// Pairs a queued box with its progress: CommandExecutedIndex counts the commands already
   /// dispatched, so it is one past the command now running.
   /// </summary>
   public class AIControlBoxData : System.IEquatable<AIControlBoxData>
   {
      public AIControlBox AIControlBox;
      public int CommandExecutedIndex;

      public AIControlBoxData(AIControlBox aiControlBox, int index)
      {
         AIControlBox = aiControlBox;
         CommandExecutedIndex = index;
      }

      /// <summary>
      /// Matches only an AIControlBox argument that equals the wrapped box.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (!(obj is AIControlBox)) return false;
         return ((AIControlBox)obj).Equals(AIControlBox);
      }

      public override int GetHashCode()
      {
         return AIControlBox.GetHashCode();
      }

      /// <summary>
      /// Resolves to the AIControlBox overload below on the other entry, so two entries are equal
      /// when their wrapped boxes are equal.
      /// </summary>
      public bool Equals(AIControlBoxData controlBoxData)
      {
         return controlBoxData.Equals(AIControlBox);
      }
      public bool Equals(AIControlBox controlBox)
      {
         return controlBox.Equals(AIControlBox);
      }
   }
   /// <summary>
   /// Queue storage whose lookups and removals match entries by the wrapped box rather than by
   /// entry.
   /// </summary>
   public class AIControlBoxList : List<AIControlBoxData>
   {
      public bool Contains(AIControlBox controlBox)
      {
         foreach (AIControlBoxData controlData in this)
         {
            if (controlBox.Equals(controlData.AIControlBox)) return true;
         }
         return false;
      }

      public void Remove(AIControlBox controlBox)
      {
         // Walks backwards so RemoveAt does not shift entries still to be visited; every entry
         // wrapping the box is removed, not just the first.
         for (int i = Count - 1; i >= 0; i--)
         {
            if (controlBox.Equals(this[i].AIControlBox))
               RemoveAt(i);
         }
      }
   }
   public class EntityComponentAIManager : EntityComponent
   {
      /// <summary>
      /// Filled by FindBehaviours; each command is offered to these in list order.
      /// </summary>
      List<EntityComponentAIBaseBehaviours> m_AIBehaviours = new List<EntityComponentAIBaseBehaviours >();
      /// <summary>
      /// Index 0 is the box being executed; the rest wait their turn.
      /// </summary>
      public AIControlBoxList m_ControlBoxQueue = new AIControlBoxList();

      /// <summary>
      /// Returns the command the head box dispatched most recently, reading index - 1 because
      /// RunAICommand increments the index after dispatch; at index 0 nothing has run yet, so the
      /// first command is returned. Example: with three commands and index 3, the last dispatch was
      /// m_Commands[2]. OnCommandComplete compares against this to drop stale callbacks.
      /// </summary>
      public EntityAICommand ActiveAICommand
      {
         get
         {
            if (m_ControlBoxQueue.Count > 0 && m_ControlBoxQueue[0].CommandExecutedIndex <= m_ControlBoxQueue[0].AIControlBox.m_Commands.Count)
            {
               if (m_ControlBoxQueue[0].CommandExecutedIndex == 0) return m_ControlBoxQueue[0].AIControlBox.m_Commands[m_ControlBoxQueue[0].CommandExecutedIndex];
               return m_ControlBoxQueue[0].AIControlBox.m_Commands[m_ControlBoxQueue[0].CommandExecutedIndex - 1];
            }
            return null;
         }
      }

      public AIControlBox ActiveControlBox
      {
         get
         {
            if (m_ControlBoxQueue.Count > 0)
            {
               return m_ControlBoxQueue[0].AIControlBox;
            }

            return null;
         }
      }
      
      public bool m_DebugCommandExecution = false;

      /// <summary>
      /// Maps each command to its owning box, filled on first dispatch; a command later run by
      /// another box keeps its first owner.
      /// </summary>
      public Dictionary<EntityAICommand, AIControlBox> _whosWho;

      public override void OnOwnerInitialised(EntityBase _owner)
      {
         base.OnOwnerInitialised(_owner);

         // Created before any dispatch; RunAICommand writes to it without a null check.
         _whosWho = new Dictionary<EntityAICommand, AIControlBox>();
         
         FindBehaviours(_owner);
      }

      public List<EntityComponentAIBaseBehaviours> FindBehaviours(EntityBase _owner)
      {
         m_AIBehaviours.Clear();
         // Passing true includes inactive children, so disabled behaviours are collected too.
         var behaviours = transform.GetComponentsInChildren<EntityComponentAIBaseBehaviours>(true);
         var ownerName = _owner.name;
         foreach (EntityComponentAIBaseBehaviours b in behaviours)
         {
            m_AIBehaviours.Add(b);
               
            b.ValidateActions(ownerName);
         }

         // Returns the manager's own list instance, not a copy.
         return m_AIBehaviours;
      }

      public AIControlBox GetControlBoxForCommand(EntityAICommand command)
      {
         if (_whosWho != null)
         {
            if (_whosWho.ContainsKey(command))
            {
               return _whosWho[command];
            }
         }

         return null;
      }

      /// <summary>
      /// False both when the owning box has finished and when the command was never dispatched
      /// through the queue.
      /// </summary>
      public bool IsOwningAIControlBoxStillExecuting(EntityAICommand command)
      {
         AIControlBox controlBox = GetControlBoxForCommand(command);
         if (controlBox != null && !controlBox.IsAIControlBoxFinished())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// With an argument, the command bypasses the queue and _whosWho and is offered to behaviours
      /// until one accepts it.
      /// </summary>
      public bool RunAICommand(EntityAICommand fireCommandInstant = null)
      {
         bool wasExecuted = false;

         if (fireCommandInstant != null)
         {
            for (int i = 0; i < m_AIBehaviours.Count; i++)
            {
               // Once a behaviour accepts, the ternary skips calling the rest, so at most one
               // behaviour runs the command.
               wasExecuted = wasExecuted ? wasExecuted : m_AIBehaviours[i].RunAICommand(fireCommandInstant);
            }
         }
         else
         {
            if (m_ControlBoxQueue.Count > 0)
            {
               // The head is marked Executing on every call, including the call that finds it out
               // of commands just before marking it Idle.
               m_ControlBoxQueue[0].AIControlBox.m_Status = AIControlBox.STATUS.Executing;
               m_ControlBoxQueue[0].AIControlBox.SetDebugStatus(AIControlBox.eDebugStatus.Executing);
               if (m_ControlBoxQueue[0].CommandExecutedIndex < m_ControlBoxQueue[0].AIControlBox.m_Commands.Count)
               {
                  bool async = false;
                  int commandIndex = m_ControlBoxQueue[0].CommandExecutedIndex;

                  for (int i = 0; i < m_AIBehaviours.Count; i++)
                  {
                     EntityAICommand currentCommand = m_ControlBoxQueue[0].AIControlBox.m_Commands[commandIndex];
                     // A null command posts an error once per behaviour and is skipped, because
                     // wasExecuted stays false and the recursion below moves on.
                     if (currentCommand == null)
                     {
                        string message = $"{owner.name} has null AI command!";
                        DebugManager.PostErrorDialog(message, message, "Ok", true);
                     }
                     else
                     {
                        wasExecuted = wasExecuted ? wasExecuted : m_AIBehaviours[i].RunAICommand(currentCommand, ref async, false);

                        // Keeps the first box that dispatched this command as its owner.
                        if (!_whosWho.ContainsKey(currentCommand))
                        {
                           _whosWho.Add(currentCommand, m_ControlBoxQueue[0].AIControlBox);
                        }

                        if (m_DebugCommandExecution)
                        {
                           Debug.Log(m_AIBehaviours[i].name + " executing command: " +
                                     m_ControlBoxQueue[0].AIControlBox.m_Commands[commandIndex]);
                        }
                     }
                  }

                  // Advanced before completion handling so ActiveAICommand, which reads index - 1,
                  // already points at this command when OnCommandComplete checks it.
                  m_ControlBoxQueue[0].CommandExecutedIndex++;

                  if (wasExecuted && !async)
                  {
                     // Removing before adding keeps a single subscription when the same command
                     // runs again; the queue advances when the command raises onCommandComplete.
                     m_ControlBoxQueue[0].AIControlBox.m_Commands[commandIndex]
                        .onCommandComplete -= OnCommandComplete;
                     m_ControlBoxQueue[0].AIControlBox.m_Commands[commandIndex]
                        .onCommandComplete += OnCommandComplete;
                  }

                  // When a behaviour sets async, the manager does not wait: it completes the
                  // command at once, which passes the ActiveAICommand check and dispatches the
                  // next command.
                  if (wasExecuted && async)
                  {
                     OnCommandComplete(m_ControlBoxQueue[0].AIControlBox.m_Commands[commandIndex]);
                  }

                  // No behaviour took the command, so move to the next one; each skipped command
                  // adds one level of recursion.
                  if (!wasExecuted)
                  {
                     RunAICommand();
                  }
               }
               else
               {
                  // The index has reached the command count, so the box is finished: it is
                  // notified and removed, and the next queued box starts through recursion.
                  m_ControlBoxQueue[0].AIControlBox.m_Status = AIControlBox.STATUS.Idle;
                  m_ControlBoxQueue[0].AIControlBox.SetDebugStatus(AIControlBox.eDebugStatus.Finished);
                  m_ControlBoxQueue[0].AIControlBox.AIControlBoxComplete();
                  m_ControlBoxQueue.RemoveAt(0);
                  RunAICommand();
               }
            }
         }

         return wasExecuted;
      }

      /// <summary>
      /// Advances the queue only if the completed command is still the active one; callbacks from a
      /// box that was cancelled, delayed or removed in the meantime are dropped after
      /// unsubscribing.
      /// </summary>
      void OnCommandComplete(EntityAICommand command)
      {
         if (m_DebugCommandExecution)
         {
            Debug.Log(command + " complete");
         }

         if (command != null)
         {
            command.onCommandComplete -= OnCommandComplete;
         }

         if (command != ActiveAICommand) return;

         RunAICommand();
      }

      public void OnAIControlBoxCancelled(AIControlBox box)
      {
         for (int i = 0; i < m_AIBehaviours.Count; i++)
         {
            m_AIBehaviours[i].OnAIControlBoxCancelled(box);
         }
      }

      public void RunAIControlBox(AIControlBox controlBox)
      {
         // A box already in the queue is ignored, so requesting it again neither restarts nor
         // re-queues it.
         if (m_ControlBoxQueue.Contains(controlBox)) return;
         controlBox.m_Status = AIControlBox.STATUS.Queued;
         controlBox.SetDebugStatus(AIControlBox.eDebugStatus.Queued);
         switch (controlBox.onPreviousAction)
         {
            // Cancel: every queued box gets OnCancel with the number of commands it had
            // dispatched, then the queue holds only the new box.
            case AIControlBox.PreviousActionImpact.Cancel:
               for (int i = 0; i < m_ControlBoxQueue.Count; i++)
               {
                  if (m_ControlBoxQueue[i] != null && m_ControlBoxQueue[i].AIControlBox)
                  {
                     m_ControlBoxQueue[i].AIControlBox.OnCancel(m_ControlBoxQueue[i].CommandExecutedIndex);
                  }
               }

               m_ControlBoxQueue.Clear();
               m_ControlBoxQueue.Add(new AIControlBoxData(controlBox, 0));
               break;
            // Delay: the interrupted head is reset to index 0, so it restarts from its first
            // command after the new box finishes. The completion of its running command is later
            // ignored because that command is no longer active.
            case AIControlBox.PreviousActionImpact.Delay:
               if (m_ControlBoxQueue.Count > 0)
               {
                  m_ControlBoxQueue[0].CommandExecutedIndex = 0;
               }

               m_ControlBoxQueue.Insert(0, new AIControlBoxData(controlBox, 0));
               break;
            case AIControlBox.PreviousActionImpact.WaitUntilDone:
               m_ControlBoxQueue.Add(new AIControlBoxData(controlBox, 0));
               break;
         }

         // Cancel and Delay put the new box at the head, so dispatch starts now; WaitUntilDone
         // starts only when the queue was empty, otherwise the running chain reaches it later.
         if (controlBox.onPreviousAction == AIControlBox.PreviousActionImpact.Cancel ||
             controlBox.onPreviousAction == AIControlBox.PreviousActionImpact.Delay || 
             m_ControlBoxQueue.Count == 1)
         {
            RunAICommand();
         }
      }

      /// <summary>
      /// Removes every entry for the box without cancelling it or starting the next box; if it was
      /// the head, the queue waits until something calls RunAICommand.
      /// </summary>
      public void RemoveAIControlBox(AIControlBox controlBox)
      {
         if (m_ControlBoxQueue == null) return;
         if (m_ControlBoxQueue.Contains(controlBox))
         {
            m_ControlBoxQueue.Remove(controlBox);
         }
      }
   }

}
