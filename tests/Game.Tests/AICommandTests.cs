// The AI command framework and control boxes (AIControlBox -> EntityComponentAIManager -> behaviours).
using System;
using System.Collections.Generic;
using System.Reflection;
using brivatia;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Scene content for the AI jobs' tests (14-18), placed in the loaded level as its scene file would hold it.</summary>
    static class AIScene
    {
        /// <summary>An object built inactive, filled by build, moved into the level scene, then woken there.</summary>
        public static GameObject Place(string name, Vector3 position, Action<GameObject> build)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            build(go);
            SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName(BootAssets.LevelSceneName));
            go.SetActive(true);
            return go;
        }

        /// <summary>A component on its own child object, as the game's entity components sit.</summary>
        public static T Part<T>(GameObject parent) where T : Component
        {
            return BootAssets.Child(parent, typeof(T).Name).AddComponent<T>();
        }

        /// <summary>An entity placed in the level: an EntityBase, its components built on it by build.</summary>
        public static T Entity<T>(string name, Vector3 position, Action<GameObject> build) where T : EntityBase
        {
            T entity = null;
            Place(name, position, go =>
            {
                entity = go.AddComponent<T>();
                entity.useDebugDialog = false;
                build(go);
            });
            return entity;
        }

        /// <summary>An AI-driven entity: its EntityComponentAIManager with the given behaviours under it (it gathers them from
        /// its children).</summary>
        public static EntityBase Npc(string name, Vector3 position, params Type[] behaviours)
        {
            return Entity<EntityBase>(name, position, go =>
            {
                GameObject manager = Part<EntityComponentAIManager>(go).gameObject;
                foreach (Type type in behaviours)
                {
                    BootAssets.Child(manager, type.Name).AddComponent(type);
                }
            });
        }

        /// <summary>A walking NPC as its prefab holds it: the AI manager with the navigation-interaction behaviours under it,
        /// driving a floating mover (the mover that needs no floor under it here, physics answering an empty world).</summary>
        public static EntityComponentAINavigationInteractionBehaviours Walker(string name, Vector3 position, out EntityBase entity)
        {
            EntityComponentAINavigationInteractionBehaviours nav = null;
            entity = Entity<EntityBase>(name, position, go =>
            {
                EntityComponentFloatingMover mover = Part<EntityComponentFloatingMover>(go);
                mover.maxSpeed = 2f;
                mover.acceleration = 4f;
                mover.faceDirectionOfTravel = true;
                GameObject manager = Part<EntityComponentAIManager>(go).gameObject;
                nav = Part<EntityComponentAINavigationInteractionBehaviours>(manager);
                nav.simpleMover = mover;
            });
            return nav;
        }

        /// <summary>A private serialized field set as the inspector would.</summary>
        public static void Set(object target, string field, object value)
        {
            Type type = target.GetType();
            FieldInfo info = null;
            while (info == null && type != null)
            {
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                type = type.BaseType;
            }
            info.SetValue(target, value);
        }

        /// <summary>A zone (ZoneBase with its ShapeCollection) holding one sphere of the given radius.</summary>
        public static ZoneBase Zone(string name, Vector3 centre, float radius)
        {
            ZoneBase zone = null;
            Place(name, centre, go =>
            {
                go.AddComponent<ShapeCollection>();
                zone = go.AddComponent<ZoneBase>();
                Part<ShapeSphere>(go).transform.localScale = Vector3.one * radius;
            });
            return zone;
        }

        public static T Command<T>(Action<T> set = null) where T : EntityAICommand
        {
            T command = ScriptableObject.CreateInstance<T>();
            if (set != null)
            {
                set(command);
            }
            return command;
        }

        /// <summary>An AIControlBox aimed at target, holding commands, with the given trigger and previous-action rule.</summary>
        public static AIControlBox ControlBox(string name, EntityBase target, AIControlBox.TriggerType trigger,
            AIControlBox.PreviousActionImpact onPrevious, params EntityAICommand[] commands)
        {
            AIControlBox box = null;
            Place(name, target.transform.position, go =>
            {
                box = go.AddComponent<AIControlBox>();
                box.targetAIObject = target.gameObject;
                box.trigger = trigger;
                box.onPreviousAction = onPrevious;
                box.m_Commands = new List<EntityAICommand>(commands);
            });
            return box;
        }
    }

    /// <summary>The exceptions the game's scripts log while it runs (the player loop logs them and goes on, as Unity
    /// does), from construction on.</summary>
    sealed class LoggedExceptions : IDisposable
    {
        readonly List<string> m_Logged = new List<string>();

        public LoggedExceptions()
        {
            Debug.logged += OnLogged;
        }

        void OnLogged(string text, LogType type)
        {
            if (type == LogType.Exception)
            {
                m_Logged.Add(text);
            }
        }

        public void AssertNone()
        {
            Assert.Empty(m_Logged);
        }

        public void Dispose()
        {
            Debug.logged -= OnLogged;
        }
    }

    /// <summary>Vectors equal within a distance.</summary>
    sealed class VectorNear : IEqualityComparer<Vector3>
    {
        readonly float m_Tolerance;

        public VectorNear(float tolerance)
        {
            m_Tolerance = tolerance;
        }

        public bool Equals(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude <= m_Tolerance;
        }

        public int GetHashCode(Vector3 v)
        {
            return 0;
        }
    }

    [Collection("Player loop")]
    public class AICommandTests
    {
        static EntityBase PlaceNpc()
        {
            return AIScene.Npc("Npc", new Vector3(3f, 0f, 0f), typeof(EntityComponentAIBaseBehaviours));
        }

        [Fact]
        public void ControlBoxRunsItsCommandsOnTheEntityAndReportsCompletion()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase npc = PlaceNpc();
                GameObject gate = AIScene.Place("Gate", Vector3.zero, go => { });
                EventData opened = EventManager.CreateEventData("gate_opened");
                int eventsHeard = 0;
                EventManager.AddEventListener(opened, () => eventsHeard++);

                AIControlBox box = AIScene.ControlBox("Box", npc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    AIScene.Command<EntityAICommandDelayNextCommand>(c => c.delayPeriod = 0.5f),
                    AIScene.Command<EntityAICommandGameObjectCommand>(c => { c.command = EntityAICommandGameObjectCommand.eCommand.Disable; c.Target = gate; }),
                    AIScene.Command<EntityAICommandFireEvent>(c => c.m_Event = opened));
                int completions = 0;
                box.onControlBoxComplete += () => completions++;

                game.Frames(10);
                Assert.Equal(AIControlBox.STATUS.Executing, box.m_Status);
                Assert.True(gate.activeSelf);
                Assert.Equal(0, eventsHeard);

                game.Frames(40);
                Assert.False(gate.activeSelf);
                Assert.Equal(1, eventsHeard);
                Assert.Equal(1, completions);
                Assert.True(box.IsAIControlBoxFinished());
                errors.AssertNone();
            }
        }

        static EntityAICommand Wait(float seconds)
        {
            return AIScene.Command<EntityAICommandDelayNextCommand>(c => c.delayPeriod = seconds);
        }

        /// <summary>A second box reaching an entity that is busy with a first one: Cancel stops the first (told how far it
        /// got), Delay runs first and sends the first back to its start, WaitUntilDone queues behind it.</summary>
        [Theory]
        [InlineData(AIControlBox.PreviousActionImpact.Cancel, true, 1)]
        [InlineData(AIControlBox.PreviousActionImpact.Delay, true, 2)]
        [InlineData(AIControlBox.PreviousActionImpact.WaitUntilDone, false, 2)]
        public void SecondBoxFollowsItsPreviousActionRule(AIControlBox.PreviousActionImpact rule, bool secondRunsNow, int queued)
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase npc = PlaceNpc();
                EntityComponentAIManager ai = npc.GetComponentInChildren<EntityComponentAIManager>();
                AIControlBox first = AIScene.ControlBox("First", npc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    Wait(1f), Wait(10f));
                game.Frames(70);
                Assert.Equal(2, ai.m_ControlBoxQueue[0].CommandExecutedIndex);

                AIControlBox second = AIScene.ControlBox("Second", npc, AIControlBox.TriggerType.OnEnable, rule, Wait(10f));
                game.Frames(2);

                Assert.Same(secondRunsNow ? second : first, ai.ActiveControlBox);
                Assert.Equal(queued, ai.m_ControlBoxQueue.Count);
                Assert.Equal(secondRunsNow ? AIControlBox.STATUS.Executing : AIControlBox.STATUS.Queued, second.m_Status);
                switch (rule)
                {
                    case AIControlBox.PreviousActionImpact.Cancel:
                        Assert.Equal(AIControlBox.eDebugStatus.CancelledBeforeCompleted, first.DebugStatus);
                        Assert.Equal(2, first.CancelledAtCommandExecutedIndex);
                        break;
                    case AIControlBox.PreviousActionImpact.Delay:
                        Assert.Equal(0, ai.m_ControlBoxQueue[1].CommandExecutedIndex);
                        break;
                    default:
                        Assert.Equal(2, ai.m_ControlBoxQueue[0].CommandExecutedIndex);
                        break;
                }
                errors.AssertNone();
            }
        }

        /// <summary>A command that no behaviour of the entity takes is skipped, and the box goes on at once.</summary>
        [Fact]
        public void CommandNoBehaviourTakesIsSkipped()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase npc = PlaceNpc();
                GameObject gate = AIScene.Place("Gate", Vector3.zero, go => { });
                AIControlBox box = AIScene.ControlBox("Box", npc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    AIScene.Command<EntityAICommandGoToTarget>(c => c.Target = gate),
                    AIScene.Command<EntityAICommandGameObjectCommand>(c => { c.command = EntityAICommandGameObjectCommand.eCommand.Disable; c.Target = gate; }));

                game.Frames(2);

                Assert.False(gate.activeSelf);
                Assert.True(box.IsAIControlBoxFinished());
                errors.AssertNone();
            }
        }

        /// <summary>A player-entered box waits for the player inside its zone, and a one-shot box switches itself off when
        /// the player leaves.</summary>
        [Fact]
        public void PlayerZoneBoxFiresOnEntryAndRetiresOnExit()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase npc = PlaceNpc();
                ZoneBase zone = AIScene.Zone("Zone", new Vector3(10f, 0f, 0f), 2f);
                AIControlBox box = AIScene.ControlBox("Box", npc, AIControlBox.TriggerType.OnPlayerEnter, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    Wait(10f));
                AIScene.Set(box, "zone", zone);

                game.Frames(5);
                Assert.Equal(AIControlBox.STATUS.Idle, box.m_Status);

                game.Player.transform.position = new Vector3(10f, 1f, 0f);
                game.Frames(2);
                Assert.Equal(AIControlBox.STATUS.Executing, box.m_Status);
                Assert.True(box.gameObject.activeSelf);

                game.Player.transform.position = new Vector3(0f, 1f, 0f);
                game.Frames(2);
                Assert.False(box.gameObject.activeSelf);
                errors.AssertNone();
            }
        }

        /// <summary>A patrol follows the player's zone: the owner is sent to the patrol point whose zone holds the player, and
        /// to the next one when the player moves into its zone.</summary>
        [Fact]
        public void PatrolSendsItsOwnerToThePointOfThePlayersZone()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase guard;
                AIScene.Walker("Guard", new Vector3(0f, 0f, 6f), out guard);
                ZoneBase nearZone = AIScene.Zone("NearZone", Vector3.zero, 3f);
                ZoneBase farZone = AIScene.Zone("FarZone", new Vector3(12f, 0f, 0f), 3f);
                GameObject near = null;
                GameObject far = null;
                AIScene.Place("Patrol", Vector3.zero, go =>
                {
                    go.AddComponent<EntityPatrolBase>().owner = guard.gameObject;
                    near = BootAssets.Child(go, "NearPoint");
                    near.transform.position = new Vector3(-3f, 0f, 6f);
                    near.AddComponent<EntityPatrolPoint>().activeWhenInZone = nearZone;
                    far = BootAssets.Child(go, "FarPoint");
                    far.transform.position = new Vector3(9f, 0f, 6f);
                    far.AddComponent<EntityPatrolPoint>().activeWhenInZone = farZone;
                });

                game.Frames(240);
                Assert.True(Vector3.Distance(guard.WorldPosition, near.transform.position) <= 1.1f);

                game.Player.transform.position = new Vector3(12f, 1f, 0f);
                game.Frames(600);
                Assert.True(Vector3.Distance(guard.WorldPosition, far.transform.position) <= 1.1f);
                errors.AssertNone();
            }
        }
    }
}
