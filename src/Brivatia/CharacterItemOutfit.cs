/*
 * Shows and hides an outfit. OnInitialise parents each garment's visuals to its skeleton bone. It
 * also collects and hides every transform under the owner whose name appears in skinnedMeshAssets.
 * Use start and end switch the garments on and off, while visual status changes switch the
 * collected meshes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace brivatia
{
    public class CharacterItemOutfit : CharacterItemBase
    {
        [Serializable]
        public class OutfitItem
        {           
            public Transform visuals;
            public BipedSkeletonDefinition.eBone attachedTo;
        }
        public List<OutfitItem> garments;

        [Header("If the item visuals already live on the character - e.g. Johns backpack")]
        public List<string> skinnedMeshAssets;
        private List<Transform> skinnedMeshInstances = new List<Transform>();
        
        public override void OnInitialise(EntityComponentItemController _owner)
        {
            base.OnInitialise(_owner);
            
            BipedSkeletonRuntimeInstance skeleton = owner.ikManager ? owner.ikManager.bipedSkeletonInstance : null;
            if (skeleton)
            {
                foreach (OutfitItem outfitItem in garments)
                {
                    GameObject bone = skeleton.GetBone(outfitItem.attachedTo, true);
                    if (bone)
                    {                        
                        // worldPositionStays false keeps each garment's local offset, now relative
                        // to the bone.
                        outfitItem.visuals.SetParent(bone.transform, false);
                    }
                }
            }  

            // Cleared first, so calling OnInitialise again does not collect duplicates.
            skinnedMeshInstances.Clear();
            // Passing true includes inactive objects, so meshes already hidden by an earlier call
            // are found again.
            Transform[] transforms = owner.GetOwner().GetComponentsInChildren<Transform>(true);
            foreach (var child in transforms)
            {
                // Names must match exactly, and every transform with a listed name is collected.
                if (skinnedMeshAssets.Contains(child.name))
                {                    
                    skinnedMeshInstances.Add(child);
                    child.gameObject.SetActive(false);
                }
            }
        }

        public override void OnUseStart()
        {
            foreach (OutfitItem outfitItem in garments)
            {                
                outfitItem.visuals.gameObject.SetActive(true);
            }            
        }

        public override void OnUseEnd(bool isOwned)
        {
            foreach (OutfitItem outfitItem in garments)
            {                       
                outfitItem.visuals.gameObject.SetActive(false);
            }           
        }
        public override void UpdateVisualStatus(eVisualStatus newVisualStatus)
        {
            base.UpdateVisualStatus(newVisualStatus);
            // Any visual status other than None shows the collected meshes.
            bool active = newVisualStatus != eVisualStatus.None;
            foreach (var itemRenderer in skinnedMeshInstances)
            {
                itemRenderer.gameObject.SetActive(active);
            }
        }
    }
}
