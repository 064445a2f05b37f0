/*
 * Swaps a character's model, avatar and animator controller before spawn, then applies visibility,
 * POI and gravity changes after spawn. Both hooks first run the optional entity filter through
 * IsValidForUse and skip everything on a mismatch.
 */
using UnityEngine;
using UnityEngine.AI;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutCharacterVisuals : SpawnerLoadout
    {
        [Header("In Home Erik & John share a spawner - use this to ensure only specific character can use this")]
        public AssetTagID onlyForSpecificEntity;

        [Header("Optionally supply an outfit to override model and avatar")]
        public CharacterWardrobeOutfit characterWardrobeOutfit;

        [Header("Or just supply an FBX to override model")]
        public Animator overrideFbxPrefab;

        [Header("Override runtime animator controller")]
        public RuntimeAnimatorController overrideRuntimeAnimatorController;

        [Header("Disable character controller on spawn")]
        public bool disableCharacterController = false;

        [Header("Disable gravity so we can float in the air etc")]
        public bool disableGravity = false;

        [Header("Disable affected by POIS")]
        public bool disablePOI = false;


        [Header("This is being deprecated")]
        public CharacterVisualsLoadout loadoutPrefab;

        /// <summary>
        /// With no filter every entity qualifies; otherwise the tag must equal the entity's
        /// assetTagID.
        /// </summary>
        bool IsValidForUse(AssetTagID id)
        {
            if (!onlyForSpecificEntity)
                return true;

            return onlyForSpecificEntity == id;
        }

        public override void OnPreSpawned(SpawnableItem owner)
        {
            var animatedEntity = owner.GetComponent<EntityAnimated>();
            if (animatedEntity)
            {
                if (!IsValidForUse(animatedEntity.assetTagID))
                    return;

                // The original model is saved before any override so it can still be reached
                // afterwards.
                animatedEntity.OriginalAnimatorInstance = animatedEntity.spawnFromFbxPrefab;
                if (overrideFbxPrefab)
                {
                    animatedEntity.spawnFromFbxPrefab = overrideFbxPrefab;
                }

                // This runs after overrideFbxPrefab, so an outfit wins. Its FBX falls back to the
                // wardrobe's base FBX for its gender and size, and the avatar always comes from
                // that base. The current controller is kept when the outfit has none.
                if (characterWardrobeOutfit)
                {
                    animatedEntity.spawnFromFbxPrefab = characterWardrobeOutfit.mainOutfitFBX ? characterWardrobeOutfit.mainOutfitFBX : characterWardrobeOutfit.BaseFBX;
                    animatedEntity.avatarPrefab = characterWardrobeOutfit.BaseAvatar;
                    animatedEntity.runtimeAnimatorController = characterWardrobeOutfit.animatorController ? characterWardrobeOutfit.animatorController : animatedEntity.runtimeAnimatorController;
                }

                // Checked last, so it replaces the outfit's controller.
                if (overrideRuntimeAnimatorController != null)
                {
                    animatedEntity.runtimeAnimatorController = overrideRuntimeAnimatorController;
                }

                // Written every time, so false also clears any value already set on the entity.
                animatedEntity.disableCharacterController = disableCharacterController;
            }
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            var animatedEntity = owner.GetComponent<EntityAnimated>();
            if (animatedEntity)
            {
                // Returning here also skips the POI and gravity steps below.
                if (!IsValidForUse(animatedEntity.assetTagID))
                    return;

                if (loadoutPrefab)
                {
                    loadoutPrefab.OnApplyVisuals(animatedEntity);
                }
            }

            if (disablePOI && animatedEntity)
            {
                var poiComp = animatedEntity.GetEntityComponent<EntityComponentPOIManager>();
                if (poiComp)
                {
                    poiComp.ExternallyDisabled = true;
                }
            }

            if (disableGravity && animatedEntity)
            {
                animatedEntity.SetGravityWanted(false);
            }
        }
    }
}
