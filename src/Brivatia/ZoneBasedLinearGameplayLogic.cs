/*
 * Runs three lists of logic commands as an entity moves through the ZoneBase on this object:
 * on-enter, then inside, then on-exit after it leaves. Each DoUpdate finds the entity position,
 * from a cached Transform, from m_Entity or from the main player, and tells UpdateCommandLogic, a
 * state machine over ZONE_STATE, whether it is inside. RunCommands runs one command per update and
 * advances m_CurrentCommand, an index shared by the three lists. INSIDE_ZONE_EXECUTION_TYPE sets
 * whether inside commands run once or repeat, and EXECUTE_PERIOD whether leaving finishes or drops
 * the group in progress.
 */
using UnityEngine;

using System.Collections.Generic;

namespace brivatia
{
[RequireComponent(typeof(ZoneBase))]
public class ZoneBasedLinearGameplayLogic : LinearGameplayLogicBase
{
    public enum eCommandSequence
    {
        ON_ENTER,
        INSIDE,
        ON_EXIT,
        IDLE
    };

    public enum eExecutionPeriod
    {
        COMPLETE_SEQUENCE,
        BREAK_ON_EXIT
    };

    public enum eInsideZoneExecution
    {
        SINGLE, //< executes commands in the 'inside' group of command once. On exit the 'on_exit' group is run. This is the default behaviour
        UNTIL_EXIT, //< run 'inside' commands until exit from entity exits the zone.
        UNTIL_CANCELLED, //< run 'inside' commands until they are cancelled, NOT when NPC exists
    };

    public eInsideZoneExecution INSIDE_ZONE_EXECUTION_TYPE = eInsideZoneExecution.SINGLE;

    /// <summary>
    /// Starts IDLE and records which group is running; as a public field it is serialized, so a
    /// non-IDLE value set in the scene starts mid-sequence.
    /// </summary>
    public eCommandSequence ZONE_STATE = eCommandSequence.IDLE;
    public eExecutionPeriod EXECUTE_PERIOD = eExecutionPeriod.COMPLETE_SEQUENCE;
    
    [Tooltip("Default (no value set) will use the main player John")]
    public UnityEngine.Object m_Entity;
    /// <summary>
    /// Cached after the first successful resolve; a destroyed Transform tests false and is resolved
    /// again.
    /// </summary>
    private Transform entityInstance;

    public LogicCommand[] onEnter_LogicCommands;
    public LogicCommand[] inside_LogicCommands;
    public LogicCommand[] onExit_LogicCommands;

    /// <summary>
    /// Index into whichever list ZONE_STATE selects; set back to 0 at every group change.
    /// </summary>
    int m_CurrentCommand = 0;
    ZoneBase m_Area;
    List<LogicCommand> logicCommands = new List<LogicCommand>();

    /// <summary>
    /// Set after a SINGLE run of inside commands so an entity still inside sits in IDLE without
    /// restarting; the outside branch then moves from IDLE to ON_EXIT, and finishing ON_EXIT clears
    /// it.
    /// </summary>
    bool m_CommandsExecuted = false;
    /// <summary>
    /// Set while inside under UNTIL_CANCELLED and keeps the inside branch running after the entity
    /// leaves, until CancelCommands clears it or the execution type changes.
    /// </summary>
    bool m_RunUntilCancelled = false;

    /// <summary>
    /// Rebuilds one shared list on each read, in enter, inside, exit order; a list held from an
    /// earlier read is cleared and refilled by the next.
    /// </summary>
    public List<LogicCommand> LogicCommands
    {
        get
        {
            logicCommands.Clear();

            for (int i = 0; i < onEnter_LogicCommands.Length; i++)
            {
                logicCommands.Add(onEnter_LogicCommands[i]);
            }
            for (int i = 0; i < inside_LogicCommands.Length; i++)
            {
                logicCommands.Add(inside_LogicCommands[i]);
            }
            for (int i = 0; i < onExit_LogicCommands.Length; i++)
            {
                logicCommands.Add(onExit_LogicCommands[i]);
            }

            return logicCommands;
        }
    }

    public override eDebugStatus GetDebugInfo()
    {
        if (!isRunning)
        {
            return eDebugStatus.Ready;
        }
        else
        {
            return eDebugStatus.Started;
        }
    }

