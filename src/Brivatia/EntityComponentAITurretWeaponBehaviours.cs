/*
 * Drives a yaw-only turret from AI commands: RunAICommand turns a set-mode command into one of the
 * private turret states, and OnUpdate runs that state each frame. In the lock-on states,
 * UpdateLockOntoTarget finds and caches the first entity matching targetEntityID and turns
 * yawParent toward it at a capped rate. When attacking is allowed, it also counts down reloadTimer
 * and spawns missilePrefab at missileLaunchPoint once the turret is within allowFireYawMax of the
 * target. The cached target and the reload timer carry over between frames and between mode
 * changes.
 */
using UnityEngine;

namespace brivatia
{
    [System.Serializable]
    public class EntityAICommandTurretWeaponSetMode : EntityAICommand
    {
        /// <summary>
        /// RunAICommand maps AttackTarget, MonitorTarget and Idle to LOCK_ONTO_TARGET_AND_ATTACK,
        /// LOCK_ONTO_TARGET and IDLE.
        /// </summary>
        public enum eMode { Idle, MonitorTarget, AttackTarget }

        public eMode mode;
    }
    public class EntityComponentAITurretWeaponBehaviours : EntityComponentAIBaseBehaviours
    {
        public Transform yawParent;
        public Transform aimPoint;

        /// <summary>
        /// Degrees per second, so one frame turns the turret by at most elapsed times this value.
        /// </summary>
        public float turretYawRate = 90.0f;

        [Header("Who we are attacking")]
        public AssetTagID targetEntityID;

        /// <summary>
        /// x is the minimum and y the maximum horizontal distance at which the turret tracks;
        /// outside that band the turret holds still and never fires.
        /// </summary>
        [MinMax(0.0f, 100.0f)]
        public Vector2 validAttackRange = new Vector2(1.0f, 32.0f);

        [Header("What we attack them with")]
        public SpawnableItem missilePrefab;
        public Transform missileLaunchPoint;

        /// <summary>
        /// Seconds; each shot picks a new reload delay uniformly between x and y.
        /// </summary>
        public Vector2 reloadPeriod = new Vector2(4, 5);

        /// <summary>
        /// Compared against the absolute yaw error in degrees before a shot may go off and the
        /// reload timer restart.
        /// </summary>
        [Header("Can only fire when within this yaw range of target")]
        public float allowFireYawMax = 5.0f;

        /// <summary>
        /// Cached after the first successful lookup and never cleared here, so the turret keeps
        /// tracking the same entity.
        /// </summary>
        private EntityBase currentTargetEntity;
        /// <summary>
        /// Starts at zero, so in attack mode the first aligned frame fires straight away.
        /// </summary>
        private float reloadTimer;
    
        private enum TURRET_AI_STATE { NONE, IDLE, LOCK_ONTO_TARGET, LOCK_ONTO_TARGET_AND_ATTACK }
    

        /// <summary>
        /// NONE only holds before any command arrives; the first OnUpdate turns it into IDLE, which
        /// does nothing.
        /// </summary>
        private TURRET_AI_STATE turretAIState = TURRET_AI_STATE.NONE;
        

        /// <summary>
        /// Keeps the base result unless the command is a set-mode command that is ready to fire (or
        /// debug is set), in which case it returns true. Outside debug it also switches the turret
        /// state and sets instantCommand so the caller treats the change as done immediately. In
        /// debug it only reports that the command can run.
        /// </summary>
        public override bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug = false)
        {
            bool allowedRun = base.RunAICommand(command, ref instantCommand, debug);

            if (command.ReadyToFire || debug)
            {
                if (!debug)
                {
                    var commandSetTurretMode = command as EntityAICommandTurretWeaponSetMode;
                    
                    if (commandSetTurretMode != null)
                    {
                        if (commandSetTurretMode.mode == EntityAICommandTurretWeaponSetMode.eMode.AttackTarget) {
                            turretAIState = TURRET_AI_STATE.LOCK_ONTO_TARGET_AND_ATTACK;
                        }
                        else if (commandSetTurretMode.mode == EntityAICommandTurretWeaponSetMode.eMode.MonitorTarget) {
                            turretAIState = TURRET_AI_STATE.LOCK_ONTO_TARGET;
                        }
                        else if (commandSetTurretMode.mode == EntityAICommandTurretWeaponSetMode.eMode.Idle) {
                            turretAIState = TURRET_AI_STATE.IDLE;	
                        }
                        
                        // do an init update
                        instantCommand = true;
                        allowedRun = true;
                    }
                }
                else
                {
                    var commandDebug= command as EntityAICommandTurretWeaponSetMode;

                    if (commandDebug != null) allowedRun = true;
                }
            }

            return allowedRun;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            switch (turretAIState)
            {
                case TURRET_AI_STATE.NONE:
                    turretAIState = TURRET_AI_STATE.IDLE;
                    break;

                case TURRET_AI_STATE.LOCK_ONTO_TARGET:
                    UpdateLockOntoTarget(elapsed, false);
                    break;
                case TURRET_AI_STATE.LOCK_ONTO_TARGET_AND_ATTACK:
                    UpdateLockOntoTarget(elapsed, true);
                    break;
                case TURRET_AI_STATE.IDLE:
                {
                    break;
                }
            }
        }

