// Turrets and launchers firing trajectiles, shootable targets' damage rules, and fire spreading between combustables.
using System.Collections.Generic;
using System.Linq;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class WeaponTests
    {
        /// <summary>An asset tag, as the project's tag assets are: one component on its own prefab.</summary>
        static AssetTagID Tag(string name)
        {
            return PrefabAssets.Create(name).AddComponent<AssetTagID>();
        }

        /// <summary>An inactive-in-the-world template of a fired entity (prefab asset), spawned by the launchers.</summary>
        static T TrajectilePrefab<T>(string name) where T : EntityTrajectileBase
        {
            T trajectile = PrefabAssets.Create(name).AddComponent<T>();
            trajectile.useDebugDialog = false;
            return trajectile;
        }

        /// <summary>A turret: its AI manager holds the turret weapon behaviours, which turn a yaw parent (carrying the aim
        /// and launch points) towards the tagged target and launch missiles from it.</summary>
        static EntityComponentAITurretWeaponBehaviours PlaceTurret(AssetTagID target, SpawnableItem missile, out EntityBase turret)
        {
            EntityComponentAITurretWeaponBehaviours weapon = null;
            turret = AIScene.Entity<EntityBase>("Turret", Vector3.zero, go =>
            {
                GameObject yaw = BootAssets.Child(go, "Yaw");
                GameObject launch = BootAssets.Child(yaw, "LaunchPoint");
                launch.transform.localPosition = new Vector3(0f, 1f, 1f);
                GameObject manager = AIScene.Part<EntityComponentAIManager>(go).gameObject;
                weapon = AIScene.Part<EntityComponentAITurretWeaponBehaviours>(manager);
                weapon.yawParent = yaw.transform;
                weapon.aimPoint = yaw.transform;
                weapon.missileLaunchPoint = launch.transform;
                weapon.targetEntityID = target;
                weapon.missilePrefab = missile;
            });
            return weapon;
        }

        static EntityAICommand TurretMode(EntityAICommandTurretWeaponSetMode.eMode mode)
        {
            return AIScene.Command<EntityAICommandTurretWeaponSetMode>(c => c.mode = mode);
        }

        static EntityBase PlaceTagged(AssetTagID tag, Vector3 position)
        {
            return AIScene.Entity<EntityBase>("TurretTarget", position, go => go.GetComponent<EntityBase>().assetTagID = tag);
        }

        static List<EntityBase> Spawned(string name)
        {
            return AppManagerSomerville.singleton.gameStatus.entityManager.GetAll().Where(e => e && e.name == name).ToList();
        }

        [Fact]
        public void TurretTurnsOntoItsTargetAndLaunchesAMissileOnceAimed()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                AssetTagID tag = Tag("TargetTag");
                PlaceTagged(tag, new Vector3(10f, 0f, 0f));
                EntityBase turret;
                EntityComponentAITurretWeaponBehaviours weapon = PlaceTurret(tag, TrajectilePrefab<EntityTrajectileBase>("Missile"), out turret);
                AIScene.ControlBox("TurretBox", turret, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    TurretMode(EntityAICommandTurretWeaponSetMode.eMode.AttackTarget));

                game.Frames(30);
                Assert.InRange(weapon.yawParent.eulerAngles.y, 30f, 60f);
                Assert.Empty(Spawned("Missile"));

                game.Frames(60);
                Assert.Equal(90f, weapon.yawParent.eulerAngles.y, 2);
                List<EntityBase> missiles = Spawned("Missile");
                Assert.Single(missiles);
                // It leaves the launch point once the turret is within allowFireYawMax (5 degrees) of the target.
                Assert.Equal(new Vector3(1f, 1f, 0f), missiles[0].transform.position, new VectorNear(0.09f));
                errors.AssertNone();
            }
        }

        /// <summary>A turret told only to monitor tracks its target but never fires; a target beyond its attack range (32) is
        /// neither tracked nor fired at.</summary>
        [Theory]
        [InlineData(EntityAICommandTurretWeaponSetMode.eMode.MonitorTarget, 10f, true)]
        [InlineData(EntityAICommandTurretWeaponSetMode.eMode.AttackTarget, 40f, false)]
        public void TurretFiresOnlyWhenAttackingATargetInRange(EntityAICommandTurretWeaponSetMode.eMode mode, float distance, bool tracks)
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                AssetTagID tag = Tag("TargetTag");
                PlaceTagged(tag, new Vector3(distance, 0f, 0f));
                EntityBase turret;
                EntityComponentAITurretWeaponBehaviours weapon = PlaceTurret(tag, TrajectilePrefab<EntityTrajectileBase>("Missile"), out turret);
                AIScene.ControlBox("TurretBox", turret, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    TurretMode(mode));

                game.Frames(120);

                Assert.Equal(tracks ? 90f : 0f, weapon.yawParent.eulerAngles.y, 2);
                Assert.Empty(Spawned("Missile"));
                errors.AssertNone();
            }
        }

        /// <summary>An AI launcher fires at once and then once per reload period (3-4 s); each hitscan beam faces the target
        /// point, runs rayCastDistance when nothing is hit, and lives only as long as its trace takes (128 / 100 s).</summary>
        [Fact]
        public void AiLauncherFiresBeamsThatLastTheirTrace()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityTrajectileBeam beamPrefab = TrajectilePrefab<EntityTrajectileBeam>("Beam");
                AIScene.Entity<EntityBase>("Launcher", Vector3.zero, go =>
                {
                    EntityComponentProjectileLauncher launcher = AIScene.Part<EntityComponentProjectileLauncher>(go);
                    launcher.isAIControlled = true;
                    launcher.trajectilePrefab = beamPrefab;
                    launcher.spawnPoint = BootAssets.Child(go, "Muzzle").transform;
                    launcher.targetPoint = BootAssets.Child(go, "Aim").transform;
                    launcher.targetPoint.localPosition = new Vector3(0f, 0f, -10f);
                });

                game.Frames(3);
                List<EntityBase> beams = Spawned("Beam");
                Assert.Single(beams);
                Assert.Equal(Vector3.back, beams[0].transform.forward, new VectorNear(0.001f));
                Assert.Equal(1.28f, beams[0].GetComponent<EntityTrajectileBeam>().maxLifetime, 3);

                game.Frames(80);
                Assert.Empty(Spawned("Beam"));

                game.Frames(160);
                Assert.Single(Spawned("Beam"));
                errors.AssertNone();
            }
        }

        /// <summary>A shootable target takes hits until their damage reaches its hit strength: then it shows its destroyed
        /// state, takes no more part, and (as an entity's target) has its entity destroyed.</summary>
        [Fact]
        public void ShootableEntityIsDestroyedWhenItsDamageReachesItsStrength()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                TargetShootableEntity target = null;
                EntityBase crate = AIScene.Entity<EntityBase>("Crate", new Vector3(0f, 0f, 5f), go =>
                {
                    target = BootAssets.Child(go, "Target").AddComponent<TargetShootableEntity>();
                    target.owner = go.GetComponent<EntityBase>();
                    target.hitStrength = 1f;
                    target.hideOnDestroyed = BootAssets.Child(go, "Intact");
                    target.enableOnDestroyed = BootAssets.Child(go, "Wreck");
                });
                TargetDamager bullet = AIScene.Place("Bullet", Vector3.zero, go => go.AddComponent<TargetDamager>().hitDamage = 0.4f)
                    .GetComponent<TargetDamager>();
                game.Frames(2);
                Assert.False(target.enableOnDestroyed.activeSelf);

                target.OnDamage(bullet);
                target.OnDamage(bullet);
                game.Frames(2);
                Assert.True(target.hideOnDestroyed.activeSelf);
                Assert.True(crate);

                target.OnDamage(bullet);
                game.Frames(2);
                Assert.False(target.enabled);
                Assert.False(target.hideOnDestroyed.activeSelf);
                Assert.True(target.enableOnDestroyed.activeSelf);
                Assert.False(crate);
                errors.AssertNone();
            }
        }

        /// <summary>A target whose hits add up to exactly its hit strength is destroyed once: a hit after that (the target
        /// still takes hits, as a switched-off target does) spawns no second set of destroyed debris.</summary>
        [Fact]
        public void ATargetDestroyedAtExactlyItsStrengthIsNotDestroyedAgainByTheNextHit()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                TemporaryObject debris = PrefabAssets.Create("Debris").AddComponent<TemporaryObject>();
                debris.lifetime = 10f;
                TargetShootable target = null;
                Transform pile = null;
                AIScene.Place("Bottle", new Vector3(0f, 0f, 5f), go =>
                {
                    target = go.AddComponent<TargetShootable>();
                    target.hitStrength = 1f;
                    target.spawnOnDestroyed = debris;
                    pile = BootAssets.Child(go, "Pile").transform;
                    target.spawnParent = pile;
                });
                TargetDamager bullet = AIScene.Place("Bullet", Vector3.zero, go => go.AddComponent<TargetDamager>().hitDamage = 0.5f)
                    .GetComponent<TargetDamager>();
                game.Frames(2);

                target.OnDamage(bullet);
                target.OnDamage(bullet);
                game.Frames(2);
                Assert.False(target.enabled);
                Assert.Equal(1, pile.childCount);

                target.OnDamage(bullet);
                game.Frames(2);
                Assert.Equal(1, pile.childCount);
                errors.AssertNone();
            }
        }

        /// <summary>Each hit on a multi-state target shows its next state; past the last, it starts over, or, when it does
        /// not wrap around, the target's object is switched off.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MultiStateTargetStepsThroughItsStates(bool wrapAround)
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                TargetShootableMultiState target = null;
                AIScene.Place("Pot", Vector3.zero, go =>
                {
                    target = go.AddComponent<TargetShootableMultiState>();
                    target.statesWrapAround = wrapAround;
                    target.visualStates = new List<GameObject> { BootAssets.Child(go, "Whole"), BootAssets.Child(go, "Cracked") };
                    target.visualStates[1].SetActive(false);
                });
                TargetDamager bullet = AIScene.Place("Bullet", Vector3.zero, go => go.AddComponent<TargetDamager>()).GetComponent<TargetDamager>();
                game.Frames(2);

                target.OnDamage(bullet);
                Assert.False(target.visualStates[0].activeSelf);
                Assert.True(target.visualStates[1].activeSelf);

                target.OnDamage(bullet);
                Assert.Equal(wrapAround, target.gameObject.activeSelf);
                Assert.Equal(wrapAround, target.visualStates[0].activeSelf);
                Assert.False(target.visualStates[1].activeSelf);
                errors.AssertNone();
            }
        }

        /// <summary>A combustable (fire look: unburnt, burning, burnt) as a level holds it.</summary>
        static CombustableSimple PlaceCombustable(string name, Vector3 position, bool onFire, float burnFor)
        {
            CombustableSimple fire = null;
            AIScene.Place(name, position, go =>
            {
                fire = go.AddComponent<CombustableSimple>();
                fire.disableOnBurning = BootAssets.Child(go, "Unburnt");
                fire.enableOnBurning = BootAssets.Child(go, "Flames");
                fire.enableOnFinishedBurning = BootAssets.Child(go, "Ashes");
                fire.spreadRadius = 2f;
                fire.ignitionPeriodRange = new Vector2(1f, 1f);
                fire.burnLifetimeRange = new Vector2(burnFor, burnFor);
                AIScene.Set(fire, "isOnFire", onFire);
            });
            return fire;
        }

        /// <summary>Fire spreads, through the combustable manager, to what lies within a burning object's spread radius after
        /// its ignition period, and not further; a fire with a burn lifetime goes out and leaves its burnt look for good.</summary>
        [Fact]
        public void FireSpreadsToNeighboursInRangeAndBurnsOut()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                CombustableSimple campfire = PlaceCombustable("Campfire", Vector3.zero, true, 3f);
                CombustableSimple haystack = PlaceCombustable("Haystack", new Vector3(1.5f, 0f, 0f), false, 10f);
                CombustableSimple barn = PlaceCombustable("Barn", new Vector3(6f, 0f, 0f), false, 10f);

                game.Frames(30);
                Assert.True(campfire.IsOnFire);
                Assert.True(campfire.enableOnBurning.activeSelf);
                Assert.False(haystack.IsOnFire);

                game.Frames(60);
                Assert.True(haystack.IsOnFire);
                Assert.False(haystack.disableOnBurning.activeSelf);
                Assert.False(barn.IsOnFire);

                game.Frames(120);
                Assert.False(campfire.IsOnFire);
                Assert.True(campfire.enableOnFinishedBurning.activeSelf);
                Assert.False(campfire.CanCatchFire);
                Assert.False(barn.IsOnFire);
                errors.AssertNone();
            }
        }

        /// <summary>A movable combustable lit by a neighbour's fire goes out, and stays burnt, once it lies still for its
        /// idle period.</summary>
        [Fact]
        public void AMovableCombustableLitBySpreadGoesOutWhenLeftIdle()
        {
            using (BootedGame game = new BootedGame())
            {
                PlaceCombustable("Campfire", Vector3.zero, true, 30f);
                CombustableMoveable torch = null;
                AIScene.Place("Torch", new Vector3(1.5f, 0f, 0f), go =>
                {
                    torch = go.AddComponent<CombustableMoveable>();
                    torch.disableOnBurning = BootAssets.Child(go, "Unburnt");
                    torch.enableOnBurning = BootAssets.Child(go, "Flames");
                    torch.enableOnFinishedBurning = BootAssets.Child(go, "Ashes");
                    torch.ignitionPeriodRange = new Vector2(1f, 1f);
                    torch.burnLifetimeRange = new Vector2(10f, 10f);
                    torch.extinguishOnIdleRange = new Vector2(0.5f, 0.5f);
                });

                game.Frames(150);
                Assert.False(torch.IsOnFire);
                Assert.False(torch.enableOnBurning.activeSelf);
                Assert.True(torch.enableOnFinishedBurning.activeSelf);
            }
        }

        /// <summary>A target indicator whose target is placed only after the game is ready shows at the target once it
        /// is there.</summary>
        [Fact]
        public void TargetIndicatorFindsATargetPlacedLater()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference targetName = ScriptableObject.CreateInstance<NamedReference>();
                GameObject marker = AIScene.Place("TargetMarker", Vector3.zero, go => Level.Set(go.AddComponent<TargetIndicator>(), "_target", targetName));
                game.Frames(3);

                GameObject crate = AIScene.Place("Crate", new Vector3(3f, 1f, 0f), go => go.AddComponent<NamedReferenceInstance>().namedReference = targetName);
                game.Frames(2);

                Assert.Equal(crate.transform.position, marker.transform.position);
            }
        }
    }
}