    /// <summary>
    /// True while the index is below the current group's length; IDLE is never running, and neither
    /// is the one update between a group's last command finishing and its transition.
    /// </summary>
    public bool isRunning
    {
        get
        {
            switch (GetCurrentSequence())
            {
                case eCommandSequence.INSIDE:
                    return m_CurrentCommand < inside_LogicCommands.Length;
                case eCommandSequence.ON_ENTER:
                    return m_CurrentCommand < onEnter_LogicCommands.Length;
                case eCommandSequence.ON_EXIT:
                    return m_CurrentCommand < onExit_LogicCommands.Length;
            }

            return false;
        }
    }

    void Awake()
    {
        m_Area = GetComponent<ZoneBase>();
    }

    protected override void DoUpdate(float elapsed)
    {
        if (AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown)
        {
            Vector3 entityPos = Vector3.zero;
            bool gotEntityPosition = false;

            if (entityInstance)
            {
                entityPos = entityInstance.position;
                gotEntityPosition = true;
            }
            else if (m_Entity != null)
            {
                // If m_Entity cannot be resolved, gotEntityPosition stays false and the entity
                // counts as outside.
                entityInstance = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Entity, true);
                if (entityInstance)
                {
                    entityPos = entityInstance.position;
                    gotEntityPosition = true;
                }
            }
            else
            {
                if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                    return; //We are not ready to use the player position as an entity yet

                entityInstance = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
                entityPos = entityInstance.position;
                gotEntityPosition = true;
            }

            UpdateCommandLogic(gotEntityPosition && m_Area.IsInside(entityPos));
        }
    }

    /// <summary>
    /// Run the current command in the array passed and advance
    /// currentCommand once it is done.
    /// </summary>
    /// <param name="commands">Array of commands</param>
    /// <param name="currentCommand">Command to run, advanced when done.</param>
    /// <returns>True once all commands have been run.</returns>
    bool RunCommands(LogicCommand[] commands, ref int currentCommand)
    {
        // An empty array returns true on the first call. Finishing takes one call more than the
        // command count: with two commands done at once, calls one and two move the index to 1 and
        // 2 and call three returns true.
        if (currentCommand < commands.Length)
        {
            int before = currentCommand;
            if (commands[currentCommand].DoneExecuting())
            {
                // currentCommand aliases the caller's index field, so it is advanced only if it
                // did not change during DoneExecuting.
                if ( before == currentCommand)
                    currentCommand++;
            }

            return false;
        }
        else
        {
            return true;
        }
    }

    void ResetCommands(LogicCommand[] commands)
    {
        for (int i = 0; i < commands.Length; ++i)
        {
            commands[i].Reset();
        }
    }

