/*
 * Owns the runtime copies of a character's items. OnStart instantiates one copy per itemPrefabs
 * entry under this object, keeping the list order so prefab indices serve as item indices. OnReset
 * then hands the owning controller to each copy, so it must come after OnStart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class CharacterItemManager : MonoBehaviour
    {
        private List<CharacterItemBase> itemInstances = new List<CharacterItemBase>();
        public List<CharacterItemBase> itemPrefabs;

        public int TotalItems { get { return items.Count; } }
        public List<CharacterItemBase> items { get { return itemInstances; } }
        
        public void OnStart()
        {
            foreach (var itemPrefab in itemPrefabs)
            {                
                    CharacterItemBase instance = GameObject.Instantiate(itemPrefab);
                    instance.transform.position = Vector3.zero;
                    instance.transform.rotation = Quaternion.identity;
                    itemInstances.Add(instance);
                    // With worldPositionStays false, the zeroed world position and rotation become
                    // local values, so each copy sits at this object's origin.
                    instance.transform.SetParent(transform, false);         
            }           
        }

        public void OnReset(EntityComponentItemController _owner)
        {
            foreach (CharacterItemBase item in items)
            {
                if (item)
                {
                    item.OnInitialise(_owner);
                }
            }
        }

        public CharacterItemBase GetItem(int index)
        {
            // An out-of-range index gives null rather than an exception. DoesCharacterOwnItem
            // relies on this.
            if (index >= 0 && index < items.Count)
            {
                return items[index];
            }
            return null;
        }

        public bool DoesCharacterOwnItem(int index)
        {
            CharacterItemBase item = GetItem(index);
            // An item counts as owned only if it exists and reports IsAvailable.
            if (item && item.IsAvailable())
            {
                return true;
            }
            return false;
        }        
    }
}
