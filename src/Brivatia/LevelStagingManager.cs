using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Drives subscene streaming for staged levels. The active stages are re-evaluated every
    /// UpdatePeriod seconds, and only while the stream manager is idle.
    /// </summary>
    public class LevelStagingManager
    {
        const float UpdatePeriod = 2.0f;
        float updateTimer = 0;

        /// <summary>
        /// The reload point passed in at game start, used when the first main scene loads.
        /// </summary>
        GameProgressionReloadPoint gameReloadPoint = null;
        void SetNextState( eState newState )
        {
            if ( currentState != newState )
            {
                currentState = newState;
            }
        }

        public void OnGameStarted( GameProgressionReloadPoint _gameReloadPoint )
        {
            gameReloadPoint = _gameReloadPoint;
            activeStages.Clear();
            currentlyActiveStageGroups.Clear();
            latestActivatedStage = null;
            currentlyWantedScenesDebug.Clear();

            // we have started, so wait for main scene
            SetNextState( eState.WaitingForMainSceneFromReload );

            if ( HelperEditorSettings.DebugShowStreamingDebug && gameReloadPoint )
            {
                Debug.Log( string.Format( "LevelStagingManager - GameStart {0}", gameReloadPoint.name ) );
            }
        }

        SceneDefinition GetSceneDefinition( StreamableScene mainScene )
        {
            SceneDefinition sceneDefinition = null;

            if ( AppManagerSomerville.singleton && AppManagerSomerville.singleton.appBuildSettings )
            {
                sceneDefinition = AppManagerSomerville.singleton.appBuildSettings.FindSceneDefinitionFromMasterScene( mainScene );
            }
            return sceneDefinition;
        }

        /// <summary>
        /// Unloads every subscene and the main scene for this stage, but only if the stage is
        /// currently tracked.
        /// </summary>
        void RemoveStage( LevelStagingData stagingData )
        {
            if ( activeStages.Contains( stagingData ) )
            {
                UnloadAllScenes( stagingData );
                activeStages.Remove( stagingData );
            }
        }

        public void OnUnloadPreviousMainScene( StreamableScene scene )
        {
            SceneDefinition sceneDefinition = GetSceneDefinition( scene );
            if ( sceneDefinition)
            {
                LevelStagingData stagingData = sceneDefinition.stagingData;
                if ( stagingData )
                {
                    RemoveStage( stagingData );
                }
            }

            // The next main scene to load will then be treated as a normal move from level to
            // level.
            SetNextState( eState.WaitingForMainSceneFromUnloadedPrevious );
        }

        bool IsUsingLevelStaging( StreamableScene sceneInfo )
        {
            SceneDefinition sceneDefinition = GetSceneDefinition( sceneInfo );
            if ( sceneDefinition)
            {
                LevelStagingData data = sceneDefinition.stagingData;
                if ( data != null )
                {
                    // The debug setting forces staging on even for data with enableStaging off.
                    if ( HelperEditorSettings.DebugEnableNewStreaming || data.enableStaging )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // called from stream manager when the scene is actually loaded
        public void OnMainSceneLoadedInStreamManager( StreamableScene sceneInfo, bool wasLoaded )
        {
            // don't do anything until the main scene has been loaded - i.e. we need its data to
            // make the staging decisions
            if ( !sceneInfo.IsMasterScene )
            {
                return;
            }


            SceneDefinition sceneDefinition = GetSceneDefinition( sceneInfo );
            if ( sceneDefinition)
            {
                bool isUsingLevelStaging = IsUsingLevelStaging( sceneInfo );

                // there will always be staging data even if we are not using this system - just contains list of subscenes
                LevelStagingData data = sceneDefinition.stagingData;
                if ( wasLoaded)
                {
                    // latestActivatedStage is the one stage that is never auto-removed when the
                    // player leaves all of its zones.
                    latestActivatedStage = data;
                    DebugManager.PostMessage( string.Format( "latestActivatedStage {0}", data ? data.name : "null" ) );
                }

                if ( isUsingLevelStaging )
                {
                    // keep track - only the active stages to worry about
                    if ( !activeStages.Contains( data ) )
                    {
                        activeStages.Add( data );
                        // if we use data stage, update checked
                        updateTimer = 0;
                    }

                    if (HelperEditorSettings.DebugShowStreamingDebug)
                    {
                        Debug.Log( string.Format( "StagingData found for mainscene just {0} [{1}] {2}...", wasLoaded ? "LOADED" : "UNLOADED", sceneInfo.name, data.style.ToString() ) );
                    }

                    if ( data.style == LevelStagingData.eStyle.UseSceneGrouping )
                    {
                        
                        if ( !wasLoaded )
                        {
                            // handles unloading if the main scene was just unloaded - e.g. switch levels and its back to the top with menu
                            LoadScenesNotInGroups( data, false );
                        }
                        else
                        {
                            if ( currentState == eState.WaitingForMainSceneFromReload )
                            {
                                // main scene just loaded, looking to activate some specific streaming data
                                LoadScenesForReloadPoint( data, gameReloadPoint );
                                SetNextState( eState.GameInProgress );
                                // want to get called as soon as possible to start streaming stuff
                                updateTimer = UpdatePeriod;
                            }
                            else if ( currentState == eState.WaitingForMainSceneFromUnloadedPrevious )
                            {
                                // normal moving from level to level
                                LoadScenesForStartOfLevel( data );
                                SetNextState( eState.GameInProgress );
                                // want to get called as soon as possible to start streaming stuff
                                updateTimer = UpdatePeriod;
                            }
                            else if ( currentState == eState.GameInProgress )
                            {
                                LoadScenesForStartOfLevel( data );
                                // want to get called as soon as possible to start streaming stuff
                                updateTimer = UpdatePeriod;
                            }

                        }

                        return;
                    }

                }
            }
            // Unstaged levels, and unloads of staged levels not using grouping, simply load or
            // unload every subscene along with the main scene.
            DoNonStagedLevelLoadUnloadFromMainScene( sceneInfo, wasLoaded );
        }

        void DoNonStagedLevelLoadUnloadFromMainScene( StreamableScene sceneInfo, bool wasLoaded )
        {
            if ( HelperEditorSettings.DebugShowStreamingDebug )
            {
                Debug.Log( string.Format( "LevelStagingManager not used => {0} has x{1} sub levels {2}", sceneInfo.name, sceneInfo.subScenes.Count, wasLoaded ? "Load" : "Unload" ) );
            }

            for ( int i = 0; i < sceneInfo.subScenes.Count; i++ )
            {
                if ( sceneInfo.subScenes[i] )
                {
                    DoRequestScene( sceneInfo.subScenes[i], wasLoaded );
                }
            }
        }

        public void OnUpdate( float elapsed )
        {
            if ( !AppManagerSomerville.IsGameAndMainPlayerReady )
            {
                return;
            }

            // hold off running logic whilst the streaming is busy - just to avoid confusion
            if ( AppManagerSomerville.singleton.streamManager.IsBusy() )
            {
                return;
            }

            // Example: with UpdatePeriod 2 and 60 fps, about 120 frames pass between evaluations.
            updateTimer -= elapsed;
            if ( updateTimer > 0 )
            {
                return;
            }
            updateTimer = UpdatePeriod;

            for ( int i = 0; i < activeStages.Count; i++ )
            {
                LevelStagingData data = activeStages[i];
                if ( data.sceneDefinition )
                {
                    if ( data.style == LevelStagingData.eStyle.UseSceneGrouping )
                    {
                        UpdateSceneGroupStreaming( data );
                    }
                }
            }
        }


        void LoadScenesNotInGroups( LevelStagingData levelStagingData, bool wanted )
        {
            // for any scenes in the scene definition that aren't in a group, for now unload them!! - probably want to do something different here....

            List<StreamableScene> subscenes = levelStagingData.sceneDefinition.mainSceneFile.subScenes;
            for ( int i = 0; i < subscenes.Count; i++ )
            {
                StreamableScene scene = subscenes[i];

                // if a scene is not in a group, find first group will return null
                if ( levelStagingData.sceneDefinition.FindFirstGroupIBelongTo( scene ) == null )
                {
                    DoRequestScene(scene, wanted );
                }
            }
        }

        void LoadScenesForStartOfLevel( LevelStagingData levelStagingData )
        {
            // If the screen is not fully faded out, only ungrouped scenes load, so grouped scenes
            // do not pop in while visible. The zone update adds the groups later.
            if ( !AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut() )
            {
                if ( HelperEditorSettings.DebugShowStreamingDebug )
                {
                    Debug.Log( string.Format("LoadScenesForStartOfLevel {0} mid-game, only load scenes not in groups", levelStagingData.name ) );
                }
                LoadScenesNotInGroups( levelStagingData, true );
                return;
            }

            // just load first group scenes to try to get going ... this probably shouldn't ever happen - something has gone off script
            bool found = levelStagingData.levelStagingStageData.Count > 0;
            LevelStagingStageData lsd = found ? levelStagingData.levelStagingStageData[0] : null;
            // Falls back to the first reload point of the first stage to pick which groups to
            // load.
            GameProgressionReloadPoint reloadPoint = lsd && lsd.loadedForReloadPoint.Count > 0 ? lsd.loadedForReloadPoint[0] : null;
            if ( reloadPoint )
            {
                if ( HelperEditorSettings.DebugShowStreamingDebug )
                {
                    Debug.Log( string.Format( "LoadScenesForStartOfLevel using reload point {0}", reloadPoint.developerName ) );
                }

                LoadScenesForReloadPoint( levelStagingData, reloadPoint );
            }
            else
            {
                if ( found )
                {
                    if ( HelperEditorSettings.DebugShowStreamingDebug )
                    {
                        Debug.Log( string.Format( "LoadScenesForStartOfLevel {0} loading just the first stage levels ... probably wrong!", levelStagingData.name ) );
                    }
                }
                LoadScenesNotInGroups( levelStagingData, true);
                if ( lsd )
                {
                    for ( int i = 0; i < lsd.group.subScenes.Count; i++ )
                    {
                        DoRequestScene( lsd.group.subScenes[i], true );
                    }
                }
            }
        }

        /// <summary>
        /// Returns the reload point after rp in the master list. It returns null when rp is absent,
        /// and also when the next one would be the final entry. For example, with 5 points, rp at
        /// index 2 gives index 3, but rp at index 3 gives null.
        /// </summary>
        GameProgressionReloadPoint GetNextReloadPoint( GameProgressionReloadPoint rp )
        {
            List<GameProgressionReloadPoint> allReloadPoints = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.GatherAllReloadPoints();
            int index= allReloadPoints.IndexOf( rp );
            if ( index >=0 )
            {
                index++;
                if ( index < allReloadPoints.Count-1)
                {
                    return allReloadPoints[index];
                }
            }

            return null;
        }

        void LoadScenesForReloadPoint( LevelStagingData levelStagingData, GameProgressionReloadPoint reloadPoint )
        {
            // always load the scenes that are not in any group
            LoadScenesNotInGroups( levelStagingData, true );

            // find the group with a load reason of reload point
            bool loadedForReloadPoint = false;
            for ( int i = 0; i < levelStagingData.levelStagingStageData.Count; i++ )
            {
                LevelStagingStageData data = levelStagingData.levelStagingStageData[i];
                bool wanted_always = data.style == LevelStagingStageData.eStyle.AlwaysLoadedWithMainScene;

                // Stages not listed for the reload point are explicitly requested unloaded, not
                // just left alone.
                if ( !wanted_always && data.loadedForReloadPoint.Contains( reloadPoint ) )
                {
                    wanted_always = true;
                    loadedForReloadPoint = true;
                }
                for ( int j = 0; j < data.group.subScenes.Count; j++ )
                {
                    DoRequestScene( data.group.subScenes[j], wanted_always );
                }
            }

            // any extra levels to pre-load?
            if ( levelStagingData.reloadPointsRequiringNextLevelPreLoaded != null &&
                levelStagingData.reloadPointsRequiringNextLevelPreLoaded.Count > 0 &&
                levelStagingData.reloadPointsRequiringNextLevelPreLoaded.Contains( reloadPoint ) )
            {
                // if the passed reload point is in that list, find the next level in the reload list
                GameProgressionReloadPoint lastPart = levelStagingData.reloadPointsRequiringNextLevelPreLoaded[levelStagingData.reloadPointsRequiringNextLevelPreLoaded.Count-1];
                GameProgressionReloadPoint nextLevel = GetNextReloadPoint( lastPart );
                if ( nextLevel )
                {
                    // find its scene data

                    bool isUsingLevelStaging = IsUsingLevelStaging( nextLevel.mainScene );

                    if ( HelperEditorSettings.DebugShowStreamingDebug )
                    {
                        DebugManager.PostMessage( string.Format( string.Format( "Need to load for {0} aswell - {1}", nextLevel.name, isUsingLevelStaging ? "[StagingDataUsed]" : "[NoStagingData]" ) ) );
                    }

                    DoRequestScene( nextLevel.mainScene, true );

                    if ( isUsingLevelStaging )
                    {
                        SceneDefinition sceneDef = GetSceneDefinition( nextLevel.mainScene );
                        if ( sceneDef)
                        {
                            // Recursion, so that next level's own preload list can chain further
                            // levels.
                            LoadScenesForReloadPoint( sceneDef.stagingData, nextLevel );
                        }
                    }
                    else
                    {
                        // just load up the next level
                        DoNonStagedLevelLoadUnloadFromMainScene( nextLevel.mainScene, true );
                    }
                }

            }

            if ( !loadedForReloadPoint )
            {
                DebugManager.PostError( string.Format( "No LevelStaging found for reload point {0}", reloadPoint.name ), false );
            }
        }

        void UnloadAllScenes( LevelStagingData levelStagingData )
        {
            // for any scenes in the scene definition that aren't in a group, for now unload them!! - probably want to do something different here....
            List<StreamableScene> subscenes = levelStagingData.sceneDefinition.mainSceneFile.subScenes;
            for ( int i = 0; i < subscenes.Count; i++ )
            {
                StreamableScene scene = subscenes[i];
                DoRequestScene( scene, false );
            }

            // and the main scene
            DoRequestScene( levelStagingData.sceneDefinition.mainSceneFile, false );
        }

        void UpdateSceneGroupStreaming( LevelStagingData levelStagingData )
        {
            int numZonesPlayerIsIn = 0;
            Vector3 playerPosn = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            for ( int i = 0; i < levelStagingData.levelStagingStageData.Count; i++ )
            {
                LevelStagingStageData data = levelStagingData.levelStagingStageData[i];


                bool wanted_state = data.style == LevelStagingStageData.eStyle.AlwaysLoadedWithMainScene;
                bool currently_active_state = currentlyActiveStageGroups.Contains( data );

                // Each optional zone is tested until the first one containing the player. While
                // the stage is loaded, keepLoadedZone adds hysteresis against flicker at a
                // boundary.
                if ( data.style == LevelStagingStageData.eStyle.OnlyLoadedWhenPlayerInZone )
                {
                    // if we are already loaded, the player might have moved slightly onto a boundary
                    // so this could have the potential to flip on off on off - so add the optional zone to the load stage zone if we are already streamed in
                    for ( int j=0; j < data.optionalZones.Count; j++)
                    {
                        ZoneBase pzone = data.optionalZones[j];

                        if ( pzone )
                        {
                            pzone.InitShapeCollection();
                            if ( pzone.IsInside( playerPosn ) )
                            {
                                numZonesPlayerIsIn++;
                                wanted_state = true;
                                break;
                            }
                        }

                        // if we have already loaded it, check the reload point to see if we can remove it - i.e. a different zone to check
                        if ( currently_active_state && !wanted_state && data.keepLoadedZone )
                        {
                            pzone = data.keepLoadedZone;
                            pzone.InitShapeCollection();
                            if ( pzone.IsInside( playerPosn ) )
                            {
                                wanted_state = true;
                            }
                        }

                    }
                }

                // Requests are re-sent on every evaluation whether or not the state changed.
                for ( int j = 0; j < data.group.subScenes.Count; j++ )
                {
                    DoRequestScene( data.group.subScenes[j], wanted_state );
                }
                if ( wanted_state != currently_active_state )
                {
                    if ( wanted_state )
                    {
                        currentlyActiveStageGroups.Add( data );
                    }
                    else
                    {
                        currentlyActiveStageGroups.Remove( data );
                    }
                }

            }

            // if the player isn't in any of the staging zones and this IS NOT the last one that was explicitly loaded, unload it
            if ( latestActivatedStage != levelStagingData && numZonesPlayerIsIn == 0 )
            {
                // jump directly to all unload
                RemoveStage( levelStagingData );
            }

        }


        void DoRequestScene( StreamableScene scene, bool wanted )
        {
            // currentlyWantedScenesDebug only mirrors requests. Duplicates are avoided by the
            // Contains check.
            bool found = currentlyWantedScenesDebug.Contains( scene );
            if ( wanted && !found )
            {
                currentlyWantedScenesDebug.Add( scene );
            }
            else if (!wanted & found )
            {
                currentlyWantedScenesDebug.Remove( scene );
            }

            AppManagerSomerville.singleton.streamManager.ExternalRequestLoadSubScene( scene, wanted );
        }

        List<LevelStagingData> activeStages = new List<LevelStagingData>();


        List<StreamableScene> currentlyWantedScenesDebug = new List<StreamableScene>();
        List<LevelStagingStageData> currentlyActiveStageGroups = new List<LevelStagingStageData>(); // The actual streaming stage data instances that are currently loaded

        public enum eState : int
        {
            None,
            GameNotStarted,
            WaitingForMainSceneFromReload,
            WaitingForMainSceneFromUnloadedPrevious,
            GameInProgress
        }

        eState currentState = eState.GameNotStarted;

        LevelStagingData latestActivatedStage =  null;
    }

}
