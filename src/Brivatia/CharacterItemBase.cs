/*
 * Shared behaviour for items a character holds. On initialise it reparents the in-use and idle
 * visual roots onto bones of the owner's skeleton, then shows or hides them as the item moves
 * between none, owned and in use. Unity's Update forwards each frame to the virtual OnUpdate, and
 * derived items override the use, aim and update hooks. Ownership is checked against the owner's
 * inventory whenever itemDefinition is set. restrictedActionsWhenInUse blocks player actions only
 * while the item is in use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AK.Wwise;

namespace brivatia
{
public class CharacterItemBase : MonoBehaviour {

    public enum eAimStyle {
        None,
        WeaponStyleAim,
        TorchStyleAim,
        SculptingToolStyleAim,
        CircleAroundCharacterWithNoIK,
        HeavyObjectStyleAim,
        UmbrellaStyleAim,
        CoffeeStyleAim,
    }
    
    public enum eVisualStatus {
        None,
        ItemOwned,
        ItemInUse,
    }
    
    [Header("Does this item relate to owning an inventory item")]
    public GameItemDefinition itemDefinition;
    
    [Header("Should an item be spawned if this gets manually added to a players inventory?")]
    public CharacterItemInteractionBase interactionItemToSpawn;
    public bool searchForItemInSceneBeforeSpawningNewItem;

    [Header("Any restricted actions when item is in use?")]
    public List<PlayerStatus.ePlayerAction> restrictedActionsWhenInUse;
    

    public Transform visualParent;

    [Header("Does this item have visuals when it is owned but not in use")]
    public bool useVisualsWhenIdle;
    public Transform visualsWhenIdleParent;

    
    [Header("Can this item be aimed at things?")]
    public eAimStyle aimStyle;
    public Transform aimTransform;
    
    [Header("Should we adjust the visual aiming when auto target takes over?")]
    public bool dontAdjustAimVisuallyWhenAutoTargeting = true;
    
    [Header("When we are using this item this gets activated")]
    public BipedSkeletonDefinition.eBone attachedTo = BipedSkeletonDefinition.eBone.RightHandProp;
    public BipedSkeletonDefinition.eBone attachedToWhenIdle = BipedSkeletonDefinition.eBone.Hips;
    
    protected EntityComponentItemController owner;
    protected bool isBeingAimed;
    /// <summary>
    /// Starts as ItemInUse so that the call at the end of OnInitialise, which passes ItemOwned or
    /// None, always differs and therefore applies the visual activation.
    /// </summary>
    protected eVisualStatus visualStatus = eVisualStatus.ItemInUse;
    
    public virtual void OnInitialise(EntityComponentItemController _owner) {
        owner = _owner;
        isBeingAimed = false;
        // Without an IK manager or skeleton instance, both visual roots stay under their prefab
        // parents.
        BipedSkeletonRuntimeInstance bsri = owner.ikManager ? owner.ikManager.bipedSkeletonInstance : null;
        if (bsri) {
            // Root means "don't reparent". SetParent with false keeps the local position and
            // rotation, so offsets authored on the visual become offsets from the bone.
            if (visualParent && attachedTo != BipedSkeletonDefinition.eBone.Root) {
                GameObject go = bsri.GetBone(attachedTo);
                if (go) {
                    visualParent.SetParent(go.transform, false);
                }
            }
            if (visualsWhenIdleParent && attachedToWhenIdle != BipedSkeletonDefinition.eBone.Root) {
                GameObject go = bsri.GetBone(attachedToWhenIdle);
                if (go) {
                    visualsWhenIdleParent.SetParent(go.transform, false);
                }
            }
        }
        UpdateVisualStatus(IsAvailable() ? eVisualStatus.ItemOwned : eVisualStatus.None);
    }

    private void Update() {
        OnUpdate(Time.deltaTime);
    }

    /// <summary>
    /// Items with no definition count as always available. Otherwise there must be an owner whose
    /// inventory owns the item, and an item with no owner yet reports false.
    /// </summary>
    public virtual bool IsAvailable() {
        if (itemDefinition == null) {
            return true;
        }
        GameItemInventory inventory = owner ? owner.OwnerInventory : null;
        return inventory != null && inventory.IsItemOwned(itemDefinition);
    }

    /// <summary>
    /// Falls back to None when the item isn't owned, so unowned items never report the owner's
    /// charge.
    /// </summary>
    public EntityComponentChargePower.Power GetActiveCharge() {
        if (IsAvailable()) {
            return owner.GetActiveCharge();
        } else {
            return EntityComponentChargePower.Power.None;
        }
    }

    public virtual void OnUpdate(float elapsed) {
        
    }

    public virtual void OnUseStart() {
        UpdateVisualStatus(eVisualStatus.ItemInUse);
    }

    public virtual void OnUseEnd(bool isOwned) {
        UpdateVisualStatus(isOwned ? eVisualStatus.ItemOwned : eVisualStatus.None);
    }

    public virtual void OnAimStart() {
        isBeingAimed = true;
    }

    public virtual void OnAimEnd() {
        isBeingAimed = false;
    }
    
    public virtual void UpdateVisualStatus(eVisualStatus newVisualStatus) {
        // Work happens only on a real status change, and each SetActive call is skipped when the
        // object already has the wanted state.
        if (newVisualStatus != visualStatus) {
            visualStatus = newVisualStatus;
            if (visualParent) {
                bool want_active = visualStatus == eVisualStatus.ItemInUse;
                if (visualParent.gameObject.activeSelf != want_active) {
                    visualParent.gameObject.SetActive(want_active);
                }
            }
            if (visualsWhenIdleParent) {
                // Idle visuals show only when useVisualsWhenIdle is set and the status is
                // ItemOwned; in use, only the visualParent root is active.
                bool want_active = useVisualsWhenIdle && visualStatus == eVisualStatus.ItemOwned;
                if (visualsWhenIdleParent.gameObject.activeSelf != want_active) {
                    visualsWhenIdleParent.gameObject.SetActive(want_active);
                }
            }
        }
    }

    public virtual void OnItemDoAction(EntityComponentItemController controller) {
        
    }
    public virtual bool IsActionAllowed(PlayerStatus.ePlayerAction action, bool inUse) {
        // Restrictions apply only when the caller passes inUse; an idle item allows every action.
        if (inUse && restrictedActionsWhenInUse.Contains(action)) {
            return false;
        }
        return true;
    }

    public virtual bool GetDebug(out string text) {
        text = null;
        return false;
    }
    
    public void RemoveItemFromInventory() {
        // Needs both owner and itemDefinition to be set.
        owner.OwnerInventory.TryRemoveItem(itemDefinition.itemID);
    }
}
}
