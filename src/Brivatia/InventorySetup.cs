/*
 * Holds Inspector data: a list of item definitions to grant, optionally limited to one character
 * by its AssetTagID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class InventorySetup : MonoBehaviour
    {
        [Header("If this is for a specific character set their AssetTagID otherwise leave blank")]
        public AssetTagID onlyForCharacter;

        [Header("Items They Receive")]
        public List<GameItemDefinition> items;
    }
}
