// Designer logic-command sequences (LinearGameplayLogic running LogicCommand actions and conditions, ZoneBasedLinearGameplayLogic).
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class LogicCommandsTests
    {
        static readonly Vector3 ZoneCentre = new Vector3(-8f, 1f, 0f);

        static LinearGameplayLogic Logic(string name, params LogicCommand[] commands)
        {
            GameObject go = Level.Object(name, Vector3.zero);
            LinearGameplayLogic logic = go.AddComponent<LinearGameplayLogic>();
            logic.logicCommands = commands;
            return Level.Wake(logic);
        }

        static LogicCommand_Delay Delay(float seconds)
        {
            LogicCommand_Delay delay = ScriptableObject.CreateInstance<LogicCommand_Delay>();
            delay.delay = seconds;
            return delay;
        }

        static LogicCommand_ObjectActivation Activation(LogicCommand_ObjectActivation.ActivationMode mode, params GameObject[] targets)
        {
            LogicCommand_ObjectActivation activation = ScriptableObject.CreateInstance<LogicCommand_ObjectActivation>();
            activation.activationMode = mode;
            activation.targets = targets;
            return activation;
        }

        static LogicCommand_ObjectActivation Enable(GameObject target)
        {
            return Activation(LogicCommand_ObjectActivation.ActivationMode.Enable, target);
        }

        [Fact]
        public void SequenceWaitsForThePlayerInTheZoneThenDelaysThenActs()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("Yard", ZoneCentre, Vector3.one * 3f));
                GameObject door = Level.Object("Door", ZoneCentre);
                Transform gate = Level.Wake(Level.Object("Gate", Vector3.zero).transform);
                GameObject driverObject = Level.Object("GateDriver", Vector3.zero);
                AnimationDriverPosition driver = driverObject.AddComponent<AnimationDriverPosition>();
                driver.id = "yard_gate";
                driver.target = gate;
                Level.Wake(driver);

                LogicCommand_ZoneTrigger enter = ScriptableObject.CreateInstance<LogicCommand_ZoneTrigger>();
                enter.zone = zone;
                LogicCommand_TransmitValue open = ScriptableObject.CreateInstance<LogicCommand_TransmitValue>();
                open.id = "yard_gate";
                LinearGameplayLogic logic = Logic("YardLogic", enter, Delay(0.5f), Enable(door), open);

                game.Frames(10);
                Assert.Equal(0, logic.GetCurrentCommandIndex());

                Level.Teleport(game.Player, ZoneCentre);
                game.Frames(20);
                Assert.Equal(1, logic.GetCurrentCommandIndex());
                Assert.False(door.activeSelf);

                game.Frames(15);
                Assert.True(door.activeSelf);
                Assert.Equal(1f, gate.localPosition.y, 4);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>Stop rewinds to the first command and leaves the commands' state (a half-run delay keeps its time);
        /// Restart also resets every command.</summary>
        [Theory]
        [InlineData(false, 30, 1)]
        [InlineData(true, 30, 0)]
        [InlineData(true, 62, 1)]
        public void StopKeepsCommandStateWhileRestartResetsIt(bool restart, int framesAfter, int expectedIndex)
        {
            using (BootedGame game = new BootedGame())
            {
                LinearGameplayLogic logic = Logic("Timer", Delay(1f), Delay(100f));
                game.Frames(31);
                if (restart)
                {
                    logic.Restart();
                }
                else
                {
                    logic.Stop();
                    game.Frames(60);
                    Assert.Equal(0, logic.GetCurrentCommandIndex());
                    logic.Play();
                }
                game.Frames(framesAfter);
                Assert.Equal(expectedIndex, logic.GetCurrentCommandIndex());
            }
        }

        /// <summary>Named events between sequences: a listener hears the firing sequence, or, when it names a
        /// sender, only that sender.</summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("Announcer", true)]
        [InlineData("Stranger", false)]
        public void ListenerSequenceContinuesWhenItsEventIsFired(string senderName, bool heard)
        {
            using (BootedGame game = new BootedGame())
            {
                EventData bell = EventManager.CreateEventData("Bell_" + System.Guid.NewGuid().ToString("N"));
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                Level.Wake(Level.Object("Stranger", Vector3.zero).transform);
                LogicCommand_EventListener listen = ScriptableObject.CreateInstance<LogicCommand_EventListener>();
                listen.m_Event = bell;
                LogicCommand_FireEvent fire = ScriptableObject.CreateInstance<LogicCommand_FireEvent>();
                fire.m_Event = bell;

                LinearGameplayLogic listener = Logic("Listener", listen, Enable(lamp));
                LinearGameplayLogic announcer = Logic("Announcer", Delay(0.2f), fire);
                listen.m_Sender = senderName == null ? null : GameObject.Find(senderName);
                game.Frames(30);

                Assert.True(announcer.Ended());
                Assert.Equal(heard, lamp.activeSelf);
                Assert.Equal(heard, listener.Ended());
                EventManager.RemoveEventListener(bell, listen.m_Sender);
            }
        }

        /// <summary>A TransmitterValue condition waits until the transmitter's value comes into its range.</summary>
        [Fact]
        public void TransmitterValueConditionWaitsForTheRange()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = Level.Object("Valve", Vector3.zero);
                ValueTransmitter valve = go.AddComponent<ValueTransmitter>();
                valve.timeToReach = 1f;
                LogicCommand_TransmitterValue wait = ScriptableObject.CreateInstance<LogicCommand_TransmitterValue>();
                wait.transmitters = new Object[] { go };
                wait.range = new Vector2(0.75f, 1f);
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                Logic("ValveLogic", wait, Enable(lamp));
                game.Frames(2);
                Level.Wake(valve);

                game.Frames(40);
                Assert.False(lamp.activeSelf);
                game.Frames(10);
                Assert.True(lamp.activeSelf);
            }
        }

        /// <summary>Enable through a named reference: the object registered under it, switched off since, comes on.</summary>
        [Fact]
        public void EnableThroughANamedReferenceSwitchesTheRegisteredObjectOn()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference lampName = ScriptableObject.CreateInstance<NamedReference>();
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                lamp.AddComponent<NamedReferenceInstance>().namedReference = lampName;
                Level.Wake(lamp.transform);
                lamp.SetActive(false);
                LogicCommand_ObjectActivation enable = Activation(LogicCommand_ObjectActivation.ActivationMode.Enable);
                enable.targets = new Object[] { lampName };
                Logic("LampLogic", enable);
                game.Frames(2);
                Assert.True(lamp.activeSelf);
            }
        }

        /// <summary>A destroy command whose first target does not resolve (a named reference with nothing registered
        /// under it) still destroys the other target, and the sequence goes on.</summary>
        [Fact]
        public void DestroySkipsATargetThatDoesNotResolve()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference missing = ScriptableObject.CreateInstance<NamedReference>();
                GameObject crate = Level.Wake(Level.Object("Crate", Vector3.zero).transform).gameObject;
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                LogicCommand_DestroyObject destroy = ScriptableObject.CreateInstance<LogicCommand_DestroyObject>();
                destroy.action = LogicCommand_DestroyObject.Action.DestroyGameObject;
                destroy.targets = new Object[] { missing, crate };
                LinearGameplayLogic logic = Logic("Cleanup", destroy, Enable(lamp));
                game.Frames(3);

                Assert.True(crate == null);
                Assert.True(lamp.activeSelf);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>A move command whose first target does not resolve still moves the other target to the destination,
        /// and the sequence goes on.</summary>
        [Fact]
        public void MoveSkipsATargetThatDoesNotResolve()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference missing = ScriptableObject.CreateInstance<NamedReference>();
                GameObject crate = Level.Wake(Level.Object("Crate", Vector3.zero).transform).gameObject;
                Transform dock = Level.Wake(Level.Object("Dock", new Vector3(4f, 0f, 2f)).transform);
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                LogicCommand_MoveObject move = ScriptableObject.CreateInstance<LogicCommand_MoveObject>();
                move.targets = new Object[] { missing, crate };
                move.destination = dock;
                LinearGameplayLogic logic = Logic("Delivery", move, Enable(lamp));
                game.Frames(3);

                Assert.Equal(dock.position, crate.transform.position);
                Assert.True(lamp.activeSelf);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>A drone sequence for a drone without communication states is done on the next poll, and the sequence
        /// goes on.</summary>
        [Fact]
        public void DroneSequenceForADroneWithoutCommsFinishes()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityBase drone = AIScene.Entity<EntityBase>("MuteDrone", Vector3.zero, go => { });
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                LogicCommand_DronePlaySequence play = ScriptableObject.CreateInstance<LogicCommand_DronePlaySequence>();
                play.drone = drone.gameObject;
                play.sequence = ScriptableObject.CreateInstance<CommunicationSequence>();
                play.style = LogicCommand_DronePlaySequence.eStyle.TriggerSequenceAndWaitTillFinished;
                LinearGameplayLogic logic = Logic("DroneLogic", play, Enable(lamp));
                game.Frames(4);

                Assert.True(lamp.activeSelf);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>A reparent to a bone whose parent object does not resolve moves nothing, and the sequence goes on.</summary>
        [Fact]
        public void ReparentToABoneOfAParentThatDoesNotResolveMovesNothing()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference missing = ScriptableObject.CreateInstance<NamedReference>();
                GameObject crate = Level.Wake(Level.Object("Crate", Vector3.zero).transform).gameObject;
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                LogicCommand_ReparentToBone reparent = ScriptableObject.CreateInstance<LogicCommand_ReparentToBone>();
                reparent.targets = new Object[] { crate };
                reparent.newParentObject = missing;
                reparent.m_Bone = BipedSkeletonDefinition.eBone.RightHand;
                LinearGameplayLogic logic = Logic("HandOver", reparent, Enable(lamp));
                game.Frames(3);

                Assert.Null(crate.transform.parent);
                Assert.True(lamp.activeSelf);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>A reparent to a bone with its parent left null unparents its targets, as its tooltip says.</summary>
        [Fact]
        public void ReparentToBoneWithTheParentLeftNullUnparents()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject shelf = Level.Object("Shelf", Vector3.zero);
                GameObject crate = Level.Wake(Level.Object("Crate", Vector3.zero, shelf).transform).gameObject;
                LogicCommand_ReparentToBone reparent = ScriptableObject.CreateInstance<LogicCommand_ReparentToBone>();
                reparent.targets = new Object[] { crate };
                Logic("Unshelve", reparent);
                game.Frames(3);

                Assert.Null(crate.transform.parent);
            }
        }

        /// <summary>A wait for a placement goal user to be not attached passes at once for a user that is on no goal.</summary>
        [Fact]
        public void NotAttachedConditionPassesForAUserOnNoGoal()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject battery = Level.Object("Battery", Vector3.zero);
                battery.AddComponent<PlacementGoalUser>();
                Level.Wake(battery.transform);
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                LogicCommand_PlacementGoalUserStatus free = ScriptableObject.CreateInstance<LogicCommand_PlacementGoalUserStatus>();
                free.placementGoalUsers = new Object[] { battery };
                free.triggerMode = LogicCommand_PlacementGoalUserStatus.TriggerMode.IsNotAttached;
                LinearGameplayLogic logic = Logic("BatteryLogic", free, Enable(lamp));
                game.Frames(3);

                Assert.True(lamp.activeSelf);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>A wait for a target that was destroyed before the wait began passes at once.</summary>
        [Fact]
        public void DestroyedConditionPassesForATargetAlreadyGone()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject crate = Level.Wake(Level.Object("Crate", Vector3.zero).transform).gameObject;
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                Object.Destroy(crate);
                game.Frames(1);
                LogicCommand_ObjectIsDestroyed gone = ScriptableObject.CreateInstance<LogicCommand_ObjectIsDestroyed>();
                gone.targetObjects = new Object[] { crate };
                LinearGameplayLogic logic = Logic("AfterCrate", gone, Enable(lamp));
                game.Frames(3);

                Assert.True(lamp.activeSelf);
                Assert.True(logic.Ended());
            }
        }

        /// <summary>A conduit condition whose conduit is not there yet on the first poll waits for it, and passes once
        /// the conduit is placed.</summary>
        [Fact]
        public void ConduitConditionWaitsForAConduitPlacedLater()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference conduitName = ScriptableObject.CreateInstance<NamedReference>();
                GameObject lamp = Level.Object("Lamp", Vector3.zero);
                LogicCommand_ElectricalConduitStatus unpowered = ScriptableObject.CreateInstance<LogicCommand_ElectricalConduitStatus>();
                unpowered.electricalConduits = new Object[] { conduitName };
                unpowered.useMode = LogicCommand_ElectricalConduitStatus.UseMode.DoesNotHavePower;
                Logic("ConduitLogic", unpowered, Enable(lamp));
                game.Frames(3);
                Assert.False(lamp.activeSelf);

                GameObject cable = Level.Object("Cable", Vector3.zero);
                cable.AddComponent<ElectricalConduit>();
                cable.AddComponent<NamedReferenceInstance>().namedReference = conduitName;
                Level.Wake(cable.transform);
                game.Frames(3);
                Assert.True(lamp.activeSelf);
            }
        }

        static ZoneBasedLinearGameplayLogic ZoneLogic(ZoneBasedLinearGameplayLogic.eExecutionPeriod period, LogicCommand[] onEnter, LogicCommand[] inside, LogicCommand[] onExit)
        {
            ZoneBase zone = Level.Zone("Porch", ZoneCentre, Vector3.one * 3f);
            ZoneBasedLinearGameplayLogic logic = zone.gameObject.AddComponent<ZoneBasedLinearGameplayLogic>();
            logic.EXECUTE_PERIOD = period;
            logic.onEnter_LogicCommands = onEnter;
            logic.inside_LogicCommands = inside;
            logic.onExit_LogicCommands = onExit;
            return Level.Wake(logic);
        }

        /// <summary>Entering runs the enter list, then the inside list once; leaving runs the exit list, which re-arms it.</summary>
        [Fact]
        public void ZoneLogicRunsEnterInsideAndExitListsInTurn()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject porchLight = Level.Object("PorchLight", Vector3.zero);
                GameObject bell = Level.Object("Bell", Vector3.zero);
                LogicCommand_ObjectActivation ring = Activation(LogicCommand_ObjectActivation.ActivationMode.Toggle, bell);
                ZoneBasedLinearGameplayLogic logic = ZoneLogic(ZoneBasedLinearGameplayLogic.eExecutionPeriod.COMPLETE_SEQUENCE,
                    new LogicCommand[] { Enable(porchLight) }, new LogicCommand[] { ring },
                    new LogicCommand[] { Activation(LogicCommand_ObjectActivation.ActivationMode.Disable, porchLight) });
                game.Frames(5);
                Assert.False(porchLight.activeSelf);

                Level.Teleport(game.Player, ZoneCentre);
                game.Frames(10);
                Assert.True(porchLight.activeSelf);
                Assert.True(bell.activeSelf);
                Assert.Equal(ZoneBasedLinearGameplayLogic.eCommandSequence.IDLE, logic.GetCurrentSequence());

                Level.Teleport(game.Player, Vector3.zero);
                game.Frames(10);
                Assert.False(porchLight.activeSelf);

                Level.Teleport(game.Player, ZoneCentre);
                game.Frames(10);
                Assert.True(porchLight.activeSelf);
                Assert.False(bell.activeSelf);
            }
        }

        /// <summary>Leaving during the inside list: COMPLETE_SEQUENCE finishes it first, BREAK_ON_EXIT drops the rest.</summary>
        [Theory]
        [InlineData(ZoneBasedLinearGameplayLogic.eExecutionPeriod.COMPLETE_SEQUENCE, true)]
        [InlineData(ZoneBasedLinearGameplayLogic.eExecutionPeriod.BREAK_ON_EXIT, false)]
        public void LeavingMidSequenceFinishesOrBreaksIt(ZoneBasedLinearGameplayLogic.eExecutionPeriod period, bool finished)
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject alarm = Level.Object("Alarm", Vector3.zero);
                GameObject exitSign = Level.Object("ExitSign", Vector3.zero);
                ZoneLogic(period, new LogicCommand[0], new LogicCommand[] { Delay(0.5f), Enable(alarm) }, new LogicCommand[] { Enable(exitSign) });
                game.Frames(2);
                Level.Teleport(game.Player, ZoneCentre);
                game.Frames(10);
                Level.Teleport(game.Player, Vector3.zero);
                game.Frames(60);

                Assert.True(exitSign.activeSelf);
                Assert.Equal(finished, alarm.activeSelf);
            }
        }
    }
}