        private void UpdateLockOntoTarget(float elapsed, bool allowAttack)
        {
            // Without both transforms the turret neither turns nor fires.
            if (yawParent == null || aimPoint == null) return;
            
            if (currentTargetEntity == null) {
                // The search repeats every frame until an entity is found; when none is found the
                // frame is skipped.
                currentTargetEntity = AppManagerSomerville.singleton.gameStatus.entityManager.FindFirstEntity(targetEntityID);
                if (currentTargetEntity == null) return;
            }
        
            // if target is valid ... do some updating :) 
            var dirToCurrentTarget = (currentTargetEntity.WorldPosition - aimPoint.position);
            dirToCurrentTarget.y = 0.0f; // just y yaw - not pitch!!
            // Horizontal distance, compared directly with the range: with the default 1 to 32, a
            // target 40 units away is ignored.
            var distToTargetSqr = dirToCurrentTarget.magnitude;

            if (distToTargetSqr < validAttackRange.x || distToTargetSqr > validAttackRange.y) {
                return; // too close or too far
            }
            
            // which way should we go!?
            var currentYaw = yawParent.eulerAngles.y;
            // Signed angle about world up from +Z to the target, in -180 to 180, matching the yaw
            // that eulerAngles.y reports.
            var targetYaw = Vector3.SignedAngle(Vector3.forward, dirToCurrentTarget, Vector3.up);
            // Shortest signed turn: a current yaw of 350 and a target of 10 give +20, not -340.
            var deltaAllTheWay = Mathf.DeltaAngle(currentYaw, targetYaw);
            
            var advanceAmount = (elapsed * turretYawRate);
            float bestMethod = targetYaw;
            // Steps by at most advanceAmount. At 90 degrees per second and 0.1 seconds that is 9
            // degrees, so a 20-degree error becomes current+9, while a 5-degree error snaps
            // straight to the target.
            if (advanceAmount < Mathf.Abs(deltaAllTheWay)) {
                bestMethod = currentYaw;
                bestMethod += deltaAllTheWay > 0.0f ? advanceAmount : -advanceAmount;
            }

            // Rebuilt as pure world yaw, so any pitch or roll on yawParent is discarded.
            yawParent.rotation = Quaternion.AngleAxis(bestMethod, Vector3.up);
            
            
            if (!allowAttack) return;
            
            // launch missiles etc

            reloadTimer -= elapsed;
            
            // The timer keeps running down while the turret is out of alignment, so it fires as
            // soon as it lines up after reloading; deltaAllTheWay is the error from before this
            // frame's turn.
            if (reloadTimer <= 0.0f) {
                
                if (Mathf.Abs(deltaAllTheWay) <= allowFireYawMax) {
                
                    reloadTimer = UnityEngine.Random.Range(reloadPeriod.x, reloadPeriod.y);
                    
                    DoLaunchAttack();   
                }
            }
        }

        private void DoLaunchAttack()
        {
            // The reload timer has already been reset when this returns early.
            if (missilePrefab == null) return;
            
            var launchStart = missileLaunchPoint.position;
            var launchDirection = missileLaunchPoint.rotation;

            // Spawns through the entity manager at the launch point's world position and facing.
            AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(missilePrefab, launchStart, launchDirection, null, false, null);
        }
    }
}
