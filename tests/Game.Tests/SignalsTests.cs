// Scene signal wiring: value transmitters/receivers by id (SceneCommunicatorManager, transmitters, receivers, AnimationDriver*) and named events (EventManager, EventSender).
using brivatia;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// These tests share the static SceneCommunicatorManager and EventManager, so they run one at a
    /// time with the others in the collection.
    /// </summary>
    [Collection("Player loop")]
    public class SignalsTests
    {
        /// <summary>A receiver that moves target along movement by the value it receives under id.</summary>
        static AnimationDriverPosition Lift(string id, Transform target, float turnOnDuration)
        {
            GameObject go = Level.Object("LiftDriver", Vector3.zero);
            AnimationDriverPosition driver = go.AddComponent<AnimationDriverPosition>();
            driver.id = id;
            // A received 1 moves the target 2 m up, and 0.5 moves it 1 m.
            driver.movement = new Vector3(0f, 2f, 0f);
            driver.target = target;
            driver.turnOnDuration = turnOnDuration;
            return driver;
        }

        [Fact]
        public void TransmitterRampDrivesTheReceiverWithItsId()
        {
            using (BootedGame game = new BootedGame())
            {
                Transform platform = Level.Wake(Level.Object("Platform", Vector3.zero).transform);
                // With zero duration, the driver follows each value it receives at once.
                Level.Wake(Lift("lift_a", platform, 0f));
                // This driver has a different id, so it must stay put.
                Level.Wake(Lift("lift_b", Level.Wake(Level.Object("Other", Vector3.zero).transform), 0f));

                GameObject go = Level.Object("Lever", Vector3.zero);
                ValueTransmitter lever = go.AddComponent<ValueTransmitter>();
                lever.id = "lift_a";
                lever.timeToReach = 1f;
                Level.Wake(lever);

                // 31 frames is about half of the 1 s ramp, so the platform is near 1 m of its 2 m.
                game.Frames(31);
                Assert.InRange(platform.localPosition.y, 0.8f, 1.2f);
                game.Frames(40);
                // Past the ramp's end, the platform is at the full 2 m.
                Assert.Equal(2f, platform.localPosition.y, 4);
                Assert.Equal(0f, GameObject.Find("Other").transform.localPosition.y);
            }
        }

        /// <summary>Transmit counts the receivers that handled the value, skipping the sender's own object; a repeated
        /// value is dropped by an animation driver, and a driver with a duration moves there over time.</summary>
        [Fact]
        public void TransmitCountsHandlersAndSkipsTheSendersOwnReceivers()
        {
            using (BootedGame game = new BootedGame())
            {
                Transform door = Level.Wake(Level.Object("Door", Vector3.zero).transform);
                AnimationDriverPosition slow = Level.Wake(Lift("gate", door, 0.5f));
                GameObject sender = Level.Object("Sender", Vector3.zero);
                // This receiver sits on the sender's own object, with the same id.
                sender.AddComponent<SceneCommunicatorReceiver>().id = "gate";
                sender.SetActive(true);
                game.Frames(1);

                // The sender's own receiver is skipped, so only the driver handles 1.
                Assert.Equal(1, SceneCommunicatorManager.Transmit("gate", 1f, sender));
                // With no sender given, both receivers handle 0.5.
                Assert.Equal(2, SceneCommunicatorManager.Transmit("gate", 0.5f));
                // The same 0.5 again is dropped by the driver as a repeat, so only the plain
                // receiver counts.
                Assert.Equal(1, SceneCommunicatorManager.Transmit("gate", 0.5f));
                Assert.Equal(0, SceneCommunicatorManager.Transmit("nobody", 1f));

                // Transmitting only sets a target; the driver with a 0.5 s duration has not moved
                // before a frame runs.
                Assert.Equal(0f, slow.GetCurrentValue());
                game.Frames(20);
                // The driver settles on 0.5, the last value, not 1, putting the door at 0.5 × 2 m
                // = 1 m.
                Assert.Equal(0.5f, slow.GetCurrentValue(), 4);
                Assert.Equal(1f, door.localPosition.y, 4);
            }
        }

        /// <summary>A digital driver takes only the ends of its input range; an in-between value keeps the last target,
        /// or, latched, the value it had reached.</summary>
        [Theory]
        [InlineData(false, 0.3f, 1f)]
        [InlineData(true, 0.3f, 0f)]
        [InlineData(false, 1.5f, 1f)]
        public void DigitalDriverSnapsToTheEndsOfItsRange(bool latched, float value, float expected)
        {
            using (BootedGame game = new BootedGame())
            {
                AnimationDriverPosition driver = Lift("hatch", Level.Wake(Level.Object("Hatch", Vector3.zero).transform), 1f);
                driver.mode = AnimationDriverBase.eMode.Digital;
                driver.stopIfInbetween = latched;
                Level.Wake(driver);
                game.Frames(1);

                // Both values arrive in one frame, before the driver has moved from 0. Unlatched,
                // 0.3 is in between, so the target stays 1. Latched, it stops where it is, still
                // 0. The value 1.5 lies past the top and snaps to 1.
                driver.OnReceive(1f);
                driver.OnReceive(value);
                game.Frames(90);
                Assert.Equal(expected, driver.GetCurrentValue(), 4);
            }
        }

        /// <summary>A retransmitter maps its input range onto its output range and forwards only changed values.</summary>
        [Fact]
        public void RetransmitterRemapsAndForwardsOnlyChanges()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = Level.Object("Relay", Vector3.zero);
                SceneCommunicatorRetransmitter relay = go.AddComponent<SceneCommunicatorRetransmitter>();
                relay.id = "crank";
                relay.inputRange = new MinMax(0f, 10f);
                relay.outputID = "bridge";
                // The output runs from 1 down to 0, so the mapping is inverted. 2.5 of 0–10 is a
                // quarter, giving 1 − 0.25 = 0.75, and the bridge rises 0.75 × 2 m = 1.5 m.
                relay.outputRange = new MinMax(1f, 0f);
                Level.Wake(relay);
                Transform bridge = Level.Wake(Level.Object("Bridge", Vector3.zero).transform);
                AnimationDriverPosition driver = Level.Wake(Lift("bridge", bridge, 0f));
                game.Frames(1);

                // The relay is the only receiver of "crank".
                Assert.Equal(1, SceneCommunicatorManager.Transmit("crank", 2.5f));
                Assert.Equal(0.75f, driver.GetCurrentValue(), 4);
                Assert.Equal(1.5f, bridge.localPosition.y, 4);
                // An unchanged value is not forwarded and counts no handler.
                Assert.Equal(0, SceneCommunicatorManager.Transmit("crank", 2.5f));
            }
        }

        /// <summary>Threshold events fire on crossings only, the threshold itself counting as above.</summary>
        [Fact]
        public void ThresholdReceiverFiresOnCrossingsOnly()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = Level.Object("Alarm", Vector3.zero);
                SceneCommunicatorReceiverThresholdEvent alarm = go.AddComponent<SceneCommunicatorReceiverThresholdEvent>();
                alarm.id = "pressure";
                // The threshold is private, so it is set as the inspector would.
                Level.Set(alarm, "threshold", 0.5f);
                int above = 0;
                int below = 0;
                Level.Get<UnityEvent>(alarm, "onReceiveWentAboveThreshold").AddListener(() => above++);
                Level.Get<UnityEvent>(alarm, "onReceiveWentBelowThreshold").AddListener(() => below++);
                Level.Wake(alarm);
                game.Frames(1);

                // With 0.5 counting as above: 0.2 is the first value and fires nothing, 0.5 goes
                // above, 0.9 stays above, 0.4 goes below, 0.1 stays below, and 0.6 goes above.
                // That makes two above and one below.
                foreach (float v in new[] { 0.2f, 0.5f, 0.9f, 0.4f, 0.1f, 0.6f })
                {
                    SceneCommunicatorManager.Transmit("pressure", v);
                }
                Assert.Equal(2, above);
                Assert.Equal(1, below);
            }
        }

        /// <summary>A resistance-cannon value transmitter skips an empty slot in its receivers list and still drives the
        /// receivers after it, every frame.</summary>
        [Fact]
        public void CannonValueTransmitterSkipsAnEmptyReceiverSlot()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                GameObject alarmObject = Level.Object("Alarm", Vector3.zero);
                SceneCommunicatorReceiverThresholdEvent alarm = alarmObject.AddComponent<SceneCommunicatorReceiverThresholdEvent>();
                Level.Set(alarm, "threshold", 0f);
                int above = 0;
                Level.Get<UnityEvent>(alarm, "onReceiveWentAboveThreshold").AddListener(() => above++);
                Level.Wake(alarm);
                GameObject go = Level.Object("CannonValues", Vector3.zero);
                ResistanceCannonValueTransmitter transmitter = go.AddComponent<ResistanceCannonValueTransmitter>();
                // Object here is UnityEngine.Object. The empty first slot must be passed over
                // without stopping the loop.
                transmitter.receivers = new Object[] { null, alarm };
                Level.Wake(transmitter);
                game.Frames(5);

                // The alarm is driven every frame for five frames yet fires once, because it fires
                // on crossings only.
                Assert.Equal(1, above);
                errors.AssertNone();
            }
        }

        /// <summary>A floor asked for while the lift travels is kept: the lift goes on to it once it arrives.</summary>
        [Fact]
        public void LiftGoesOnToAFloorAskedForWhileItTravels()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = Level.Object("Lift", Vector3.zero);
                Transform car = Level.Object("Car", Vector3.zero, go).transform;
                LiftSystem lift = go.AddComponent<LiftSystem>();
                lift.id = "lift";
                // This is off so the lift sends nothing at start.
                lift.transmitStartFloorToReceivers = false;
                lift.floors = new System.Collections.Generic.List<Transform>();
                for (int i = 0; i < 3; i++)
                {
                    // The floors sit at y = 0, 4 and 8 m.
                    lift.floors.Add(Level.Object("Floor" + i, new Vector3(0f, 4f * i, 0f), go).transform);
                }
                lift.liftParent = car.gameObject;
                lift.timePerFloor = 0.5f;
                Level.Wake(lift);
                game.Frames(10);

                SceneCommunicatorManager.Transmit("lift", 0.5f);
                game.Frames(5);
                Assert.True(lift.IsTravellingToFloor);
                // This floor is asked for while the lift is still travelling.
                SceneCommunicatorManager.Transmit("lift", 1f);
                game.Frames(60);

                Assert.False(lift.IsTravellingToFloor);
                Assert.Equal(2, lift.currentFloor);
                // Floor 2 is 8 m up.
                Assert.Equal(8f, car.position.y, 4);
            }
        }

        /// <summary>A script EventSender fires its events on its first update; a sender-specific listener hears only that
        /// sender, an any-sender listener hears every sender.</summary>
        [Fact]
        public void NamedEventReachesSenderSpecificAndAnySenderListeners()
        {
            using (BootedGame game = new BootedGame())
            {
                EventData opened = EventManager.CreateEventData("DoorOpened_" + System.Guid.NewGuid().ToString("N"));
                GameObject go = Level.Object("DoorEvents", Vector3.zero);
                EventSender sender = go.AddComponent<EventSender>();
                sender.m_Events.Add(opened);
                GameObject other = Level.Wake(Level.Object("Other", Vector3.zero).transform).gameObject;
                int fromDoor = 0;
                int fromOther = 0;
                int fromAny = 0;
                // This listener is bound to the door's object, so it hears only firings from that
                // object.
                EventManager.AddEventListener(opened, () => fromDoor++, go);
                EventManager.AddEventListener(opened, () => fromOther++, other);
                // With no object given, this listener hears every sender.
                EventManager.AddEventListener(opened, () => fromAny++);

                Level.Wake(sender);
                // Three frames show the sender fires once, not every frame.
                game.Frames(3);
                Assert.Equal(1, fromDoor);
                Assert.Equal(0, fromOther);
                Assert.Equal(1, fromAny);

                // Fired by name from the other object, this reaches the other's listener and the
                // any-sender one, but not the door's.
                EventManager.FireEvent(other, opened.name);
                Assert.Equal(1, fromOther);
                Assert.Equal(2, fromAny);
                // Each listener is removed with the same binding it was added with, since the
                // EventManager is shared.
                EventManager.RemoveEventListener(opened);
                EventManager.RemoveEventListener(opened, go);
                EventManager.RemoveEventListener(opened, other);
            }
        }

        /// <summary>A single-use activator whose first value is outside its range still activates once one inside comes.</summary>
        [Fact]
        public void SingleUseActivatorStillActivatesAfterAValueOutsideItsRange()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject light = Level.Object("Light", Vector3.zero);
                GameObject go = Level.Object("Activator", Vector3.zero);
                SceneCommunicatorReceiverActivator activator = go.AddComponent<SceneCommunicatorReceiverActivator>();
                activator.id = "switch";
                activator.singleUse = true;
                activator.itemsToEnable = new[] { light };
                Level.Wake(activator);
                game.Frames(1);

                // 0 lies outside the range, so nothing happens and the single use is not spent.
                SceneCommunicatorManager.Transmit("switch", 0f);
                Assert.False(light.activeSelf);
                SceneCommunicatorManager.Transmit("switch", 1f);
                Assert.True(light.activeSelf);
                // Having fired once, the single-use activator turns itself off.
                Assert.False(activator.enabled);
            }
        }

        /// <summary>A toggler that does not repeat sends each of its values once, then nothing more, also to a lever
        /// that holds it among its receivers and calls it directly.</summary>
        [Fact]
        public void TogglerWithoutRepeatSendsEachValueOnce()
        {
            using (BootedGame game = new BootedGame())
            {
                Transform crane = Level.Wake(Level.Object("Crane", Vector3.zero).transform);
                AnimationDriverPosition driver = Level.Wake(Lift("crane", crane, 0f));
                GameObject go = Level.Object("Toggler", Vector3.zero);
                SceneCommunicatorReceiverToggler toggler = go.AddComponent<SceneCommunicatorReceiverToggler>();
                toggler.id = "button";
                toggler.dataWeSend = new[] { 1f, 0.5f, 0f };
                toggler.transmitId = "crane";
                toggler.repeats = false;
                Level.Wake(toggler);
                game.Frames(1);

                // Each call to OnReceive with 1 then 0 counts as one press. Presses send 1, 0.5
                // and 0; after that, with no repeat, the driver stays at 0.
                foreach (float expected in new[] { 1f, 0.5f, 0f, 0f, 0f })
                {
                    toggler.OnReceive(1f);
                    toggler.OnReceive(0f);
                    Assert.Equal(expected, driver.GetCurrentValue(), 4);
                }
                // After its last value, the toggler turns itself off.
                Assert.False(toggler.enabled);
            }
        }
    }
}
