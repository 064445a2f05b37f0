/*
 * Hands player control to the EntityPlayer that playerUnderControl resolves to. Update retries the
 * resolve each frame until it succeeds, then switches once. OnDisable clears the flag, so enabling
 * the component again repeats the switch.
 */
using UnityEngine;

namespace brivatia
{
    public class MainPlayerSwitch : MonoBehaviour
    {
        [Header("Who will become the controlled player")]
        public Object playerUnderControl;
        
        private bool completed = false;
        
        private void OnDisable()
        {
            completed = false;
        }

        private void Update()
        {
            if (completed == false)
            {
                var player = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityPlayer>(
                playerUnderControl, false);
                if (player)
                {
                    AssignControlToPlayer(player);
                    completed = true;
                }
            }
        }

        private void AssignControlToPlayer(EntityPlayer new_player)
        {
            // Nothing changes if the target is already the current player entity. Otherwise the
            // stored main-player asset ID is updated, and the new player's master controller is
            // told to resume only when that ID actually changed.
            var mainPlayer = AppManagerSomerville.Helper_PlayerEntity;
            if (new_player == mainPlayer)
            {
                return;
            }

            if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.mainPlayersAssetID != new_player.assetTagID)
            {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.mainPlayersAssetID = new_player.assetTagID;
                var masterController = new_player.GetEntityComponent<EntityComponentMasterPlayerController>();
                if(masterController)
                {
                    masterController.OnResumePlayerControllable();
                }
            }
        }
    }
}
