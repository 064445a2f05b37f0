/*
 * Defines a game item whose ID is the GameObject name, read on first access and cached after that,
 * together with the player actions that owning it forbids and a per-owner update hook that does
 * nothing in this base class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameItemDefinition : MonoBehaviour
    {
        private bool initialised;
        private string _id;
        public string itemID
        {
            get
            {
                if (!initialised)
                {
                    _id = name;
                    initialised = true;
                }
                return _id;
            }

        }

        [Header("Debug description if that would be helpful")]
        public string debugDescription = "";


        [Header("When you own this item you cannot do the following actions")]
        public List<PlayerStatus.ePlayerAction> restrictedActions;




        public virtual void OnOwnerUpdate( EntityPlayer owner)
        {
        }
    }
}
