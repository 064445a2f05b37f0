// Zone grab-interactibles, openables, buttons and receivers (BaseInteractible, OpenableBase and kinds, SimpleButton, BaseReceiver and kinds).
using System.Collections.Generic;
using System.Globalization;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class GrabInteractiblesTests
    {
        static readonly Vector3 Spot = new Vector3(0f, 1f, 12f);

        static T Openable<T>(string name, ZoneBase zone, float heaviness) where T : OpenableBase
        {
            GameObject go = Level.Object(name, Spot);
            T openable = go.AddComponent<T>();
            Level.Set(openable, "zone", zone);
            Level.Set(openable, "animCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Level.Set(openable, "heaviness", heaviness);
            return openable;
        }

        static OpenableDoor Door(string name, ZoneBase zone, float heaviness)
        {
            OpenableDoor door = Openable<OpenableDoor>(name, zone, heaviness);
            Level.Set(door, "doorHinge", Level.Object("Hinge", Spot, door.gameObject).transform);
            return Level.Wake(door);
        }

        static float Openness(OpenableBase openable)
        {
            return Level.Get<float>(openable, "openness");
        }

        /// <summary>An Input Manager axis set as the start's command sets it (`axis Mouse Y 1`).</summary>
        static void Axis(string axis, float value)
        {
            Assert.Null(Commands.Apply(("axis " + axis + " " + value.ToString(CultureInfo.InvariantCulture)).Split(' '), null));
        }

        /// <summary>Grab (held) inside the zone, then the right stick pushed for the given frames.</summary>
        static void GrabAndPush(BootedGame game, string axis, float value, int frames)
        {
            Input.SetKey(KeyCode.Space, true);
            game.Frames(2);
            Axis(axis, value);
            game.Frames(frames);
            Axis(axis, 0f);
        }

        [Fact]
        public void GrabbingAndPushingTheStickOpensTheDoor()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("DoorZone", Spot, Vector3.one * 3f));
                OpenableDoor door = Door("Door", zone, 0.2f);
                Transform hinge = door.transform.GetChild(0);
                Level.Teleport(game.Player, Spot + new Vector3(0f, 0f, -1f));
                game.Frames(2);

                GrabAndPush(game, "Mouse Y", 1f, 30);
                Assert.InRange(Openness(door), 0.2f, 0.4f);
                game.Frames(60);
                Axis("Mouse Y", 1f);
                game.Frames(60);
                Assert.Equal(1f, Openness(door));
                Assert.Equal(270f, hinge.localEulerAngles.y, 2);
            }
        }

        /// <summary>The stick must be held for the door's heaviness before it moves; letting go starts the wait again.</summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void HeavyDoorWaitsForAnUnbrokenPush(bool breakThePush, bool opened)
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("DoorZone", Spot, Vector3.one * 3f));
                OpenableDoor door = Door("Door", zone, 0.5f);
                Level.Teleport(game.Player, Spot);
                game.Frames(2);

                GrabAndPush(game, "Mouse Y", 1f, 24);
                if (!breakThePush)
                {
                    Axis("Mouse Y", 1f);
                }
                game.Frames(1);
                Axis("Mouse Y", 1f);
                game.Frames(24);
                Assert.Equal(opened, Openness(door) > 0f);
            }
        }

        /// <summary>Pushing against the open direction closes the door again, down to shut and no further.</summary>
        [Fact]
        public void PushingBackClosesTheDoorToShut()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("DoorZone", Spot, Vector3.one * 3f));
                OpenableDoor door = Door("Door", zone, 0f);
                Level.Teleport(game.Player, Spot);
                game.Frames(2);

                GrabAndPush(game, "Mouse Y", 1f, 30);
                float half = Openness(door);
                Axis("Mouse Y", -1f);
                game.Frames(15);
                Assert.InRange(Openness(door), half - 0.3f, half - 0.2f);
                game.Frames(60);
                Assert.Equal(0f, Openness(door));
            }
        }

        /// <summary>The grab must start inside the zone unless the interactible allows a pre-emptive grab (held on entry).</summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void GrabHeldBeforeEnteringCountsOnlyWhenPreemptive(bool preemptive, bool opened)
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("DoorZone", Spot, Vector3.one * 3f));
                OpenableDoor door = Openable<OpenableDoor>("Door", zone, 0f);
                Level.Set(door, "doorHinge", Level.Object("Hinge", Spot, door.gameObject).transform);
                Level.Set(door, "allowPreemptiveGrab", preemptive);
                Level.Wake(door);
                Input.SetKey(KeyCode.Space, true);
                Axis("Mouse Y", 1f);
                game.Frames(3);

                Level.Teleport(game.Player, Spot);
                game.Frames(20);
                Assert.Equal(opened, Openness(door) > 0f);
            }
        }

        /// <summary>Only one interactible is grabbed at a time: the other in the same zone lets go and stays shut.</summary>
        [Fact]
        public void OnlyOneInteractibleIsGrabbedAtATime()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("DoorZone", Spot, Vector3.one * 3f));
                OpenableDoor left = Door("Left", zone, 0f);
                OpenableDoor right = Door("Right", zone, 0f);
                Level.Teleport(game.Player, Spot);
                game.Frames(2);

                GrabAndPush(game, "Mouse Y", 1f, 20);
                Assert.True(Openness(left) > 0f ^ Openness(right) > 0f);
                Assert.Equal(0f, Mathf.Min(Openness(left), Openness(right)));
            }
        }

        /// <summary>A lever with a dummy: while grabbed the player is hidden and held at the dummy, and the lever's
        /// openness drives its receiver (a moving platform); letting go gives the player back.</summary>
        [Fact]
        public void LeverSwapsThePlayerForItsDummyAndDrivesItsReceiver()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("LeverZone", Spot, Vector3.one * 3f));
                OpenableLever lever = Openable<OpenableLever>("Lever", zone, 0f);
                Level.Set(lever, "leverHinge", Level.Object("Hinge", Spot, lever.gameObject).transform);

                GameObject dummyObject = Level.Object("JohnDummy", Spot + new Vector3(0.5f, -1f, 0f), lever.gameObject);
                DummyAnimator dummy = dummyObject.AddComponent<DummyAnimator>();
                List<Transform> poses = new List<Transform>();
                for (int i = 0; i < 3; i++)
                {
                    Transform pose = Level.Object("Pose" + i, Spot, lever.gameObject).transform;
                    Level.Object("Hand", Spot + new Vector3(0f, i * 0.1f, 0f), pose.gameObject);
                    pose.gameObject.SetActive(false);
                    poses.Add(pose);
                }
                Level.Set(dummy, "poses", poses);
                dummyObject.SetActive(false);
                Level.Set(lever, "johnDummy", dummy);

                GameObject platformObject = Level.Object("Platform", new Vector3(0f, 0f, 20f));
                ReceiverMovingPlatform platform = platformObject.AddComponent<ReceiverMovingPlatform>();
                Level.Set(lever, "receiver", platform);
                Level.Wake(platform);
                Level.Wake(lever);
                Level.Teleport(game.Player, Spot);
                game.Frames(2);

                GrabAndPush(game, "Mouse Y", 1f, 90);
                Assert.True(game.Player.isHidden);
                Assert.Equal(dummyObject.transform.position, game.Player.transform.position);
                Assert.Equal(5f, platformObject.transform.localPosition.y, 3);

                Input.SetKey(KeyCode.Space, false);
                game.Frames(2);
                Assert.False(game.Player.isHidden);
                Assert.False(dummyObject.activeSelf);
            }
        }

        /// <summary>A force rope needs no dummy, as a pull rope doesn't: grabbed, a jerk of the stick flings its value.</summary>
        [Fact]
        public void ForceRopeWithoutADummyIsFlungByAJerkOfTheStick()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("RopeZone", Spot, Vector3.one * 3f));
                PullRopeForce rope = Level.Object("Rope", Spot).AddComponent<PullRopeForce>();
                Level.Set(rope, "zone", zone);
                Level.Wake(rope);
                Level.Teleport(game.Player, Spot);
                game.Frames(2);

                GrabAndPush(game, "Mouse X", 0.1f, 2);
                Axis("Mouse X", -1f);
                game.Frames(10);
                Assert.True(Level.Get<float>(rope, "pulledValue") > 0.1f);
            }
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>Calling the elevator with a floor's button: the car travels from floor 0 to that floor, whose
        /// doors open while the ground floor's close.</summary>
        [Fact]
        public void FloorButtonBringsTheElevatorToItsFloor()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 shaft = new Vector3(-12f, 0f, 0f);
                GameObject doorPrefab = PrefabAssets.Create("ElevatorDoors");
                ElevatorDoors doors = doorPrefab.AddComponent<ElevatorDoors>();
                Level.Set(doors, "leftDoorPivot", Child(doorPrefab, "Left", Vector3.zero).transform);
                Level.Set(doors, "rightDoorPivot", Child(doorPrefab, "Right", Vector3.zero).transform);

                GameObject buttonPrefab = PrefabAssets.Create("ElevatorButton");
                ElevatorButton button = buttonPrefab.AddComponent<ElevatorButton>();
                GameObject buttonZone = Child(buttonPrefab, "Zone", new Vector3(1f, 1f, 0f));
                Child(buttonZone, "Cuboid", Vector3.zero).AddComponent<ShapeCuboid>().transform.localScale = Vector3.one * 1.5f;
                Level.Set(button, "zone", buttonZone.AddComponent<ZoneBase>());
                Level.Set(button, "rend", buttonPrefab.AddComponent<MeshRenderer>());

                GameObject carPrefab = PrefabAssets.Create("Elevator");
                RegularElevator elevator = carPrefab.AddComponent<RegularElevator>();
                Transform pivot = Child(carPrefab, "Car", Vector3.zero).transform;
                GameObject panelObject = Child(carPrefab, "Panel", Vector3.zero);
                ElevatorPanel panel = panelObject.AddComponent<ElevatorPanel>();
                Level.Set(panel, "elevator", elevator);
                Level.Set(panel, "maskWindow", Child(panelObject, "Mask", Vector3.zero).transform);
                Level.Set(panel, "johnHandPivot", Child(panelObject, "Hand", Vector3.zero).transform);
                Level.Set(panel, "buttons", new Renderer[] { Child(panelObject, "B0", Vector3.zero).AddComponent<MeshRenderer>(), Child(panelObject, "B1", Vector3.up).AddComponent<MeshRenderer>() });
                Level.Set(elevator, "pivot", pivot);
                Level.Set(elevator, "zone", Level.Wake(Level.Zone("Car", shaft + Vector3.up, new Vector3(2f, 2f, 2f))));
                Level.Set(elevator, "movements", new[] { new Vector3(0f, 4f, 0f) });
                Level.Set(elevator, "doorPrefab", doors);
                Level.Set(elevator, "buttonPrefab", button);
                Level.Set(elevator, "panel", panel);
                Level.Set(elevator, "speed", 2f);

                RegularElevator spawned = (RegularElevator)AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(elevator, shaft, Quaternion.identity);
                game.Frames(40);
                ElevatorDoors[] floorDoors = Level.Get<ElevatorDoors[]>(spawned, "doors");
                Transform car = spawned.transform.GetChild(0);
                Assert.Equal(-2f, floorDoors[0].transform.GetChild(0).localPosition.x, 3);
                Assert.Equal(0f, floorDoors[1].transform.GetChild(0).localPosition.x, 3);

                Level.Teleport(game.Player, shaft + new Vector3(1f, 5f, 0f));
                game.Frames(2);
                Input.SetKey(KeyCode.Space, true);
                game.Frames(60);
                Assert.InRange(car.localPosition.y, 1f, 3f);
                game.Frames(120);
                Assert.Equal(4f, car.localPosition.y, 3);
                Assert.Equal(0f, floorDoors[0].transform.GetChild(0).localPosition.x, 3);
                Assert.Equal(-2f, floorDoors[1].transform.GetChild(0).localPosition.x, 3);
            }
        }

        /// <summary>A button ramps its receiver from 0 to 1 after a press and then drops it back to 0; an enable
        /// receiver switches its targets on each threshold crossing.</summary>
        [Fact]
        public void ButtonPressRampsItsReceiverThroughTheThresholdAndBack()
        {
            using (BootedGame game = new BootedGame())
            {
                ZoneBase zone = Level.Wake(Level.Zone("ButtonZone", Spot, Vector3.one * 3f));
                GameObject light = Level.Object("Light", Spot);
                GameObject receiverObject = Level.Object("Wiring", Spot);
                ReceiverEnableObject wiring = receiverObject.AddComponent<ReceiverEnableObject>();
                Level.Set(wiring, "threshold", 0.5f);
                Level.Set(wiring, "targets", new[] { light });
                Level.Wake(wiring);

                GameObject go = Level.Object("Button", Spot);
                SimpleButton button = go.AddComponent<SimpleButton>();
                Level.Set(button, "zone", zone);
                Level.Set(button, "receiver", wiring);
                Level.Set(button, "visual", go.AddComponent<MeshRenderer>());
                Level.Wake(button);
                Level.Teleport(game.Player, Spot);
                game.Frames(2);

                Input.SetKey(KeyCode.Space, true);
                game.Frames(2);
                Input.SetKey(KeyCode.Space, false);
                game.Frames(16);
                Assert.True(light.activeSelf);
                game.Frames(20);
                Assert.False(light.activeSelf);
            }
        }
    }
}
