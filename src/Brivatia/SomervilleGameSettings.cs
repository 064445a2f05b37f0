/*
 * Holds game-wide tuning values, layer masks and debug assets set in the inspector, together with
 * cached references to the current player and its components. The SetQuickAccessPlayerData
 * overloads fill that cache and keep AppManagerSomerville.cached_PlayerIsReady in step with
 * whether a player is held; OnDestroy resets the flag. OnStartGame clears the camera helper and
 * forwards to worldManager. The static helpers read the settings reached through
 * AppManagerSomerville.singleton.gameSettings.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu( "Studio/Core/SomervilleGameSettings" )]
    public class SomervilleGameSettings : MonoBehaviour
    {
        public float _fadePeriodOnPlayerDeath = 0.02f;
        public float _fadeUpPeriodOnRestartAfterPlayerDeath = 2.0f;

        public float _waitPeriodAfterDeathBeforeFadeStarts = 0.25f;

        public WorldManager worldManager;

        private CameraTargetHelper _currentCameraHelper;

        private EntityPlayer _currentPlayerEntity;

        private StateDrivenCharacterBase _stateDrivenCharacterBase;
        private EntityComponentInteractionController _interactionController;
        private EntityComponentItemController _itemController;
        private EntityComponentPathFollower _pathFollower;


        public LayerMask defaultGroundLayerMask;
        public LayerMask AICheckForCollisionsLayerMask;
        public LayerMask AICheckForWallsCollisionLayerMask;

        public DroneFormationManager defaultDroneFormationData;

        [Header("Surface Snaker Debug Render")]
        public Mesh surfaceSnakerDebugHeadMesh;
        public Material surfaceSnakerDebugHeadMaterial;
        public Mesh surfaceSnakerDebugBodyMesh;
        public Material surfaceSnakerDebugBodyMaterial;

        [Header( "Material We can set colour on" )]
        public Material simpleColourMaterial;



        /// <summary>
        /// Only the camera helper is cleared here; the player caches keep their values until
        /// SetQuickAccessPlayerData replaces them.
        /// </summary>
        public void OnStartGame()
        {
            // important because the camera and player are destroyed on each game
            // start, and we don't want stale references
            _currentCameraHelper = null;

            worldManager.OnStartGame();
        }

        //-------------------------------------------------------------------------
        public EntityPlayer TryGetPlayerEntity()
        {
            // Returns the cached player, which is null until SetQuickAccessPlayerData supplies
            // one.
            return _currentPlayerEntity;
        }

        //-------------------------------------------------------------------------
        public CameraTargetHelper currentCameraHelper
        {
            get { return _currentCameraHelper; }
            set { _currentCameraHelper = value; }
        }

        //-------------------------------------------------------------------------
        public Transform currentPlayerTransform
        {
            get
            {
                // Unity's bool conversion makes a destroyed player count as absent, so this
                // returns null rather than touching a destroyed object.
                if ( currentPlayerEntity )
                {
                    return currentPlayerEntity.PositionTracker;
                }
                else
                {
                    return null;
                }
            }
        }

        //-------------------------------------------------------------------------
        public void SetQuickAccessPlayerData( EntityPlayer player, StateDrivenCharacterBase stateDrivenCharacterBase,
            EntityComponentInteractionController interactionController,
            EntityComponentItemController itemController,
            EntityComponentPathFollower pathFollower )
        {
            // All five caches are replaced together, so passing nulls clears them. The ready flag
            // depends only on the player, and Unity's != makes a destroyed player count as not
            // ready.
            _currentPlayerEntity = player;
            _stateDrivenCharacterBase = stateDrivenCharacterBase;
            _interactionController = interactionController;
            _itemController = itemController;
            _pathFollower = pathFollower;

            // caching this in AppManager makes a big difference to main thread performance
            AppManagerSomerville.cached_PlayerIsReady = _currentPlayerEntity != null;
        }

        //-------------------------------------------------------------------------
        public void SetQuickAccessPlayerData( EntityPlayer player)
        {
            // Only the player is replaced; the component caches keep whatever the five-argument
            // overload last stored, which may belong to an earlier player.
            _currentPlayerEntity = player;

            // caching this in AppManager makes a big difference to main thread performance
            AppManagerSomerville.cached_PlayerIsReady = _currentPlayerEntity != null;
        }

        //-------------------------------------------------------------------------
        public EntityPlayer currentPlayerEntity
        {
            get { return _currentPlayerEntity; }
        }

        //-------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Only the ready flag is reset; the cached references are left as they are.
            AppManagerSomerville.cached_PlayerIsReady = false;
        }
        
        /// <summary>
        /// A plain stored value with no logic here; nothing in this class reads it.
        /// </summary>
        public EntityBase OverrideCurrentCameraEntity { get; set; }
        
        public StateDrivenCharacterBase stateDrivenCharacterBase
        {
            get { return _stateDrivenCharacterBase; }
        }

        public EntityComponentInteractionController interactionController
        {
            get { return _interactionController; }
        }

        public EntityComponentItemController itemController
        {
            get { return _itemController; }
        }

        public EntityComponentPathFollower pathFollower
        {
            get { return _pathFollower; }
        }

        public static bool GetSurfaceSnakerDetails( out Mesh head, out Material headMaterial, out Mesh body, out Material bodyMaterial )
        {
            // Reads the settings owned by the app manager singleton; returns true whenever those
            // settings exist, even if some of the meshes or materials are unassigned.
            SomervilleGameSettings gameSettings = null;

                if ( AppManagerSomerville.singleton )
                {
                    gameSettings = AppManagerSomerville.singleton.gameSettings;
                }

                if ( gameSettings)
                {
                    head = gameSettings.surfaceSnakerDebugHeadMesh;
                    headMaterial= gameSettings.surfaceSnakerDebugHeadMaterial;
                    body = gameSettings.surfaceSnakerDebugBodyMesh;
                    bodyMaterial= gameSettings.surfaceSnakerDebugBodyMaterial;
                    return true;
                }

            // Every out parameter must be assigned before returning, so all four are nulled when
            // no settings are available.
            head = null;
            body = null;
            headMaterial = null;
            bodyMaterial = null;
            return false;
        }

        public static bool GetSimpleMaterial( out Material material )
        {
            // Same lookup as GetSurfaceSnakerDetails; true means the settings exist, not that
            // simpleColourMaterial is assigned.
            SomervilleGameSettings gameSettings = null;

            if ( AppManagerSomerville.singleton )
            {
                gameSettings = AppManagerSomerville.singleton.gameSettings;
            }

            if ( gameSettings )
            {
                material = gameSettings.simpleColourMaterial;
                return true;
            }

            material = null;
            return false;
        }
    }
}
