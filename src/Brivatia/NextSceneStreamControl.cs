/*
 * Fires one scene streaming request: either loading the scene that follows this object, or a
 * custom set of loads, unloads, progress markers and a reload point. Update waits until
 * AppManagerSomerville.CanExecute passes for executeMode. It then fires when there is no zone, or
 * when the player stands inside an enabled zone on an active object. LoadNextScene and
 * CustomLoadUnload both build unload and load lists and hand them, with AnchorPosition and the
 * fade settings, to gameStatus.RequestSceneLoadingAndProgress. After firing, HasBeenExecuted is
 * set and the component disables itself, so it acts once unless it is enabled again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Update, and with it the trigger check, also runs outside play mode, still gated by
    /// CanExecute.
    /// </summary>
    [ExecuteInEditMode]
    public class NextSceneStreamControl : MonoBehaviour
    {
        public bool allowDebugTesting;
        public KeyCode debugKeyCode = KeyCode.Space;

        public enum eMode
        {
            LoadNextScene,
            Custom
        }

        [Header( "Zone - leave blank to trigger when this object is active" )]
        public ZoneBase zone;
        [Header( "Simple or custom control" )]
        public eMode mode;

        [Header( "Should we fade out before unloading/loading the next scenes and then fade in again?" )]
        public bool hideBehindScreenFade;
        public AppManagerSomerville.eExecuteMode executeMode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;

        [Header( "Custom Fade Required?" )]
        public bool useCustomFadeParameters = false;
        public float fadeOutPeriod = 0.5f;
        public float fadeInPeriod = 0.5f;
        public float blackOutPeriod;

        [Header( "Anchor Point (leave blank to use this transform) is location scenes will be loaded at" )]
        public Transform anchorPoint;

        [Header("When in custom mode we can unload, load and set any progress we like")]
        public bool unloadThisScene;
        public bool loadNextScene;
        [Header( "Unload and load specific scenes" )]
        public List<StreamableScene> unloadScenes;
        public List<StreamableScene> loadScenes;

        [Header( "Any progress to set?" )]
        public List<GameProgressionMarker> progressToSet;

        [Header( "Set a new ReloadPoint?" )]
        public GameProgressionReloadPoint reloadPoint;

        public bool HasBeenExecuted { get; protected set; }

        private void Update()
        {
            // can we execute yet?
            if ( !AppManagerSomerville.CanExecute( executeMode ) )
            {
                // wait for next update to check again
                return;
            }

            // check the zone first - do we trigger this gameobject
            bool allowTrigger = false;

            // Unity's == also reports a destroyed zone as null, so a missing or destroyed zone
            // triggers on the first allowed Update.
            if ( zone == null )
            {
                allowTrigger = true;
            }
            else
            {
                // if the zone exists but it is disabled / object disabled
                if ( zone && zone.enabled && zone.gameObject.activeInHierarchy )
                {
                    // An assigned zone that is disabled or on an inactive object never triggers;
                    // otherwise the check repeats every frame until the player is inside it.
                    if ( AppManagerSomerville.Helper_PlayerEntity &&  zone.IsInside( AppManagerSomerville.Helper_PlayerEntity.WorldPosition ) )
                    {
                        allowTrigger = true;
                    }
                }
            }

            if ( allowTrigger )
            {
                // play safe, can only happen once
                if ( mode == eMode.LoadNextScene )
                {
                    LoadNextScene();
                }
                else if ( mode == eMode.Custom )
                {
                    CustomLoadUnload();
                }
                // Set even when LoadNextScene found no next scene and requested nothing, so there
                // is no retry.
                HasBeenExecuted = true;
                enabled = false;
            }
        }

        /// <summary>
        /// Same dispatch as in Update, used by the debug force path.
        /// </summary>
        void DoAction()
        {
            if ( mode == eMode.LoadNextScene )
            {
                LoadNextScene();
            }
            else if (mode == eMode.Custom)
            {
                CustomLoadUnload();
            }
        }

        public void OnDebugForceExecute()
        {
            // The flag is set before the action runs, and the component is disabled even when it
            // had already executed.
            if ( !HasBeenExecuted )
            {
                HasBeenExecuted = true;
                DoAction();
            }
            enabled = false;
        }


        void DoDebugOutput( List<StreamableScene> scenes_to_unload, List<StreamableScene> scenes_to_load )
        {
        }

        /// <summary>
        /// Asks gameStatus which scene follows this object; null means there is none.
        /// </summary>
        SceneDefinition FindNextSceneAfterThis()
        {
            if ( AppManagerSomerville.singleton.gameStatus.FindNextSceneAfterThis( gameObject, out SceneDefinition sceneDef ) )
            {
                return sceneDef;
            }
            return null;
        }

        bool TryAddNextSceneToList(ref SceneDefinition nextSceneDefinition, ref List<StreamableScene> scenes_to_load )
        {
            // nextSceneDefinition is overwritten even on failure, so the caller sees null when no
            // scene follows; only the definition's mainSceneFile is queued.
            nextSceneDefinition = FindNextSceneAfterThis();
            if ( nextSceneDefinition )
            {
                DebugManager.PostMessage( string.Format( "TryAddNextSceneToList {0} loading {1}", gameObject.scene.name, nextSceneDefinition.name ) );
                scenes_to_load.Add( nextSceneDefinition.mainSceneFile );
                return true;
            }
            return false;
        }

        void LoadNextScene()
        {
            List<StreamableScene> scenes_to_unload = new List<StreamableScene>();
            List<StreamableScene> scenes_to_load = new List<StreamableScene>();
            SceneDefinition nextSceneDefinition = null;

            // Nothing is requested when no next scene exists; scenes_to_unload stays empty on this
            // path.
            if ( TryAddNextSceneToList( ref nextSceneDefinition, ref scenes_to_load ) )
            {
                if ( hideBehindScreenFade )
                {
                    if ( nextSceneDefinition.useBespokeFadeInPeriod )
                    {
                        // This overwrites the serialized fadeInPeriod field on the component, so
                        // the bespoke value persists for any later use of this component.
                        fadeInPeriod = nextSceneDefinition.bespokeFadeInPeriod;
                    }
                }
                else
                {
                    // Without a fade, no scene definition is passed on to the request.
                    nextSceneDefinition = null;
                }

                DoDebugOutput( scenes_to_unload, scenes_to_load );

                // Custom fade periods are used only when both hideBehindScreenFade and
                // useCustomFadeParameters are set.
                bool useCustomFadeFeatures = hideBehindScreenFade && useCustomFadeParameters;

                // hasAnchor is always true, so AnchorPosition is always passed as the anchor; this
                // path passes no progress markers.
                AppManagerSomerville.singleton.gameStatus.RequestSceneLoadingAndProgress( 
                    hideBehindScreenFade, 
                    scenes_to_unload, 
                    scenes_to_load, 
                    useSceneDefinition : nextSceneDefinition, 
                    hasAnchor : true, 
                    AnchorPosition, null, 
                    useCustomFade : useCustomFadeFeatures, 
                    fadeOutPeriod, 
                    blackOutPeriod, 
                    fadeInPeriod );
            }
        }

        /// <summary>
        /// Builds the lists in this order: this object's own scene, then the next scene if
        /// loadNextScene is set, then the inspector lists, skipping and counting null entries.
        /// </summary>
        void CustomLoadUnload()
        {
            List<StreamableScene> scenes_to_unload = new List<StreamableScene>();
            List<StreamableScene> scenes_to_load = new List<StreamableScene>();

            // special objects - e.g. this scene
            bool useCustomFadeFeatures = hideBehindScreenFade && useCustomFadeParameters;

            if ( unloadThisScene ) 
            {
                StreamableScene thisScene = AppManagerSomerville.singleton.streamManager.FindStreamableScene( gameObject.scene );
                if ( thisScene )
                {
                    scenes_to_unload.Add( thisScene );
                }
                else
                {
                    // Only the unload of this scene is dropped; the rest of the request still goes
                    // ahead.
                    DebugManager.PostError( string.Format( "Cannot find StreamableScene from scene {0} - Is it included in build?", gameObject.scene.name ), false );
                }
            }

            SceneDefinition nextSceneDefinition = null;
            if ( loadNextScene )
            {
                // The result is ignored: with no next scene, only the listed scenes are loaded and
                // nextSceneDefinition stays null.
                TryAddNextSceneToList( ref nextSceneDefinition, ref scenes_to_load );
            }

            int num_invalid = 0;

            for ( int i=0; i<unloadScenes.Count; i++)
            {
                if ( unloadScenes[i] )
                {
                    scenes_to_unload.Add( unloadScenes[i] );
                }
                else
                {
                    num_invalid++;
                }
            }
            for ( int i = 0; i < loadScenes.Count; i++ )
            {
                if ( loadScenes[i] )
                {
                    scenes_to_load.Add( loadScenes[i] );
                }
                else
                {
                    num_invalid++;
                }
            }

            if ( hideBehindScreenFade )
            {
                if ( nextSceneDefinition && nextSceneDefinition.useBespokeFadeInPeriod )
                {
                    // A bespoke fade-in forces custom fade on even when useCustomFadeParameters is
                    // false, and it overwrites the fadeInPeriod field.
                    useCustomFadeFeatures = true;
                    fadeInPeriod = nextSceneDefinition.bespokeFadeInPeriod;
                }
            }
            else
            {
                // As in LoadNextScene, without a fade no scene definition is passed.
                nextSceneDefinition = null;
            }
            DoDebugOutput( scenes_to_unload, scenes_to_load );

            AppManagerSomerville.singleton.gameStatus.RequestSceneLoadingAndProgress(
                hideBehindScreenFade, 
                scenes_to_unload, 
                scenes_to_load, 
                useSceneDefinition : nextSceneDefinition, 
                hasAnchor : true, 
                AnchorPosition, 
                progressToSet, 
                useCustomFade : useCustomFadeFeatures, 
                fadeOutPeriod, 
                blackOutPeriod, 
                fadeInPeriod );

            if ( reloadPoint )
            {
                // Applied after the loading request is made, looked up by the reload point's
                // developerName.
                AppManagerSomerville.singleton.SetActiveReloadPoint( reloadPoint.developerName );
            }
        }

        public Vector3 AnchorPosition
        {
            get
            {
                // Unity's bool conversion treats a destroyed anchor as absent, so the result falls
                // back to this object's position.
                if ( !anchorPoint )
                {
                    // either player positioned or use this object's position
                    return transform.position;
                }
                return anchorPoint.position;
            }
        }
        public string GetDebug()
        {
            // Entries are appended with no separator between them; for example, an object named
            // Gate in Custom mode with loadScenes A and a null entry gives "Gate Custom, Load #1.
            // A#2. null".
            string s = string.Format( "{0} {1}", name, mode.ToString() );
            if ( mode == eMode.Custom )
            {
                if ( loadScenes.Count > 0 )
                {
                    s += ", Load ";
                    for ( int i = 0; i < loadScenes.Count; i++ )
                    {
                        s += string.Format( "#{0}. {1}", i + 1, loadScenes[i] ? loadScenes[i].name : "null" );
                    }
                }
                if ( unloadScenes.Count > 0 )
                {
                    s += ", Unload ";
                    for ( int i = 0; i < unloadScenes.Count; i++ )
                    {
                        s += string.Format( "#{0}. {1}", i + 1, unloadScenes[i] ? unloadScenes[i].name : "null" );
                    }
                }
            }
            return s;
        }
    }
}
