/*
 * Holds the controlled player's state: permitted actions, inside/outside location, damage, item
 * restrictions and death handling. `IsActionAllowed` combines several gates, from game readiness
 * through external restriction counters to inventory and controller vetoes. Ragdoll deaths call
 * `DoKillPlayer` at once. An animation death only plays the animation and registers a listener so
 * a later named event calls `DoKillPlayer`. `DoKillPlayer` raises damage to the limit, which is
 * what `HasMainPlayerDied` reports.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;
using Brivatia.Common;
using Cinemachine.PostFX;

namespace brivatia
{
    public class PlayerStatus : MonoBehaviour
    {
        [Header("Who is the main character being controlled by the player")]
        public AssetTagID mainPlayersAssetID;

        [Header("Base Actions Of Player")]
        public List<ePlayerAction> allowedActions;

        public enum ePlayerAction
        {
            None,
            MoveAround,
            RunWhenOutside,
            Jump,
            CrouchOrCrawl,
            PlayerInput,
            RunWhenInsideAndOutside,
            RollWhenSolidified,
        };

        public enum ePlayerEnvironment
        {
            None,
            Inside,
            Outside,
        }

        [Header("Current Location")]
        public ePlayerEnvironment playerEnvironment = ePlayerEnvironment.Inside;

        [Header("Player Health (Damage Taken)")]
        public float playerDamageLimit = 3;
        /// <summary>
        /// Death sets this equal to `playerDamageLimit`; `HasMainPlayerDied` compares the two with
        /// `&gt;=`.
        /// </summary>
        public float playerDamageCurrentLevel = 0;
        public bool playerHasDrowned = false;

        public bool playerCannotDrown = false;

        [Header("John's Exhaustion Level")]
        [Range(0, 1)]
        public float exhaustionLevel = 0;

        [Header("John's Anxiety Level")]
        [Range(0, 1)]
        public float emotionScared = 0;

        [Header("Items the player cannot use")]
        public List<string> restrictedItems;

        [Header("When no items specified use this as the default")]
        public List<GameItemDefinition> defaultInventory;

        public ePlayerDeathAnimation playerDeathAnimation = PlayerStatus.ePlayerDeathAnimation.None;

        /// <summary>
        /// Created when an animation death is set up; its listener is removed in `OnDestroy`.
        /// </summary>
        EventData deathEvent;

        public bool PlayerDeathHasBeenTriggered
        {
            get; set;
        }

        public bool debugDisableExhaustion
        {
            get; set;
        }

        /// <summary>
        /// Any value above zero blocks PlayerInput in `IsActionAllowed`, regardless of
        /// `allowedActions`. Death visuals increment it, and no code in this class decrements it.
        /// </summary>
        public int externalSystemsRestricting_PlayerInput
        {
            get; set;
        }

        /// <summary>
        /// Any value above zero blocks MoveAround the same way.
        /// </summary>
        public int externalSystemsRestricting_MoveAround
        {
            get; set;
        }

        public void OnStartGame()
        {
        }

        public bool IsThePlayerControlledAsset(AssetTagID id)
        {
            return (id == mainPlayersAssetID);
        }

        /// <summary>
        /// True when no tag is assigned or no entity is found for it, and false when an entity
        /// already carries the tag.
        /// </summary>
        public bool IsMainPlayersAssetIDAvailable()
        {
            if (mainPlayersAssetID == null)
            {
                return true;
            }
            EntityBase obj = AppManagerSomerville.Helper_FindEntity(mainPlayersAssetID);
            return (obj == null);
        }

        /// <summary>
        /// A null inventory counts as empty.
        /// </summary>
        public bool IsInventoryEmpty()
        {
            return (inventory == null || inventory.GetItemsOwned().Count == 0);
        }

        /// <summary>
        /// Calls `AddItem` once per list entry, so a definition listed twice is passed twice.
        /// </summary>
        public void GiveDefaultInventoryItems()
        {
            foreach(GameItemDefinition def in defaultInventory)
            {
                inventory.AddItem(def.itemID, false);
            }
        }

        /// <summary>
        /// Not owned here; each access reads the app manager's current player inventory.
        /// </summary>
        public GameItemInventory inventory
        {
            get
            {
                return AppManager.CurrentPlayerCharactersInventory;
            }
        }

        /// <summary>
        /// Stores the caller's list reference, so later changes through this class also alter the
        /// caller's list.
        /// </summary>
        public void SetActionsAllowed(List<ePlayerAction> actions)
        {
            allowedActions = actions;
        }

        /// <summary>
        /// Contains-checks keep the list free of duplicates added through this method. `Remove`
        /// drops the first occurrence only.
        /// </summary>
        public void SetActionAllowed(ePlayerAction action, bool isAllowed)
        {
            if (isAllowed)
            {
                if (!allowedActions.Contains(action))
                {
                    allowedActions.Add(action);
                }
            }
            else
            {
                if (allowedActions.Contains(action))
                {
                    allowedActions.Remove(action);
                }
            }
        }

        /// <summary>
        /// Gates in order: not ready gives false; an ending game blocks input and movement;
        /// positive restriction counters block the same two; the action must be in
        /// `allowedActions`; then the inventory and the interaction and item controllers can each
        /// veto. RunWhenOutside additionally requires the Outside environment, so it is refused
        /// while Inside. RunWhenInsideAndOutside has no such check.
        /// </summary>
        public bool IsActionAllowed(ePlayerAction action)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return false;
            }
            if (AppManagerSomerville.singleton.IsCurrentGameEnding)
            {
                // Changed the player so we see him but cannot be in action while its ending
                if (action == ePlayerAction.PlayerInput || action == ePlayerAction.MoveAround)
                {
                    return false;
                }
            }
            if (action == ePlayerAction.PlayerInput && externalSystemsRestricting_PlayerInput > 0)
            {
                return false;
            }
            if (action == ePlayerAction.MoveAround && externalSystemsRestricting_MoveAround > 0)
            {
                return false;
            }

            if (allowedActions.Contains(action))
            {
                bool finalAllowed = inventory.IsActionAllowed(action);

                // Each controller is consulted only while earlier checks still allow, and is
                // skipped when absent.
                if (finalAllowed && AppManagerSomerville.Helper_PlayerInteractionController)
                {
                    finalAllowed = AppManagerSomerville.Helper_PlayerInteractionController.IsActionAllowed(action);
                }
                if (finalAllowed && AppManagerSomerville.Helper_PlayerItemController)
                {
                    finalAllowed = AppManagerSomerville.Helper_PlayerItemController.IsActionAllowed(action);
                }
                if (finalAllowed && action == ePlayerAction.RunWhenOutside)
                {
                    finalAllowed = (playerEnvironment == ePlayerEnvironment.Outside);
                }
                return finalAllowed;
            }
            return false;
        }

        public void SetItemRestriction(AssetTagID tag, bool restricted)
        {
            // Restrictions are keyed by the tag's name, so two tags with the same name share one
            // entry.
            string id = tag.name;
            if (restricted)
            {
                if (!restrictedItems.Contains(id))
                {
                    restrictedItems.Add(id);
                }
            }
            else
            {
                if (restrictedItems.Contains(id))
                {
                    restrictedItems.Remove(id);
                }
            }
        }

        public bool IsItemRestricted(AssetTagID tag)
        {
            // A null tag is reported and treated as restricted.
            if (tag == null)
            {
                DebugManager.PostError("Missing tag in IsItemRestricted", true);
                return true;
            }
            string id = tag.name;
            return (restrictedItems.Contains(id));
        }

        public bool IsPrimaryPowerOwned
        {
            get
            {
                GameItemManager itemManager = AppManagerSomerville.singleton.gameItemManager;
                // True only when the inventory holds at least one of the manager's primary power
                // item. Unlike the secondary and combo checks, this one does not also require
                // `IsGameAndMainPlayerReady`.
                return (inventory != null && itemManager != null && itemManager.primaryPowerItem && itemManager.primaryPowerItem && inventory.CountItems(itemManager.primaryPowerItem.itemID) > 0);
            }
        }

        public bool IsSecondaryPowerOwned
        {
            get
            {
                GameItemManager itemManager = AppManagerSomerville.singleton.gameItemManager;
                return (inventory != null && itemManager != null && AppManagerSomerville.IsGameAndMainPlayerReady
                        && itemManager.secondaryPowerItem && inventory.CountItems(itemManager.secondaryPowerItem.itemID) > 0);
            }
        }

        public bool IsComboPowerOwned
        {
            get
            {
                GameItemManager itemManager = AppManagerSomerville.singleton.gameItemManager;
                return (inventory != null && itemManager != null && AppManagerSomerville.IsGameAndMainPlayerReady
                        && itemManager.comboPowerItem && inventory.CountItems(itemManager.comboPowerItem.itemID) > 0);
            }
        }

        /// <summary>
        /// Feeds the direction of the killing source to the animator. Nothing is written when the
        /// player or its animator instance is missing.
        /// </summary>
        private void SetAnimationExtras(float side, float front)
        {
            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if(!player)
            {
                return;
            }

            if (player.SpawnedAnimatorInstance != null)
            {
                player.SpawnedAnimatorInstance.SetFloat("impact_side", side);
                player.SpawnedAnimatorInstance.SetFloat("impact_front", front);
            }
        }

        bool DebugLastDeathAnimationDirectionValid = false;
        Vector3 DebugLastDeathAnimationDirection;
        Vector3 DebugLastDeathAnimationDirection2;

        /// <summary>
        /// Returns false when immortality is on or an animation death is already set, so only the
        /// first call takes effect. Otherwise it sets the death type and animation and listens for
        /// the `deathEventName` event, whose handler performs the kill. It then plays the death
        /// visuals and removes MoveAround and PlayerInput from `allowedActions`. The kill itself is
        /// deferred to that event.
        /// </summary>
        public bool DelayPlayerDeathViaAnimationTrigger(ePlayerDeathAnimation deathAnimation, bool setPositionData, Vector3 position)
        {
            if (HelperEditorSettings.DebugPlayerIsImmortal)
            {
                return false;
            }
            if (playerDeathType == ePlayerDeathType.Animation)
            {
                return false;
            }

            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
            {
                // Sets the pending root-motion yaw to zero before the death animation starts.
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetPendingRootMotionYaw(0f);
            }


            PlayerDeathHasBeenTriggered = true;
            playerDeathType = ePlayerDeathType.Animation;
            playerDeathAnimation = deathAnimation;
            deathEvent = EventManager.CreateEventData(deathEventName);
            EventManager.AddEventListener(deathEvent, OnDeathEvent, null);

            if (setPositionData)
            {
                EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
                if (player)
                {
                    Vector3 toTarget = position - player.WorldPosition;
                    // The y of the offset is zeroed so the angle is measured on the horizontal
                    // plane; the local direction below drops y again.
                    toTarget.y = 0;
                    // Example: player facing +Z with the source at +X gives angle 90 and local
                    // direction (1,0,0), so side is 1 and front is 0.5. A source directly ahead
                    // gives 0 and 0, and one directly behind gives front 1.
                    float angle = Vector3.SignedAngle(player.transform.forward, toTarget, Vector3.up);

                    // Rotating by the inverse world rotation expresses the offset in the player's
                    // own axes, so x reads as left/right.
                    Vector3 localDir = Quaternion.Inverse(player.WorldRotation) * toTarget;
                    localDir.y = 0;
                    localDir.Normalize();
                    SetAnimationExtras(localDir.x, angle / 180f); // go from -180 to 180 data range to -1, 1 parameter range

                    DebugLastDeathAnimationDirection = (player.WorldRotation * localDir);
                    DebugLastDeathAnimationDirection2 = toTarget;
                    DebugLastDeathAnimationDirectionValid = true;
                }
            }

            // With the death type now Animation, this sends the animation index and fires the
            // death trigger.
            TriggerDeathStateVisualsInPlayer();

            if(allowedActions.Contains(ePlayerAction.MoveAround))
            {
                allowedActions.Remove(ePlayerAction.MoveAround);
            }
            if (allowedActions.Contains(ePlayerAction.PlayerInput))
            {
                allowedActions.Remove(ePlayerAction.PlayerInput);
            }

            return true;
        }

        /// <summary>
        /// Uses whatever `playerDeathType` is current, which is Ragdoll unless an animation death
        /// set it otherwise.
        /// </summary>
        public void KillPlayerWithDamage()
        {
            if (HelperEditorSettings.DebugPlayerIsImmortal)
            {
                return;
            }
            TriggerDeathStateVisualsInPlayer();
            DoKillPlayer();
        }

        public void KillPlayerWithRagDoll()
        {
            if (HelperEditorSettings.DebugPlayerIsImmortal)
            {
                return;
            }
            playerDeathType = ePlayerDeathType.Ragdoll;
            TriggerDeathStateVisualsInPlayer();
            DoKillPlayer();
        }

        public void KillPlayerWithRagDollImpact(Vector3 direction, float force)
        {
            if (HelperEditorSettings.DebugPlayerIsImmortal)
            {
                return;
            }
            playerDeathType = ePlayerDeathType.Ragdoll;
            TriggerDeathStateVisualsInPlayer();

            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if(player)
            {
                EntityComponentIKManagerBiped entityBiped = player.GetEntityComponent<EntityComponentIKManagerBiped>();
                BipedIKManager bipedIkManager = entityBiped ? entityBiped.bipedIKManager : null;
                if(bipedIkManager)
                {
                    // Runs after the death visuals have activated the ragdoll. The impulse is
                    // direction scaled by force: (0,0,1) with force 5 gives (0,0,5).
                    bipedIkManager.ApplyForceToRagdoll(direction * force);
                }
            }
            DoKillPlayer();
        }

        public void OnDeathEvent()
        {
            DoKillPlayer();
        }

        /// <summary>
        /// Puts the game into the killed fade-out state and sets damage to the limit, so
        /// `HasMainPlayerDied` reports true from then on.
        /// </summary>
        public void DoKillPlayer()
        {
            AppManagerSomerville.singleton.gameStatus.InSpecialState = MasterGameStatus.eSpecialState.PlayerKilledFadeOut;
            playerDamageCurrentLevel = playerDamageLimit;
        }

        public bool HasMainPlayerDied()
        {
            if(playerHasDrowned || (playerDamageCurrentLevel >= playerDamageLimit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without a player entity this returns before the input counter is incremented. With type
        /// None only the input block is applied.
        /// </summary>
        void TriggerDeathStateVisualsInPlayer()
        {
            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if (player == null)
            {
                return;
            }
            externalSystemsRestricting_PlayerInput++;

            if (playerDeathType == ePlayerDeathType.Ragdoll)
            {
                EntityComponentIKManagerBiped entityBiped = player.GetEntityComponent<EntityComponentIKManagerBiped>();
                if (entityBiped)
                {
                    entityBiped.bipedIKManager.ActivateRagdoll();
                }
            }
            else if (playerDeathType == ePlayerDeathType.Animation)
            {
                if (player.SpawnedAnimatorInstance != null)
                {
                    // The enum is sent as an integer, e.g. HitByCar gives 3, so the enum order
                    // must match the animator's indices.
                    player.SpawnedAnimatorInstance.SetInteger("death_anim_index", (int)playerDeathAnimation);
                    player.SpawnedAnimatorInstance.SetTrigger("trigger_death");
                }
            }
        }

        void OnDestroy()
        {
            if(deathEvent != null)
            {
                EventManager.RemoveEventListener(deathEvent, null);
            }
        }

        // Death related
        [Header("Death Type")]
        public ePlayerDeathType playerDeathType = ePlayerDeathType.Ragdoll;
        /// <summary>
        /// Read when an animation death registers its listener; changing it afterwards does not
        /// move an existing listener.
        /// </summary>
        public string deathEventName = "DeathEvent";

        public enum ePlayerDeathAnimation
        {
            None,
            Stalker,
            APCLight,
            HitByCar,
        }

        public enum ePlayerDeathType
        {
            None,
            Ragdoll,
            Animation
        }
    }
}
