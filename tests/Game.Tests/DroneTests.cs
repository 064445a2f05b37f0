// Drones - cleaner drones in their group (brain, group control, formation, cleaner targets), searchlight APCs.
using System.Collections.Generic;
using Brivatia;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class DroneTests
    {
        /// <summary>A cleaner drone as its prefab holds it: the AI manager with the brain and the navigation behaviours under
        /// it, the rolling mover they drive, the group user, and the drone core with its visuals and communication parts.</summary>
        static EntityComponentAICleanerDroneBrain PlaceDrone(string name, Vector3 position, out GameObject drone)
        {
            EntityComponentAICleanerDroneBrain brain = null;
            drone = AIScene.Entity<EntityBase>(name, position, go =>
            {
                GameObject visuals = BootAssets.Child(go, "Visuals");
                Animator animator = visuals.AddComponent<Animator>();
                DroneRenderer renderer = visuals.AddComponent<DroneRenderer>();
                EntityComponentRollingMover mover = AIScene.Part<EntityComponentRollingMover>(go);
                EntityComponentDroneCommunicationAnimation comms = AIScene.Part<EntityComponentDroneCommunicationAnimation>(go);
                comms.visualsAnimator = animator;
                comms.droneRenderer = renderer;
                // Linear blends from 0 to 1 over 0.25 of curve time, in and out, for both
                // communication mode and tick.
                comms.communicationModeBlendIn = comms.communicationModeBlendOut = AnimationCurve.Linear(0f, 0f, 0.25f, 1f);
                comms.tickBlendIn = comms.tickBlendOut = AnimationCurve.Linear(0f, 0f, 0.25f, 1f);
                EntityComponentDroneCore core = AIScene.Part<EntityComponentDroneCore>(go);
                core.rollingMover = mover;
                core.communicationAnimation = comms;
                core.droneRenderer = renderer;
                core.visualsAnimator = animator;
                core.cleaningSedimentVisuals = BootAssets.Child(visuals, "CleaningVisuals");
                // The cleaning visuals start off, so the test can see the core turn them on once
                // cleaning starts.
                core.cleaningSedimentVisuals.SetActive(false);
                EntityComponentAIGroupControlUserCleaner user = AIScene.Part<EntityComponentAIGroupControlUserCleaner>(go);
                AIScene.Part<DroneCommunicationStates>(go).visualsAnimator = animator;

                // The brain and navigation behaviours sit on the AI manager's object, not on the
                // entity root.
                GameObject manager = AIScene.Part<EntityComponentAIManager>(go).gameObject;
                EntityComponentAINavigationInteractionBehaviours nav = AIScene.Part<EntityComponentAINavigationInteractionBehaviours>(manager);
                nav.navAgentType = EntityComponentAINavigationInteractionBehaviours.eAgentType.Drone;
                nav.simpleMover = mover;
                brain = AIScene.Part<EntityComponentAICleanerDroneBrain>(manager);
                brain.navigationInteractionBehaviours = nav;
                brain.userCleaner = user;
                brain.scalingTransform = visuals.transform;
            }).gameObject;
            return brain;
        }

        /// <summary>A drone group as a level holds it: its members, its cleaner targets, its formation data.</summary>
        static AIGroupControlCleanerDrones PlaceGroup(AIGroupControlCleanerDrones.eMode startingMode, GameObject[] members, params GameObject[] targets)
        {
            AIGroupControlCleanerDrones group = null;
            AIScene.Place("DroneGroup", Vector3.zero, go =>
            {
                group = go.AddComponent<AIGroupControlCleanerDrones>();
                group.startingMode = startingMode;
                // Members and targets are copied into new lists. Target order follows the
                // arguments, and an empty targets argument gives a group with nothing to clean.
                group.members = new List<Object>(members);
                group.cleanerTargets = new List<Object>(targets);
            });
            return group;
        }

        /// <summary>A liquid sediment puddle and the cleaner target that marks it for the drones.</summary>
        static SedimentPuddle PlacePuddleTarget(Vector3 position, out AICleanerTarget target)
        {
            SedimentPuddle puddle = null;
            AICleanerTarget cleaner = null;
            AIScene.Place("PuddleTarget", position, go =>
            {
                GameObject puddleGo = BootAssets.Child(go, "Puddle");
                puddle = puddleGo.AddComponent<SedimentPuddle>();
                // The puddle is a 1 x 0.1 x 1 box centred on its child object.
                puddle.localBounds = new Bounds(Vector3.zero, new Vector3(1f, 0.1f, 1f));
                puddle.minDistanceBetweenPoints = 0.5f;
                cleaner = go.AddComponent<AICleanerTarget>();
                cleaner.liquidSedimentPuddle = puddle;
                // The drone is placed within this 5-unit range. From (-1.5, 0, 10.3) to the puddle
                // at (0, 0, 10) is about 1.53.
                cleaner.liquidSedimentRange = 5f;
            });
            target = cleaner;
            return puddle;
        }

        [Fact]
        public void CleanerDroneCleansThePuddleItsGroupGivesIt()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                AICleanerTarget target;
                SedimentPuddle puddle = PlacePuddleTarget(new Vector3(0f, 0f, 10f), out target);
                EntityComponentAICleanerDroneBrain drone = PlaceDrone("CleanerDrone", new Vector3(-1.5f, 0f, 10.3f), out GameObject droneObject);
                PlaceGroup(AIGroupControlCleanerDrones.eMode.StartInCleaningMode, new[] { droneObject }, target.gameObject);
                float startFill = puddle.totalFill;
                // The puddle must start with some fill, or the drop checked below could not show.
                Assert.True(startFill > 0f);

                game.Frames(10);
                Assert.Equal(EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget, drone.CurrentMode);
                Assert.Same(drone.userCleaner, target.InUseBy);
                Assert.True(droneObject.GetComponentInChildren<EntityComponentDroneCore>().cleaningSedimentVisuals.activeSelf);
                Assert.True(puddle.totalFill < startFill);

                // RunUntil gives up after 60 * 30 = 1800 frames and returns false if the level
                // never reaches 0.
                Assert.True(game.host.RunUntil(() => target.Level == 0f, 60 * 30));
                game.Frames(2);
                Assert.Equal(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean, drone.CurrentMode);
                // Once the target is empty, the drone releases it and goes back to searching.
                Assert.Null(target.InUseBy);
                // The drone has grown with the sediment it took in.
                Assert.True(drone.scalingTransform.localScale.x > 1f);
                errors.AssertNone();
            }
        }

        /// <summary>A cleaner target is held by one drone at a time: a second drone of the group finds nothing left to clean.</summary>
        [Fact]
        public void ClaimedTargetIsNotGivenToASecondDrone()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                AICleanerTarget target;
                PlacePuddleTarget(new Vector3(0f, 0f, 10f), out target);
                // Both drones are about 1.53 from the puddle, mirrored across x = 0. Distance
                // can't decide between them, so the test expects the first listed member to claim
                // the target.
                EntityComponentAICleanerDroneBrain first = PlaceDrone("First", new Vector3(-1.5f, 0f, 10.3f), out GameObject firstObject);
                EntityComponentAICleanerDroneBrain second = PlaceDrone("Second", new Vector3(1.5f, 0f, 10.3f), out GameObject secondObject);
                PlaceGroup(AIGroupControlCleanerDrones.eMode.StartInCleaningMode, new[] { firstObject, secondObject }, target.gameObject);

                game.Frames(10);

                Assert.Same(first.userCleaner, target.InUseBy);
                Assert.Equal(EntityComponentAICleanerDroneBrain.eMasterMode.CleanTarget, first.CurrentMode);
                Assert.Equal(EntityComponentAICleanerDroneBrain.eMasterMode.FindTargetToClean, second.CurrentMode);
                Assert.Null(second.userCleaner.ActiveTarget);
                errors.AssertNone();
            }
        }

        /// <summary>A Freeze command stops the drone (its core shows Frozen) for the commanded defrost period, after which
        /// it thaws into following the player.</summary>
        [Fact]
        public void FreezeCommandHoldsTheDroneForItsDefrostPeriod()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityComponentAICleanerDroneBrain drone = PlaceDrone("Drone", new Vector3(0f, 0f, 6f), out GameObject droneObject);
                // With brains disabled, only the freeze command from the control box below sets
                // the drone's mode.
                PlaceGroup(AIGroupControlCleanerDrones.eMode.StartWithBrainsDisabled, new[] { droneObject });
                EntityBase entity = droneObject.GetComponent<EntityBase>();
                AIScene.ControlBox("FreezeBox", entity, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    AIScene.Command<EntityAICommandSetCleanerDroneCommand>(c =>
                    {
                        c.command = EntityAICommandSetCleanerDroneCommand.eCommand.Freeze;
                        // The defrost period is 1. The drone is checked frozen after 30 frames and
                        // thawed after 70 in all.
                        c.overrideDefrostPeriod = 1f;
                    }));
                EntityComponentDroneCore core = droneObject.GetComponentInChildren<EntityComponentDroneCore>();

                game.Frames(30);
                Assert.Equal(EntityComponentAICleanerDroneBrain.eMasterMode.Frozen, drone.CurrentMode);
                Assert.Equal(EntityComponentDroneCore.eMode.Frozen, core.MasterMode);

                game.Frames(40);
                Assert.Equal(EntityComponentAICleanerDroneBrain.eMasterMode.CuriousFollowingTarget, drone.CurrentMode);
                errors.AssertNone();
            }
        }

        /// <summary>Drones curiously following the player are given formation slots by the group's DroneFormationManager: on
        /// an arc followDistance from the player, centred on followBehindWorldAngle, spacing apart along it.</summary>
        [Fact]
        public void FollowingDronesTakeFormationSlotsBehindThePlayer()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityComponentAICleanerDroneBrain first = PlaceDrone("First", new Vector3(2f, 0f, 4f), out GameObject firstObject);
                EntityComponentAICleanerDroneBrain second = PlaceDrone("Second", new Vector3(4f, 0f, 2f), out GameObject secondObject);
                AIGroupControlCleanerDrones group = PlaceGroup(AIGroupControlCleanerDrones.eMode.StartCuriouslyFollowingPlayer, new[] { firstObject, secondObject });

                game.Frames(10);

                Assert.Equal(AIGroupControlCleanerDrones.eMasterMode.FollowingBehindPlayer, group.CurrentMasterMode);
                Vector3 player = game.Player.WorldPosition;
                // An arc length of 1 on a radius of 3.5 spans 1 / 3.5 rad, about 16.37°. With two
                // drones, the slots sit half a step either side of the 50° centre, at about 41.8°
                // and 58.2°.
                float step = 1f / 3.5f * Mathf.Rad2Deg;
                // The 3.5 radius, 50° centre and spacing of 1 are fixed here, so they must match
                // what the group uses. Each slot may be off by up to 0.01.
                Assert.Equal(Slot(player, 50f - step * 0.5f), FinalTarget(first), new VectorNear(0.01f));
                Assert.Equal(Slot(player, 50f + step * 0.5f), FinalTarget(second), new VectorNear(0.01f));
                errors.AssertNone();
            }
        }

        /// <summary>A searchlight APC as its prefab holds it: the AI manager with the APC brain and navigation behaviours, a
        /// beam-facing transform carrying the line-of-sight detector and its cone.</summary>
        static EntityComponentAIAPCBrain PlaceApc(Vector3 position, out EntityBase apc)
        {
            EntityComponentAIAPCBrain brain = null;
            apc = AIScene.Entity<EntityBase>("SearchlightAPC", position, go =>
            {
                GameObject manager = AIScene.Part<EntityComponentAIManager>(go).gameObject;
                EntityComponentAINavigationInteractionBehaviours nav = AIScene.Part<EntityComponentAINavigationInteractionBehaviours>(manager);
                brain = AIScene.Part<EntityComponentAIAPCBrain>(manager);
                brain.navigationInteractionBehaviours = nav;
                // Eye twitch is turned off, and the beam scale and light lists are left empty.
                brain.eyeTwitchEnabled = false;
                brain.beamScaleTransforms = new List<Transform>();
                brain.lightsToUpdateFromBeam = new List<Light>();
                // Beam size rises linearly from 0 to 1 over one unit of curve time.
                brain.beamSizeAnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                GameObject facing = BootAssets.Child(go, "BeamFacing");
                brain.beamFacingTransform = facing.transform;
                GameObject beam = BootAssets.Child(facing, "Beam");
                brain.myLOSDetector = beam.AddComponent<LOSDetector>();
                brain.myLOSDetector.beam = beam.AddComponent<ShapeCone>();
            });
            return brain;
        }

        /// <summary>The searchlight's route: one beam point, where the beam stares; the player in the beam loses input after
        /// 1 s and is killed after 2 s.</summary>
        static APCTargetData PlaceBeamRoute(Vector3 point)
        {
            APCTargetData data = null;
            AIScene.Place("BeamRoute", point, go =>
            {
                data = go.AddComponent<APCTargetData>();
                // The only target is the route's own transform, so the beam stares at the point
                // passed in.
                data.targets = new List<Transform> { go.transform };
                // The beam holds on that point for 30, longer than any of the tests run.
                data.timeToSpendAtTargets = new List<float> { 30f };
                data.speedToApproachTargets = new List<float>();
                data.timeInBeamTillPlayerLosesInput = 1f;
                data.timeInBeamTillPlayerKilled = 2f;
            });
            return data;
        }

        static EntityAICommand BeamSearch(APCTargetData route)
        {
            return AIScene.Command<EntityAICommandSetAPCCommand>(c =>
            {
                c.command = EntityAICommandSetAPCCommand.eCommand.DoBeamSearch;
                c.targetData = route;
            });
        }

        [Fact]
        public void SearchlightBeamOnThePlayerTakesInputThenKills()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                // The player's allowed actions, as the game status prefab lists them.
                status.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, true);
                int deathWarnings = 0;
                // Counts the warning event, which must fire once, at the kill, and not while the
                // player only loses input.
                EventManager.AddEventListener("John_PreBeamDeath", () => deathWarnings++);
                EntityBase apc;
                PlaceApc(new Vector3(0f, 10f, -4f), out apc);
                AIScene.ControlBox("SearchBox", apc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    BeamSearch(PlaceBeamRoute(game.Player.WorldPosition + Vector3.up)));

                game.Frames(30);
                Assert.Contains(PlayerStatus.ePlayerAction.PlayerInput, status.allowedActions);
                // After 30 frames in the beam, neither limit has been reached.
                Assert.False(status.PlayerDeathHasBeenTriggered);

                game.Frames(45);
                // By 75 frames, the 1 s input limit has passed but the 2 s kill limit has not.
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.PlayerInput, status.allowedActions);
                Assert.False(status.PlayerDeathHasBeenTriggered);
                Assert.Equal(0, deathWarnings);

                game.Frames(60);
                // By 135 frames, the 2 s limit has passed.
                Assert.True(status.PlayerDeathHasBeenTriggered);
                Assert.Equal(PlayerStatus.ePlayerDeathAnimation.APCLight, status.playerDeathAnimation);
                Assert.Equal(1, deathWarnings);
                errors.AssertNone();
            }
        }

        /// <summary>The beam's time limits need one unbroken stay: stepping out of the beam starts the count again.</summary>
        [Fact]
        public void LeavingTheBeamRestartsItsCount()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                status.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, true);
                EntityBase apc;
                PlaceApc(new Vector3(0f, 10f, -4f), out apc);
                // The spot is taken before anything moves, so the player can be put back exactly
                // on it.
                Vector3 inBeam = game.Player.transform.position;
                AIScene.ControlBox("SearchBox", apc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    BeamSearch(PlaceBeamRoute(game.Player.WorldPosition + Vector3.up)));

                game.Frames(45);
                game.Player.transform.position = inBeam + new Vector3(20f, 0f, 0f);
                game.Frames(5);
                game.Player.transform.position = inBeam;
                game.Frames(45);
                // Out of the beam for 5 frames, then back for 45. That makes 90 frames in the beam
                // in all, more than the 75 that took input away in one unbroken stay, yet input is
                // still allowed.
                Assert.Contains(PlayerStatus.ePlayerAction.PlayerInput, status.allowedActions);

                game.Frames(20);
                // After 65 unbroken frames since returning, the input limit has passed.
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.PlayerInput, status.allowedActions);
                errors.AssertNone();
            }
        }

        /// <summary>A searchlight told to beam up tagged drones lifts the drone its full-size beam catches up to its beam-up
        /// point, then the drone is gone.</summary>
        [Fact]
        public void SearchlightBeamsUpTheTaggedDroneItCatches()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                AssetTagID droneTag = PrefabAssets.Create("DroneTag").AddComponent<AssetTagID>();
                Vector3 dronePosition = new Vector3(8f, 0f, 8f);
                EntityComponentBeamUpTargetDrone beamable = null;
                EntityBase drone = AIScene.Entity<EntityBase>("StrayDrone", dronePosition, go =>
                {
                    go.GetComponent<EntityBase>().assetTagID = droneTag;
                    beamable = AIScene.Part<EntityComponentBeamUpTargetDrone>(go);
                });
                EntityBase apc;
                EntityComponentAIAPCBrain brain = PlaceApc(new Vector3(0f, 10f, -4f), out apc);
                // The beam-up point is the APC itself.
                brain.beamUpTargetLocation = apc.transform;
                APCTargetData route = PlaceBeamRoute(dronePosition);
                // Only entities with this tag get beamed up. The route stares at the drone's own
                // position, so the beam finds it.
                route.beamUpEntitiesWeComeAcross = true;
                route.beamUpEntities = droneTag;
                AIScene.ControlBox("SearchBox", apc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    BeamSearch(route));

                game.Frames(150);
                Assert.True(beamable.IsBeingBeamedUp);

                game.Frames(60);
                Assert.True(drone.WorldPosition.y > 1f);

                game.Frames(240);
                // Unity's bool test is false once the drone object has been destroyed.
                Assert.False(drone);
                errors.AssertNone();
            }
        }

        /// <summary>A proximity drone over sediment the player stands in: its tendril rises from its start point to its
        /// grasp point, which holds the player, then on to its kill point, which kills them.</summary>
        [Fact]
        public void ProximityDroneTendrilGraspsThenKillsThePlayerInItsSediment()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                AIScene.Place("Sediment", game.Player.transform.position, go =>
                {
                    go.AddComponent<ShapeCuboid>();
                    go.AddComponent<ProximitySediment>();
                    // A 4-unit cuboid of sediment centred on the player, so the player stands
                    // inside it.
                    go.transform.localScale = new Vector3(4f, 4f, 4f);
                });
                GameObject tendril = PrefabAssets.Create("Tendril");
                ProximityDrone drone = null;
                AIScene.Place("ProximitySedimentManager", Vector3.zero, go =>
                {
                    go.AddComponent<ProximitySedimentManager>();
                    GameObject droneObject = BootAssets.Child(go, "ProximityDrone");
                    drone = droneObject.AddComponent<ProximityDrone>();
                    drone.m_TendrilObj = tendril;
                    drone.m_TendrilStartPosition = BootAssets.Child(droneObject, "Start").transform;
                    // Start, grasp and kill points are set in world space at y 1.3, 0.2 and -0.9,
                    // each below the last.
                    drone.m_TendrilStartPosition.position = new Vector3(0f, 1.3f, 0f);
                    drone.m_TendrilGraspPosition = BootAssets.Child(droneObject, "Grasp").transform;
                    drone.m_TendrilGraspPosition.position = new Vector3(0f, 0.2f, 0f);
                    drone.m_TendrilKillPosition = BootAssets.Child(droneObject, "Kill").transform;
                    drone.m_TendrilKillPosition.position = new Vector3(0f, -0.9f, 0f);
                });

                game.Frames(50);
                // After 50 frames, the tendril is already in KILL_PLAYER with input taken, but the
                // death itself comes later.
                Assert.Equal(ProximityDrone.ProximityDroneTendrilState.KILL_PLAYER, drone.m_ProximityDroneTendrilState);
                Assert.False(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
                Assert.False(status.HasMainPlayerDied());

                game.Frames(80);
                Assert.True(status.HasMainPlayerDied());
                errors.AssertNone();
            }
        }

        /// <summary>
        /// Turns forward by yaw degrees about up, 3.5 from the centre. Yaw 0 gives centre + (0, 0,
        /// 3.5), and yaw 90 gives centre + (3.5, 0, 0).
        /// </summary>
        static Vector3 Slot(Vector3 centre, float yaw)
        {
            return centre + Quaternion.AngleAxis(yaw, Vector3.up) * Vector3.forward * 3.5f;
        }

        static Vector3 FinalTarget(EntityComponentAICleanerDroneBrain drone)
        {
            Vector3 sub, final, reachable;
            // Only the final navigation target is used. The sub target and reachable point are
            // ignored.
            drone.navigationInteractionBehaviours.GetCurrentNavData(out sub, out final, out reachable);
            return final;
        }
    }
}
