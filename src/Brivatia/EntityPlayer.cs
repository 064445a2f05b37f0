using UnityEngine;

namespace brivatia
{
    [AddComponentMenu( "brivatia/Entity/EntityPlayer" )]
    public class EntityPlayer : EntityAnimated
    {
        // Controllers
        private EntityComponentPathFollower pathFollower;

        public override void OnSpawned( bool wantHidden )
        {
            base.OnSpawned( wantHidden );

            pathFollower = GetEntityComponent<EntityComponentPathFollower>();
        }

        /// <summary>
        /// Claims the player slot when this entity's asset is the controlled one, or when the slot
        /// is free, then registers its controllers with gameSettings unless it is already
        /// registered.
        /// </summary>
        public override void OnUpdateStageA( float elapsed )
        {
            if ( IsPendingDestruction())
            {
                return;
            }

            // Can't reference game to check needed
            if ( !AppManagerSomerville.IsGameReady )
            {
                return;
            }

            // Determine reference player status
            if ( AppManagerSomerville.IsGameReady )
            {
                // We could still be in title
                PlayerStatus playerStatus = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;

                // Determine if we control the game
                bool itIsThePlayerForSure = playerStatus.IsThePlayerControlledAsset( assetTagID );
                // The first player entity to update while the slot is free takes it and writes its
                // own asset ID into the player status.
                if ( !itIsThePlayerForSure && playerStatus.IsMainPlayersAssetIDAvailable() )
                {
                    // Do NOT do this on the first loading screen
                    playerStatus.mainPlayersAssetID = assetTagID; // player entity is always set the game asset ID                    
                    itIsThePlayerForSure = true;
                }             

                // Always assume we're the player if the game status is unable to tell us (and game player slot is free)
                if ( itIsThePlayerForSure
                    && AppManagerSomerville.singleton.gameSettings.currentPlayerEntity != this ) // Dupe check
                {
                    EntityComponentMasterPlayerController playerController = GetEntityComponent<EntityComponentMasterPlayerController>();
                    if ( playerController )
                    {
                        AppManagerSomerville.singleton.gameSettings.SetQuickAccessPlayerData( this, playerController.stateDrivenCharacter, GetEntityComponent<EntityComponentInteractionController>(), GetEntityComponent<EntityComponentItemController>(), GetEntityComponent<EntityComponentPathFollower>() );
                    }
                    // Have a wrecking ball / spectre
                    else if ( GetEntityComponent<EntityComponentFlyMovement>() != null ) 
                    {
                        AppManagerSomerville.singleton.gameSettings.SetQuickAccessPlayerData( this );
                    }        
                }
            }

            base.OnUpdateStageA( elapsed );
        }

        // 2d mode as per path no pan means do not spawn ground events (being too far from the ground is not checked, as this is about non-spinning pose only)
        public override bool IsIn2dMode()
        {
            return pathFollower && pathFollower.IsFollowingPathOrZoneCentre;
        }

    }
}
