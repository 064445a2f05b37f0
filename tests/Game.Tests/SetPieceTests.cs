// Bespoke level set-pieces - the reality-layers vehicle stream (frozen by red, melted by blue, crashes)
// and the reality pod, run by the level's logic steps.
using System;
using System.Collections.Generic;
using brivatia;
using SplineMesh;
using UnityEngine;
using Xunit;
using VehicleState = brivatia.RealityLayersVehicleOnSpline.eVehicleState;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class SetPieceTests
    {
        /// <summary>The road: a straight spline 100 m long, well away from the player.</summary>
        static Spline Road()
        {
            Spline spline = new GameObject("Road").AddComponent<Spline>();
            spline.nodes.Add(new SplineNode { position = new Vector3(0f, 0f, 50f), direction = new Vector3(10f, 0f, 50f) });
            spline.nodes.Add(new SplineNode { position = new Vector3(100f, 0f, 50f), direction = new Vector3(110f, 0f, 50f) });
            return spline;
        }

        /// <summary>The vehicle prefab: its death box, red and blue light receivers (solid to red at 0, to blue
        /// at 1), the objects the blue melt switches, and a half-second crash tumble.</summary>
        static RealityLayersVehicleOnSpline VehiclePrefab()
        {
            GameObject root = PrefabAssets.Create("Car");
            root.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 4f);
            RealityLayersVehicleOnSpline vehicle = root.AddComponent<RealityLayersVehicleOnSpline>();
            vehicle.redLightReceiver = Child(root, "RedReceiver").AddComponent<LightReceiver>();
            vehicle.redLightReceiver.solidity = 0f;
            vehicle.blueLightReceiver = Child(root, "BlueReceiver").AddComponent<LightReceiver>();
            vehicle.blueLightReceiver.solidity = 1f;
            vehicle.bluePowerEnablesObjects.Add(Child(root, "Melted"));
            vehicle.bluePowerEnablesObjects[0].SetActive(false);
            vehicle.bluePowerDisablesObjects.Add(Child(root, "Body"));
            vehicle.crashAnimPivot = Child(root, "Pivot").transform;
            vehicle.placeholderCrashAnim = AnimationCurve.Linear(0f, 0f, 0.5f, 40f);
            return vehicle;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static RealityLayersVehicleStream Stream(int vehicles, out GameObject afterStopped)
        {
            GameObject go = new GameObject("VehicleStream");
            go.SetActive(false);
            RealityLayersVehicleStream stream = go.AddComponent<RealityLayersVehicleStream>();
            stream.spline = Road();
            stream.spawnVehicleStyle = RealityLayersVehicleStream.eSpawnStyle.spawnSimultaneously;
            stream.numberOfVehiclesToSpawn = vehicles;
            stream.vehiclePrefabToSpawn = VehiclePrefab();
            afterStopped = new GameObject("Crossing");
            afterStopped.SetActive(false);
            stream.enableWhenAllVehiclesStopped.Add(afterStopped);
            go.SetActive(true);
            return stream;
        }

        static LinearGameplayLogic RoadLogic(RealityLayersVehicleStream stream, params LogicCommand_RealityLayersRoadAction.eAction[] actions)
        {
            List<LogicCommand> commands = new List<LogicCommand>();
            foreach (LogicCommand_RealityLayersRoadAction.eAction action in actions)
            {
                LogicCommand_RealityLayersRoadAction command = ScriptableObject.CreateInstance<LogicCommand_RealityLayersRoadAction>();
                command.vehicleStream = stream;
                command.action = action;
                commands.Add(command);
            }
            LinearGameplayLogic logic = new GameObject("RoadLogic").AddComponent<LinearGameplayLogic>();
            logic.logicCommands = commands.ToArray();
            return logic;
        }

        static List<RealityLayersVehicleOnSpline> Vehicles()
        {
            return new List<RealityLayersVehicleOnSpline>(UnityEngine.Object.FindObjectsOfType<RealityLayersVehicleOnSpline>());
        }

        [Fact]
        public void AVehicleFrozenByRedStopsTheStreamAndTheNextOneCrashesIntoIt()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject crossing;
                RealityLayersVehicleStream stream = Stream(2, out crossing);
                RoadLogic(stream, LogicCommand_RealityLayersRoadAction.eAction.StartSpawningVehicles);
                Assert.True(game.host.RunUntil(() => Vehicles().Count == 2, 10));
                game.Frames(10);
                Vector3 before = Vehicles()[0].transform.position;
                game.Frames(1);
                Assert.True(Vehicles()[0].transform.position.x > before.x);

                // The player's red light on the first car: its red receiver turns solid.
                RealityLayersVehicleOnSpline frozen = Vehicles()[0];
                frozen.redLightReceiver.SetSolidityManually(1f);
                RealityLayersVehicleOnSpline follower = Vehicles().Find(v => v != frozen);
                List<VehicleState> followerStates = new List<VehicleState>();
                follower.vehicleStateChanged += (v, state) => followerStates.Add(state);

                Assert.True(game.host.RunUntil(() => crossing.activeSelf, 600));
                Assert.Equal(VehicleState.frozenByRed, frozen.vehicleState);
                Assert.Equal(new[] { VehicleState.crashing, VehicleState.stationary }, followerStates);
                Assert.False(follower.GetComponent<Collider>().enabled);
            }
        }

        [Fact]
        public void BlueMeltsAVehicleOnceUntilItLoopsButNeverAFrozenOne()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject crossing;
                RealityLayersVehicleStream stream = Stream(2, out crossing);
                RoadLogic(stream, LogicCommand_RealityLayersRoadAction.eAction.StartSpawningVehicles);
                Assert.True(game.host.RunUntil(() => Vehicles().Count == 2, 10));
                RealityLayersVehicleOnSpline melted = Vehicles()[0];
                RealityLayersVehicleOnSpline frozen = Vehicles()[1];
                GameObject meltedLook = melted.bluePowerEnablesObjects[0];
                GameObject body = melted.bluePowerDisablesObjects[0];

                frozen.redLightReceiver.SetSolidityManually(1f);
                game.Frames(1);
                frozen.blueLightReceiver.SetSolidityManually(0f);
                melted.blueLightReceiver.SetSolidityManually(0.5f);
                game.Frames(1);

                Assert.False(frozen.bluePowerEnablesObjects[0].activeSelf);
                Assert.True(meltedLook.activeSelf);
                Assert.False(body.activeSelf);

                // Looping round the road resets the melt: the receivers and the car's look come back.
                melted.SetNormalizedPositionOnSpline(0.999f);
                game.Frames(2);
                Assert.False(meltedLook.activeSelf);
                Assert.True(body.activeSelf);
                Assert.Equal(1f, melted.blueLightReceiver.solidity);
            }
        }

        [Fact]
        public void StoppingTheLoopParksEveryVehicleAtTheEndOfTheRoad()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject crossing;
                RealityLayersVehicleStream stream = Stream(3, out crossing);
                RoadLogic(stream, LogicCommand_RealityLayersRoadAction.eAction.StartSpawningVehicles, LogicCommand_RealityLayersRoadAction.eAction.StopSpawningAndLooping);
                Assert.True(game.host.RunUntil(() => crossing.activeSelf, 600));

                foreach (RealityLayersVehicleOnSpline vehicle in Vehicles())
                {
                    Assert.Equal(VehicleState.stationary, vehicle.vehicleState);
                    Assert.Equal(100f, vehicle.transform.position.x, 1);
                }
            }
        }

        /// <summary>A stream set to use the level's own vehicles, with no prefab to spawn, enables them one after another
        /// and drives them along the road; the objects for after the stop stay off.</summary>
        [Fact]
        public void AStreamOfPremadeVehiclesEnablesAndDrivesThem()
        {
            using (BootedGame game = new BootedGame())
            {
                RealityLayersVehicleOnSpline prefab = VehiclePrefab();
                List<RealityLayersVehicleOnSpline> premade = new List<RealityLayersVehicleOnSpline>();
                for (int i = 0; i < 2; i++)
                {
                    RealityLayersVehicleOnSpline vehicle = UnityEngine.Object.Instantiate(prefab);
                    vehicle.gameObject.SetActive(false);
                    premade.Add(vehicle);
                }
                GameObject go = new GameObject("VehicleStream");
                go.SetActive(false);
                RealityLayersVehicleStream stream = go.AddComponent<RealityLayersVehicleStream>();
                stream.spline = Road();
                stream.spawnVehicleStyle = RealityLayersVehicleStream.eSpawnStyle.usePremadeVehiclesInsteadOfSpawning;
                stream.vehiclePrefabToSpawn = null;
                stream.optionalVehiclesToEnableInsteadOfSpawning = premade;
                GameObject crossing = new GameObject("Crossing");
                crossing.SetActive(false);
                stream.enableWhenAllVehiclesStopped.Add(crossing);
                go.SetActive(true);
                RoadLogic(stream, LogicCommand_RealityLayersRoadAction.eAction.StartSpawningVehicles);

                Assert.True(game.host.RunUntil(() => premade.TrueForAll(v => v.gameObject.activeSelf), 300));
                game.Frames(10);
                Vector3 before = premade[0].transform.position;
                game.Frames(1);
                Assert.True(premade[0].transform.position.x > before.x);
                Assert.All(premade, v => Assert.Equal(VehicleState.driving, v.vehicleState));
                Assert.False(crossing.activeSelf);
            }
        }

        /// <summary>The sofa fade takes the player's input once the screen is dark enough; cancelled before full black,
        /// it fades back and gives the input back.</summary>
        [Fact]
        public void ACancelledSofaFadeGivesThePlayerInputBack()
        {
            using (BootedGame game = new BootedGame())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                GameObject go = new GameObject("SofaFade");
                go.SetActive(false);
                RealityLayersSofaFade fade = go.AddComponent<RealityLayersSofaFade>();
                fade.fadeToBlackDuration = 2f;
                fade.cancelFadeDuration = 1f;
                fade.blockInputWhenFadeReachesOpacity = 0.5f;
                GameObject overlay = Child(go, "Overlay");
                overlay.SetActive(false);
                fade.screenOverlayImage = overlay.AddComponent<UnityEngine.UI.Image>();
                string id = Guid.NewGuid().ToString("N");
                fade.m_TriggerFadeEvent = EventManager.CreateEventData("SofaFade_" + id);
                fade.m_CancelFadeEvent = EventManager.CreateEventData("SofaFadeCancel_" + id);
                go.SetActive(true);
                game.Frames(1);
                Assert.True(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));

                EventManager.FireEvent(null, fade.m_TriggerFadeEvent);
                game.Frames(90);
                Assert.True(overlay.activeSelf);
                Assert.False(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
                Assert.False(status.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround));

                EventManager.FireEvent(null, fade.m_CancelFadeEvent);
                Assert.True(game.host.RunUntil(() => !overlay.activeSelf, 300));
                Assert.True(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
                Assert.True(status.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround));
            }
        }

        [Fact]
        public void ADormantPodShowsItsInteriorWhenTheLevelActivatesItAndItsDestructionIsAnnounced()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("RealityPod");
                go.SetActive(false);
                RealityLayersRealityPod pod = go.AddComponent<RealityLayersRealityPod>();
                pod.cameraForRenderingToTexture = Child(go, "InteriorCamera").AddComponent<Camera>();
                GameObject interior = Child(go, "Interior");
                pod.objectsToHideUntilPodIsActivated.Add(interior);
                List<string> fired = new List<string>();
                EventData destroyed = EventManager.CreateEventData("PodDestroyed_" + Guid.NewGuid().ToString("N"));
                EventManager.AddEventListener(destroyed, () => fired.Add(destroyed.name));
                pod.eventsWhenCompleted.Add(destroyed);
                go.SetActive(true);
                game.Frames(1);

                Assert.False(interior.activeSelf);
                Assert.False(pod.cameraForRenderingToTexture.gameObject.activeSelf);

                LinearGameplayLogic logic = new GameObject("PodLogic").AddComponent<LinearGameplayLogic>();
                logic.logicCommands = new LogicCommand[] { PodAction(pod, LogicCommand_RealityPodAction.eAction.ActivateRealityPod), PodAction(pod, LogicCommand_RealityPodAction.eAction.DestroyRealityPod) };
                game.Frames(4);

                Assert.True(interior.activeSelf);
                Assert.True(pod.cameraForRenderingToTexture.gameObject.activeSelf);
                Assert.True(pod.podHasBeenDestroyed);
                Assert.Equal(new[] { destroyed.name }, fired);
            }
        }

        static LogicCommand_RealityPodAction PodAction(RealityLayersRealityPod pod, LogicCommand_RealityPodAction.eAction action)
        {
            LogicCommand_RealityPodAction command = ScriptableObject.CreateInstance<LogicCommand_RealityPodAction>();
            command.realityPod = pod;
            command.action = action;
            return command;
        }
    
        /// <summary>Sets a serialized field the way the inspector does, private ones included.</summary>
        static void Serialized(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo info = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(field);
        }

        /// <summary>The crank prefab: a wheel turned from inside its zone (a sphere of radius 3), and under it the
        /// fog machine the wheel winds in from 10 m out to 4 m out.</summary>
        static CrankWheel CrankPrefab()
        {
            GameObject root = PrefabAssets.Create("FogCrank");
            CrankWheel wheel = root.AddComponent<CrankWheel>();
            Serialized(wheel, "pivot", Child(root, "Pivot").transform);
            GameObject zoneObject = Child(root, "Zone");
            zoneObject.AddComponent<ShapeCollection>();
            Child(zoneObject, "Sphere").AddComponent<ShapeSphere>().transform.localScale = Vector3.one * 3f;
            Serialized(wheel, "zone", zoneObject.AddComponent<ZoneBase>());

            GameObject machineObject = Child(root, "FogMachine");
            machineObject.transform.localPosition = new Vector3(0f, 0f, 10f);
            MoveFogMachine machine = machineObject.AddComponent<MoveFogMachine>();
            machine.fartherTransform = Child(root, "Far").transform;
            machine.fartherTransform.localPosition = new Vector3(0f, 0f, 10f);
            machine.closerTransform = Child(root, "Near").transform;
            machine.closerTransform.localPosition = new Vector3(0f, 0f, 4f);
            machine.tether = Child(machineObject, "Tether").transform;
            machine.coil = Child(root, "Coil").transform;
            machine.line = machine.coil.gameObject.AddComponent<LineRenderer>();
            machine.line.positionCount = 2;
            return wheel;
        }

        [Fact]
        public void CrankingTheWheelWindsTheFogMachineInAndTheSecondaryChargeSendsItBack()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 at = game.Player.transform.position;
                CrankWheel wheel = (CrankWheel)AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(CrankPrefab(), at, Quaternion.identity);
                Transform machine = wheel.GetComponentInChildren<MoveFogMachine>().transform;
                game.Frames(2);
                Assert.Equal(at.z + 10f, machine.position.z, 3);

                // Hold the grab button inside the zone and turn the right stick clockwise, round and round.
                Input.SetKey(KeyCode.Space, true);
                float stickAngle = 0f;
                bool turned = game.host.RunUntil(() =>
                {
                    stickAngle += 6f * Mathf.Deg2Rad;
                    Input.SetAxis("Mouse X", Mathf.Sin(stickAngle));
                    Input.SetAxis("Mouse Y", Mathf.Cos(stickAngle));
                    return wheel.GetOpenness() >= 0.9f;
                }, 1200);
                Input.SetKey(KeyCode.Space, false);
                Input.SetAxis("Mouse X", 0f);
                Input.SetAxis("Mouse Y", 0f);
                game.Frames(2);

                Assert.True(turned);
                Assert.Equal(at.z + 4f, machine.position.z, 3);

                Input.SetKey(KeyCode.LeftShift, true);
                game.Frames(2);
                Input.SetKey(KeyCode.LeftShift, false);
                Assert.Equal(at.z + 10f, machine.position.z, 3);
            }
        }

        /// <summary>A fuel block left at its default threshold, in its zone while the cannon's blue beam melts fuel,
        /// charges blue and goes back to its emitter's pool.</summary>
        [Fact]
        public void AFuelBlockMeltedByTheBlueBeamGoesBackToThePool()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                Vector3 at = game.Player.transform.position + new Vector3(0f, 0f, 30f);
                ZoneBase meltZone = Level.Wake(Level.Zone("MeltZone", at, Vector3.one * 4f));
                PrototypeResistanceBaseCannonGameplay03 cannon = Level.Object("Cannon", Vector3.zero).AddComponent<PrototypeResistanceBaseCannonGameplay03>();
                Serialized(cannon, "fuelBlocksShouldBeMelting", true);
                GameObject prefab = PrefabAssets.Create("FuelBlock");
                prefab.AddComponent<ResistanceBaseEmittedObject>();
                prefab.AddComponent<ResistanceBaseGlowingObject>();
                ResistanceBaseEmittedSediment sediment = prefab.AddComponent<ResistanceBaseEmittedSediment>();
                sediment.canBeAffectedWhenInZone = meltZone;
                sediment.resistanceBaseLaunchController = cannon;
                ResistanceBaseEmitObjectsOverTime emitter = new ResistanceBaseEmitObjectsOverTime(prefab.GetComponent<ResistanceBaseEmittedObject>(), new Vector2(1f, 1f), meltZone.transform);
                ResistanceBaseEmittedObject block = emitter.EmitInstantly();

                Assert.True(game.host.RunUntil(() => !block.gameObject.activeSelf, 900));
                Assert.Empty(emitter.GetListOfActiveEmittedObjects());
                errors.AssertNone();
            }
        }

        /// <summary>The underground chase: the stalker heads for John, and once John passes the last checkpoint the
        /// chase is over and switches itself off.</summary>
        [Fact]
        public void UndergroundChaseEndsWhenJohnPassesTheLastCheckpoint()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                Vector3 start = game.Player.transform.position;
                ZoneBase tunnelExit = Level.Wake(Level.Zone("TunnelExit", start + new Vector3(20f, 0f, 0f), Vector3.one * 4f));
                GameObject stalkerObject = Level.Object("Stalker", start + new Vector3(-20f, 0f, 0f));
                stalkerObject.AddComponent<EntityBase>();
                GameObject go = Level.Object("UndergroundChase", Vector3.zero);
                UndergroundChaseStalker chase = go.AddComponent<UndergroundChaseStalker>();
                Serialized(chase, "johnRef", game.Player.gameObject);
                Serialized(chase, "stalkerRef", stalkerObject);
                Serialized(chase, "checkPoints", new[] { tunnelExit });
                Level.Wake(stalkerObject.transform);
                Level.Wake(chase);
                game.Frames(30);
                Assert.InRange(Vector3.Distance(stalkerObject.transform.position, start), 18f, 19.5f);

                Level.Teleport(game.Player, tunnelExit.transform.position);
                game.Frames(3);
                errors.AssertNone();
                Assert.False(chase.enabled);
            }
        }
    }
}
