/*
 * Static helpers for animator lookups, scene searches, scene relocation offsets, shader property
 * sorting, floor slope and clearance probes, plus thin wrappers over animator, GUI and lighting
 * calls. Parameter types and layer indices are cached per animator on the first query and reused
 * afterwards, so later changes to that animator's parameters or layers are not picked up. Named
 * component searches start from UnityUtils results and, when AppManagerSomerville is in use,
 * append components found under its singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Obi;
using UnityEngine.Animations.Rigging;
using System.Linq;
using System;
using UnityEngine.EventSystems;
using Unity.Collections;
using UnityEngine.Rendering;


namespace brivatia
{

    public class SomervilleUtils : MonoBehaviour
    {

        // NOTE: This isn't really a "Somerville" specific thing...
        //  Caching something that is looked up very frequently across many objects, because it
        //  contributes to poor profiler reads on some animators used for mip rigs
        static Dictionary<Animator, Dictionary<string, AnimatorControllerParameterType>> animatorParameterTypes = new Dictionary<Animator, Dictionary<string, AnimatorControllerParameterType>>();
        /// <summary>
        /// Layer-name-to-index map per animator, filled by GetCachedAnimatorLayerDetails and read
        /// by the layer helpers below.
        /// </summary>
        static Dictionary<Animator, Dictionary<string, int>> animatorLayers = new Dictionary<Animator, Dictionary<string, int>>();


        /// <summary>
        /// Returns the cached name-to-type map for this animator, building it on first use by
        /// walking every parameter. The new map is stored before returning, so a second call for
        /// the same animator does no scan.
        /// </summary>
        public static Dictionary<string, AnimatorControllerParameterType> GetCachedAnimatorDetails( Animator animator )
        {
            if (animatorParameterTypes.TryGetValue(animator, out var cachedParameterMap))
            {
                return cachedParameterMap;
            }

            Dictionary<string, AnimatorControllerParameterType> paramMap = new Dictionary<string, AnimatorControllerParameterType>();
            for (int i = 0; i < animator.parameterCount; ++i)
            {
                var param = animator.GetParameter(i);
                // Null parameters are skipped rather than added under a missing name.
                if (param != null)
                {
                    paramMap.Add( param.name, param.type );
                }
            }
            animatorParameterTypes.Add( animator, paramMap );
            return paramMap;
        }


        /// <summary>
        /// A null animator gets a fresh empty map that is not cached, so the layer helpers report
        /// no layers for it and leave the cache untouched.
        /// </summary>
        public static Dictionary<string, int> GetCachedAnimatorLayerDetails(Animator animator)
        {
            Dictionary<string, int> layerMap = new Dictionary<string, int>();
            if (animator != null)
            {
                if (animatorLayers.TryGetValue( animator, out var layerMapCached ))
                {
                    return layerMapCached;
                }

                // Indices follow loop order; for example, a base layer followed by an "Upper"
                // layer maps to 0 and 1.
                for (int i = 0; i < animator.layerCount; ++i)
                {
                    string layerName = animator.GetLayerName(i);
                    layerMap.Add(layerName, i);
                }

                animatorLayers.Add( animator, layerMap );
            }
            return layerMap;
        }


        public static bool TryFindVariableType(string name, Animator animator, out AnimatorControllerParameterType type)
        {
            if (GetCachedAnimatorDetails(animator).TryGetValue( name, out type))
            {
                return true;
            }
            // On a miss, type is set to Trigger only because an out parameter must be assigned, so
            // callers should rely on the return value.
            type = AnimatorControllerParameterType.Trigger;
            return false;
        }


        public static bool AnimatorHasParameter( Animator animator, string paramName )
        {
            return GetCachedAnimatorDetails(animator).ContainsKey( paramName );
        }


        public static bool AnimatorHasLayer( Animator animator, string layerName )
        {
            return GetCachedAnimatorLayerDetails(animator).ContainsKey(layerName);
        }


        public static int AnimatorGetLayerIndex(Animator animator, string layerName)
        {
            var dict = GetCachedAnimatorLayerDetails(animator);
            if (dict.ContainsKey(layerName))
            {
                return dict[layerName];
            }
            // Returns -1 for an unknown name, the usual "not found" index.
            return -1;
        }


        /// <summary>
        /// Brute force v quick hack. Set the layer weight of the specified animator, by name (not index)
        /// </summary>
        public static void AnimatorSetLayerWeight( Animator animator, string layerName, float weight )
        {
            var dict = GetCachedAnimatorLayerDetails(animator);
            int layerIndex = -1;
            dict.TryGetValue( layerName, out layerIndex);
            animator.SetLayerWeight( layerIndex, weight );
        }


        public static bool AnimatorGetFloat(Animator animator, string parameterName, out float value)
        {
            // Always reports success, and value is whatever the animator returns for that name,
            // with no check that the parameter exists.
            value = animator.GetFloat(parameterName);
            return true;
        }


        public static void AnimatorSetBool(Animator animator, string parameterName, bool value)
        {
            animator.SetBool(parameterName, value);
        }


        public static void AnimatorSetFloat(Animator animator, string parameterName, float value)
        {
            animator.SetFloat(parameterName, value);
        }


        /// <summary>
        /// Old and deprecated slowdown city. Do not use. Use timers and SetBool instead
        /// </summary>        
        public static void AnimatorSetTrigger(Animator animator, string parameterName, bool debugLog = false)
        {
            animator.SetTrigger(parameterName);
        }


        public static void AnimatorResetTrigger(Animator animator, string parameterName, bool debugLog = false)
        {
            animator.ResetTrigger(parameterName);
        }



        // Finds all entities parented under root game objects in a scene
        public static List<EntityBase> FindAllEntitiesInScene( Scene scene )
        {

            // An invalid scene yields an empty list rather than null. GetComponentsInChildren is
            // called without includeInactive, so entities on inactive objects are not collected.
            List<EntityBase> cachedResults = new List<EntityBase>();

            if (scene.IsValid())
            {
                List<GameObject> rootGameObjects = new List<GameObject>();
                scene.GetRootGameObjects(rootGameObjects);
                foreach (var gameObject in rootGameObjects)
                {
                    // Destroyed root objects compare false in Unity and are skipped.
                    if (gameObject)
                    {
                        cachedResults.AddRange(gameObject.GetComponentsInChildren<EntityBase>());
                    }
                }
            }

            // Return
            return cachedResults;
        }



        public static int UnparentEntitiesParentedToGeoInScene( Scene scene, bool reportInfo=false )
        {
            string info = "";
            int result = 0;

            List<EntityBase> entities = FindAllEntitiesInScene(scene);
            if( entities.Count > 0 )
            {
                for (int i = 0; i < entities.Count; ++i)
                {
                    // Only EntityAnimated entities are considered, and the count grows only when
                    // RemoveAnyReparenting reports a change.
                    EntityAnimated entity = entities[i] as EntityAnimated;
                    if (entity && entity.RemoveAnyReparenting())
                    {
                        result++;
                        if (reportInfo)
                        {
                            info += string.Format("{0} ", entity.name ); // info
                        }
                    }
                }
            }

            // Return
            return result;
        }


        /// <summary>
        /// Destroys entities safely 
        /// Returns true when objects is destroyed. False otherwise, 
        /// </summary>
        public static bool EnsureLegalDestroy(UnityEngine.Object parent, bool allowDestroyEntity = false)
        {

            // We cannot destroy entities, because baked DevID references (Which drive lots of relationships) will break.
            //  If we are caling this, it is likely for something we don't need at runtime. Which means we probably intended it
            //  to live as a prefab instance. As its children come with the currently selected entity via DevIDs
            GameObject gameObjectSafe = parent as GameObject;
            // Only GameObjects are checked. One holding an EntityBase on itself or a child is
            // refused unless allowDestroyEntity is set, while components and other objects go
            // straight to Destroy.
            if( gameObjectSafe && gameObjectSafe.GetComponentInChildren<EntityBase>() && !allowDestroyEntity )
            {
                return false;
            }
            
            // Object.Destroy takes effect at the end of the current frame, so the object still
            // exists right after a true return.
            Destroy(parent);
            return true;
        }


        // Find all active scenes. Store reference
        public static List<Scene> GetAllScenes()
        {
            List<Scene> activeScenes = new List<Scene>();
            // Collects every scene SceneManager counts, in index order, whether or not it is the
            // active one.
            int loadedSceneCount = SceneManager.sceneCount;
            for (int i = 0; i < loadedSceneCount; ++i)
            {
                var scene = SceneManager.GetSceneAt(i);
                activeScenes.Add(scene);
            }
            return activeScenes;
        }


        /// <summary>
        /// A SceneLightingSetup updates its own light settings, while the EnvironmentLightingState
        /// overload below applies its state to the active scene through the private helper.
        /// </summary>
        public static void SetRenderSettingsOnAllScenesWhenInEditor(SceneLightingSetup setup)
        {
            setup.UpdateSceneLightSettings( );
        }

        static void SetRenderSettingsActiveScene( EnvironmentLightingState state)
        {
            state.ApplyToActiveScene();
        }

        public static void SetRenderSettingsOnAllScenesWhenInEditor(EnvironmentLightingState state)
        {
            SetRenderSettingsActiveScene(state);
        }


        public static CharacterItemInteractionBase SpawnAndOperate(EntityComponentInteractionController interactionController,
            CharacterItemInteractionBase prefab)
        {
            // A null controller spawns nothing and returns null. Otherwise the prefab appears at
            // the owner tracker's position and rotation, and the new instance becomes the
            // controller's intent.
            if (interactionController)
            {
                Transform trackerTransform = interactionController.OwnerPositionTracker;
                CharacterItemInteractionBase result = AppManagerSomerville.Helper_SpawnMaster(prefab, trackerTransform.position, trackerTransform.rotation, null);

                interactionController.SetIntent(result);
                return result;
            }
            return null;
        }



        public static bool GetShaderProperties(Shader shader,
                                                out List<string> float_parameters,
                                                out List<string> colour_parameters,
                                                out List<string> vector_parameters,
                                                out List<string> range_parameters,
                                                out List<string> texture_parameters)
        {
            float_parameters = new List<string>();
            colour_parameters = new List<string>();
            vector_parameters = new List<string>();
            range_parameters = new List<string>();
            texture_parameters = new List<string>();

            // The five lists are created before the null check, so callers get empty lists rather
            // than null even when false is returned.
            if (shader == null) return false;
            for (int i = 0; i < shader.GetPropertyCount(); i++)
            {
                string prop_name = shader.GetPropertyName(i);
                // Each property goes into exactly one list by type; any property type not matched
                // here is left out of all five.
                switch (shader.GetPropertyType(i))
                {
                    case UnityEngine.Rendering.ShaderPropertyType.Float:
                        float_parameters.Add(prop_name); break;
                    case UnityEngine.Rendering.ShaderPropertyType.Color:
                        colour_parameters.Add(prop_name); break;
                    case UnityEngine.Rendering.ShaderPropertyType.Texture:
                        texture_parameters.Add(prop_name); break;
                    case UnityEngine.Rendering.ShaderPropertyType.Vector:
                        vector_parameters.Add(prop_name); break;
                    case UnityEngine.Rendering.ShaderPropertyType.Range:
                        range_parameters.Add(prop_name); break;
                }
            }
            return true;
        }




        public static bool DetectFloorSlope(Vector3 position, Vector3 forward, float searchDepth, LayerMask mask, 
            out float slopeAngle)
        {
            RaycastHit hit;
            if( Physics.Raycast(position, Vector3.down, out hit, searchDepth, (int)mask ) )
            {
                // Rotating the hit normal by the turn that maps forward onto world forward
                // expresses the slope relative to the facing direction. Zeroing x then drops
                // sideways tilt.
                Vector3 normal = Quaternion.FromToRotation(forward, Vector3.forward) * hit.normal;
                normal.x = 0;    // ignore left/right ground slope
                // Flat ground gives 0. Ground rising ahead, with a normal of (0, 0.707, -0.707),
                // gives -45 degrees, because cross(up, normal) points along negative right.
                slopeAngle = Vector3.SignedAngle(Vector3.up, normal, Vector3.right); // right direction to keep -90/90 range
                return true;
            }

            // Default
            slopeAngle = 0;
            // No hit within searchDepth on the mask gives a zero angle and false.
            return false;
        }


        public static void GUI_ColouredLabel(Rect rect, string text, GUIStyle baseStyle, Color textColour)
        {
            // The previous content colour is saved so it can be restored after the label, leaving
            // later GUI calls in the same pass unaffected.
            Color tmpCol = GUI.contentColor;
            GUI.contentColor = textColour;

            // Draw the debug text
            GUI.Label(rect, text, baseStyle);
           
            GUI.contentColor = tmpCol; // reset
        }


        public static List<T> FindComponentsInAllScenesAndAppManagerSomerville<T>(bool includeInactive) where T : Component
        {
            // Scene results come first, followed by components under the AppManagerSomerville
            // singleton when it is in use.
            List<T> cachedResults = UnityUtils.FindComponentsInAllScenes<T>(includeInactive );

            // Tag on ones from App Manager Somerville
            if (AppManagerSomerville.IsInUse == true)
            {
                T[] root = AppManagerSomerville.singleton.GetComponentsInChildren<T>(includeInactive);
                cachedResults.AddRange(root);
            }

            return cachedResults;

        }



        // Alt
        public static T FindNamedObjectInScenes<T>(bool includeInactive, string nameCheck, int returnNthFound = 0) where T : Component
        {
            List<T> cachedResults = UnityUtils.FindComponentsInAllScenes<T>(includeInactive);

            // Tag on ones from App Manager Somerville
            if (AppManagerSomerville.IsInUse == true )
            {
                T[] root = AppManagerSomerville.singleton.GetComponentsInChildren<T>( includeInactive );
                cachedResults.AddRange( root );
            }

            // returnNthFound counts matches from zero in list order: 0 gives the first object
            // named nameCheck, 2 gives the third, and a count past the last match gives null.
            int found = 0;
            for (int i = 0; i < cachedResults.Count; i++)
            {
                if( cachedResults[i].name.Equals( nameCheck ) )
                {
                    if( found == returnNthFound )
                    {
                        return cachedResults[i];
                    }
                    found++;
                }
            }
            return default(T);
        }


        public static T FindNamedObjectInScenes<T>(bool includeInactive, string nameCheck, Vector3 closestToLocation ) where T : Component
        {
            List<T> cachedResults = UnityUtils.FindComponentsInAllScenes<T>(includeInactive);

            // Tag on ones from App Manager Somerville
            if (AppManagerSomerville.IsInUse == true)
            {
                T[] root = AppManagerSomerville.singleton.GetComponentsInChildren<T>(includeInactive);
                cachedResults.AddRange(root);
            }

            // found stays -1 until the first match, so the first match is always taken. Later
            // matches replace it only when strictly closer, so ties keep the earlier entry, and
            // squared distances make the comparison without square roots.
            int found = -1;
            float closestSqrDistToTarget = 0f;
            for (int i = 0; i < cachedResults.Count; i++)
            {
                if (cachedResults[i].name.Equals(nameCheck))
                {
                    Vector3 dif = cachedResults[i].transform.position - closestToLocation;
                    float distance = dif.sqrMagnitude;
                    if ( found == -1 || distance < closestSqrDistToTarget )
                    {
                        closestSqrDistToTarget = distance;
                        found = i;
                    }
                }
            }

            // Cannot find anything? Then quit
            if (found == -1)
            {
                return default(T);
            }

            return cachedResults[found];
        }


        public static AppLaunchControl FindAppLaunchControlInScene( Scene scene )
        {

            // Only root objects are checked, and the first root holding an AppLaunchControl wins.
            // An invalid scene gives null.
            if( scene.IsValid() )
            {
                GameObject[] gameObjectsInScene = scene.GetRootGameObjects();
                foreach (GameObject gameObj in gameObjectsInScene)
                {
                    AppLaunchControl result = gameObj.GetComponent<AppLaunchControl>();
                    if (result)
                    {
                        return result;
                    }
                }
            }
            return null;
        }


        public static AppLaunchControl FindAppLaunchControlInActiveScene()
        {
            var active = SceneManager.GetActiveScene();
            return FindAppLaunchControlInScene(active);
        }



        // Somerville specific one
        public static bool FindSceneRelocationData_Runtime(bool hasAnchorPosition, Vector3 anchorPosition,
            Scene unity_scene, out Vector3 relocation_offset)
        {
            // Find where we should be loaded...
            List<SceneRootMarker> result = UnityUtils.FindComponentsInScene<SceneRootMarker>(unity_scene, true);
            // Uses the first SceneRootMarker found. With an anchor at (10,0,0) and the marker at
            // (2,0,0), the offset is (8,0,0).
            if (hasAnchorPosition && result.Count > 0)
            {
                // Quick data transfer
                SceneRootMarker contentRoot = result[0];
                // A marker that opts out gives a zero offset and false, even when an anchor is
                // supplied.
                if( contentRoot.doNotRelocateThisScene)
                {
                    relocation_offset = Vector3.zero;
                    return false;
                }
                relocation_offset = anchorPosition - contentRoot.transform.position;
                return true;
            }
            // Without a marker, the anchor itself becomes the offset, as if the content root sat
            // at the origin. The result is true only when an anchor was given.
            relocation_offset = anchorPosition;
            return hasAnchorPosition;
        }


        public static bool FindSceneRelocationData_Editor(
            Scene masterScene, 
            Scene newScene, 
            out Vector3 relocationOffset 
            )
        {

            // Find where we should be loaded...
            List<SceneRootMarker> roots = UnityUtils.FindComponentsInScene<SceneRootMarker>(newScene, true);
            // The root marker comes from the new scene, but the anchor comes from the first
            // NextSceneStreamControl in the master scene.
            if (roots.Count > 0)
            {
                // Quick data transfer
                SceneRootMarker contentRoot = roots[0];
                if (contentRoot.doNotRelocateThisScene)
                {
                    relocationOffset = Vector3.zero;
                    return false;
                }

                List<NextSceneStreamControl> anchors = UnityUtils.FindComponentsInScene<NextSceneStreamControl>(masterScene, true);
                if (anchors.Count > 0)
                {

                    // We can use this to determine
                    NextSceneStreamControl anchor = anchors[0];
                    Debug.Log("Loading scene via NextSceneStreamControl's AnchorPosition");
                    relocationOffset = anchor.AnchorPosition - contentRoot.transform.position;
                    return true;
                }
            }

            // Report no success
            relocationOffset = Vector3.zero;
            // Reached when the new scene has no marker or the master scene has no stream control.
            return false;
        }


        public static bool SetEntityAnchor(EntityBase owner, TetherToObject tetherToObject)
        {
            // Succeeds only when the owner carries an EntityComponentTethered; otherwise nothing
            // changes.
            EntityComponentTethered etherA = owner.GetEntityComponent<EntityComponentTethered>();
            if ( etherA )
            {
                etherA.SetAnchor(tetherToObject);
                return true;
            }

            return false;
        }


        public static bool IsCollisionFree(Vector3 position, float radius = 0.35f, bool showDebug=false)
        {
            Vector3 checkPosition = position;
            // The probe sphere is raised so its bottom sits 0.25 above position. With the default
            // radius of 0.35 the centre is at y+0.6, so geometry lower than 0.25 above position is
            // not tested.
            checkPosition.y += radius + 0.25f;  // magic values

            bool didHit = Physics.CheckSphere( checkPosition,
                    radius, (int)AppManagerSomerville.singleton.gameSettings.AICheckForWallsCollisionLayerMask);
            if ( showDebug )
            {
                // Red marks a blocked spot and green a clear one.
                DebugManager.DrawCircle(UnityEngine.Vector3.up, checkPosition, radius, 11,
                    didHit ? Color.red : Color.green, 0.0f, true, false);
            }
            // True means no collider on the AI wall-check mask overlapped the sphere.
            return !didHit;
        }
    }
}