    void UpdateCommandLogic(bool insideZone)
    {
        // Switching the execution type away from UNTIL_CANCELLED drops any pending
        // run-until-cancelled.
        if (m_RunUntilCancelled && INSIDE_ZONE_EXECUTION_TYPE != eInsideZoneExecution.UNTIL_CANCELLED)
        {
            m_RunUntilCancelled = false;
        }

        if (insideZone || m_RunUntilCancelled)
        {
            //! Inside Zone! So we update the commands
            if (INSIDE_ZONE_EXECUTION_TYPE == eInsideZoneExecution.UNTIL_CANCELLED)
            {
                // Set again on every inside update, so CancelCommands only takes hold once the
                // entity is outside.
                m_RunUntilCancelled = true;
            }
            
            // There is no ON_EXIT case here: an entity that re-enters during the exit commands
            // pauses them until it leaves again.
            switch (ZONE_STATE)
            {
                case eCommandSequence.IDLE:
                    m_CurrentCommand = 0;

                    if (m_CommandsExecuted)
                        break; // Already did commands once

                    ZONE_STATE = eCommandSequence.ON_ENTER;
                    break;

                case eCommandSequence.ON_ENTER:
                    if (RunCommands(onEnter_LogicCommands, ref m_CurrentCommand))
                    {
                        ResetCommands(onEnter_LogicCommands);
                        m_CurrentCommand = 0;
                        // Inside commands are reset here, before each INSIDE group, which also
                        // covers a group left part-way under BREAK_ON_EXIT.
                        ResetCommands(inside_LogicCommands);
                        ZONE_STATE = eCommandSequence.INSIDE;
                    }
                    break;

                case eCommandSequence.INSIDE:
                    if (RunCommands(inside_LogicCommands, ref m_CurrentCommand))
                    {
                        ResetCommands(inside_LogicCommands);
                        m_CurrentCommand = 0;
                        // UNTIL_EXIT and UNTIL_CANCELLED stay in INSIDE and run the list again
                        // from its first command.
                        if (INSIDE_ZONE_EXECUTION_TYPE == eInsideZoneExecution.SINGLE)
                        {
                            ZONE_STATE = eCommandSequence.IDLE;
                            m_CommandsExecuted = true;
                        }
                    }
                    break;
            }
        }
        else
        {
            //! NOT inside. Goto exit commands
            switch (ZONE_STATE)
            {
                case eCommandSequence.IDLE:
                    // With no completed run there is nothing to exit from, so IDLE stays idle.
                    if (!m_CommandsExecuted)
                    {
                        break;
                    }

                    m_CurrentCommand = 0;
                    ZONE_STATE = eCommandSequence.ON_EXIT;
                    break;

                case eCommandSequence.ON_EXIT:
                    if (RunCommands(onExit_LogicCommands, ref m_CurrentCommand))
                    {
                        ResetCommands(onExit_LogicCommands);
                        m_CurrentCommand = 0;
                        m_CommandsExecuted = false;
                        ZONE_STATE = eCommandSequence.IDLE;
                    }
                    break;

                case eCommandSequence.INSIDE:
                    // COMPLETE_SEQUENCE keeps running the group after leaving and goes to ON_EXIT
                    // when it ends; BREAK_ON_EXIT goes there at once without finishing it.
                    if (EXECUTE_PERIOD == eExecutionPeriod.COMPLETE_SEQUENCE)
                    {
                        if (RunCommands(inside_LogicCommands, ref m_CurrentCommand))
                        {
                            ResetCommands(inside_LogicCommands);
                            m_CurrentCommand = 0;
                            m_CommandsExecuted = false;
                            ZONE_STATE = eCommandSequence.ON_EXIT;
                        }
                    }
                    else if (EXECUTE_PERIOD == eExecutionPeriod.BREAK_ON_EXIT)
                    {
                        m_CurrentCommand = 0;
                        m_CommandsExecuted = false;
                        ZONE_STATE = eCommandSequence.ON_EXIT;
                    }
                    break;

                // The same choice for a departure during the on-enter group; the inside group is
                // skipped either way.
                case eCommandSequence.ON_ENTER:
                    if (EXECUTE_PERIOD == eExecutionPeriod.COMPLETE_SEQUENCE)
                    {
                        if (RunCommands(onEnter_LogicCommands, ref m_CurrentCommand))
                        {
                            ResetCommands(onEnter_LogicCommands);
                            m_CurrentCommand = 0;
                            m_CommandsExecuted = false;
                            ZONE_STATE = eCommandSequence.ON_EXIT;
                        }
                    }
                    else if (EXECUTE_PERIOD == eExecutionPeriod.BREAK_ON_EXIT)
                    {
                        m_CurrentCommand = 0;
                        m_CommandsExecuted = false;
                        ZONE_STATE = eCommandSequence.ON_EXIT;
                    }
                    break;
            }
        }
    }

    public eCommandSequence GetCurrentSequence()
    {
        return ZONE_STATE;
    }

    public int GetCurrentCommand()
    {
        return m_CurrentCommand;
    }

    /// <summary>
    /// Apart from DoUpdate: resolves m_Entity again on each call, uses the player's WorldPosition
    /// rather than the cached PositionTracker, and returns false until the main player is ready
    /// even when m_Entity is set.
    /// </summary>
    public bool IsInside()
    {
        if (AppManagerSomerville.IsGameAndMainPlayerReady)
        {
            Vector3 entityPos = Vector3.zero;

            if (m_Entity != null)
            {
                Transform resolved = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Entity);
                if (!resolved)
                    return false;
                entityPos = resolved.position;
            }
            else
                entityPos = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().WorldPosition;

            return m_Area.IsInside(entityPos);
        }
        return false;
    }

    /// <summary>
    /// Only clears the flag; under UNTIL_CANCELLED it is set again on the next update while the
    /// entity is still inside.
    /// </summary>
    public void CancelCommands()
    {
        m_RunUntilCancelled = false;
    }
}
}
