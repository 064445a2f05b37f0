using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.Playables;
using Obi;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
    public class UnityUtils : MonoBehaviour
    {
        public static List<Scene> GetAllScenes()
        {
            List<Scene> allScenes = new List<Scene>() ;
            int numScenes = SceneManager.sceneCount ;
            for (int iSceneNum = 0 ; iSceneNum < numScenes ; ++iSceneNum)
            {
                Scene scene = SceneManager.GetSceneAt(iSceneNum);
                allScenes.Add(scene) ;
            }
            return allScenes ;
        }

        public static bool GetShaderProperties(Shader shader, out List<string> float_parameters, out List<string> colour_parameters, out List<string> vector_parameters, out List<string> range_parameters, out List<string> texture_parameters)
        {
            float_parameters = new List<string>();
            colour_parameters = new List<string>();
            vector_parameters = new List<string>();
            range_parameters = new List<string>();
            texture_parameters = new List<string>();
            if (shader == null)
            {
                return false;
            }

            int numProperties = shader.GetPropertyCount() ;
            for (int iProperty = 0 ; iProperty < numProperties ; ++iProperty)
            {
                string pName = shader.GetPropertyName(iProperty) ;
                switch (shader.GetPropertyType(iProperty))
                {
                    case UnityEngine.Rendering.ShaderPropertyType.Float:
                        float_parameters.Add(pName);
                        break;
                    case UnityEngine.Rendering.ShaderPropertyType.Color:
                        colour_parameters.Add(pName);
                        break;
                    case UnityEngine.Rendering.ShaderPropertyType.Texture:
                        texture_parameters.Add(pName);
                        break;
                    case UnityEngine.Rendering.ShaderPropertyType.Vector:
                        vector_parameters.Add(pName);
                        break;
                    case UnityEngine.Rendering.ShaderPropertyType.Range:
                        range_parameters.Add(pName);
                        break;
                }
            }
            return true;
        }
        public static bool DetectFloorSlope(Vector3 position, Vector3 forward, float searchDepth, LayerMask mask, out float slopeAngle)
        {
            RaycastHit hit ;
            if (Physics.Raycast(position, Vector3.down, out hit, searchDepth, mask))
            {
                Vector3 localNormal = Quaternion.FromToRotation(forward, Vector3.forward) * hit.normal;
                localNormal.x = 0.0f ;
                slopeAngle = Vector3.SignedAngle(Vector3.up, localNormal, Vector3.right);
                return true ;
            }
            else
            {
                slopeAngle = 0.0f ;
                return false ;
            }
        }

        public static void GUI_ColouredLabel(Rect rect, string text, GUIStyle baseStyle, Color textColour)
        {
            Color cCol = GUI.contentColor;
            GUI.contentColor = textColour;
            GUI.Label(rect, text, baseStyle);
            GUI.contentColor = cCol;
        }


        public static bool IsObjectInScene(GameObject gameObject)
        {
            return !IsObjectAPrefab(gameObject);
        }

        public static bool IsObjectAPrefab(GameObject gameObject)
        {
            if (gameObject)
            {
                Scene goScene = gameObject.scene ;
                return (goScene.rootCount == 0);
            }
            return false;
        }

        public static bool IsBuildInProgress
        {
            get
            {
                #if UNITY_EDITOR
                if (UnityEditor.EditorApplication.isCompiling)
                {
                    return true ;
                }

                if (UnityEditor.BuildPipeline.isBuildingPlayer)
                {
                    return true ;
                }
                #endif
                
                return false ;
            }
        }

        public static bool IsBuildInProgressOrApplicationRunning
        {
            get
            {
                return (Application.isPlaying || IsBuildInProgress);
            }
        }

        public static bool CanValidateObjectNow(GameObject gameObject)
        {
            return (GlobalEditorSettings.IsInitialised && IsObjectInScene(gameObject) && !UnityUtils.IsEditorBusy);
        }

        public static bool IsEditorBusy
        {
            get
            {
                #if UNITY_EDITOR
                if (UnityEditor.EditorApplication.isCompiling)
                {
                    return true ;
                }

                if (UnityEditor.BuildPipeline.isBuildingPlayer)
                {
                    return true ;
                }

                if (UnityEditor.EditorApplication.isUpdating)
                {
                    return true ;
                }
                #endif
                return false ;
            }
        }

        public static List<GameObject> FindGameObjectsWithNullComponentsInScene(Scene scene)
        {
            List<GameObject> nullComponentReferences = new List<GameObject>();
            List<GameObject> rootGameObjects = new List<GameObject>();
            if (scene.IsValid())
            {
                scene.GetRootGameObjects(rootGameObjects);
                foreach(GameObject rootGameObject in rootGameObjects)
                {
                    Transform[] allTransforms = rootGameObject.GetComponentsInChildren<Transform>(true);
                    for (int iTrans = 0; iTrans < allTransforms.Length; iTrans++)
                    {
                        List<Component> transformComponents = new();
                        transformComponents.AddRange(allTransforms[iTrans].GetComponents<Component>());
                        if (transformComponents.Contains(null))
                        {
                            nullComponentReferences.Add(allTransforms[iTrans].gameObject);
                        }
                    }
                }
            }

            return nullComponentReferences ;
        }

        public static List<GameObject> FindAllGameObjectsWithNullComponents(bool allScenes)
        {
            List<GameObject> nullReferences = new List<GameObject>() ;
            if (allScenes)
            {
                int numScenes = SceneManager.sceneCount ;
                for (int iSceneNum = 0 ; iSceneNum < numScenes ; ++iSceneNum)
                {
                    Scene activeScene = SceneManager.GetSceneAt(iSceneNum);
                    if (activeScene.IsValid())
                    {
                        nullReferences.AddRange(FindGameObjectsWithNullComponentsInScene(activeScene));
                    }
                }
            }
            else
            {
                Scene activeScene = SceneManager.GetActiveScene();
                nullReferences.AddRange(FindGameObjectsWithNullComponentsInScene(activeScene));
            }
            return nullReferences ;
        }

        public static List<T> FindComponentsInScene<T>(Scene scene, bool includeInactive)
        {
            List<T> results = new List<T>() ;
            List<GameObject> rootGameObjects = new List<GameObject>();
            if (scene.IsValid() && scene.isLoaded)
            {
                scene.GetRootGameObjects(rootGameObjects);
                foreach(GameObject rootGameObject in rootGameObjects)
                {
                    if (!includeInactive && (!rootGameObject.activeInHierarchy))
                    {
                        continue ;
                    }

                    T[] components = rootGameObject.GetComponentsInChildren<T>(includeInactive) ;
                    results.AddRange(components) ;
                }
            }

            return results;
        }

        public static List<T> FindComponentsInScenes<T>(List<Scene> scenes, bool includeInactive)
        {
            List<T> results = new List<T>() ;

            List<GameObject> rootGameObjects = new List<GameObject>();
            for (int sceneIndex = 0 ; sceneIndex < scenes.Count ; ++sceneIndex)
            {
                rootGameObjects.Clear() ;

                Scene scene = scenes[sceneIndex];
                if (scene.IsValid())
                {
                    scene.GetRootGameObjects(rootGameObjects);
                    foreach(GameObject rootGameObject in rootGameObjects)
                    {
                        if (!includeInactive && (!rootGameObject.activeInHierarchy))
                        {
                            continue ;
                        }

                        T[] components = rootGameObject.GetComponentsInChildren<T>(includeInactive) ;
                        results.AddRange(components) ;
                    }
                }
            }

            return results;
        }

        public static List<T> FindAllComponentsInScene<T>(bool allScenes = true, bool includeInactive = false)
        {
            List<T> components = new List<T>() ;
            if (allScenes)
            {
                int numScenes = SceneManager.sceneCount ;
                for (int iSceneNum = 0 ; iSceneNum < numScenes ; ++iSceneNum)
                {
                    Scene activeScene = SceneManager.GetSceneAt(iSceneNum);
                    if (activeScene.IsValid())
                    {
                        components.AddRange(FindComponentsInScene<T>(activeScene, includeInactive));
                    }
                }
            }
            else
            {
                Scene activeScene = SceneManager.GetActiveScene();
                components.AddRange(FindComponentsInScene<T>(activeScene, includeInactive)) ;
            }
            return components;
        }

        public static List<T> FindComponentsInAllScenes<T>(bool includeInactive) where T : Component
        {
            List<T> components = new List<T>();
            List<GameObject> rootGameObjects = new List<GameObject>();
            List<Scene> loadedScenes = new List<Scene>();
            // First compile a list of loaded scenes
            int numScenes = SceneManager.sceneCount ;
            for (int iSceneNum = 0 ; iSceneNum < numScenes ; ++iSceneNum)
            {
                Scene scene = SceneManager.GetSceneAt(iSceneNum);
                if (scene.IsValid() && scene.isLoaded)
                {
                    loadedScenes.Add(scene);
                }
            }

            foreach (Scene scene in loadedScenes)
            {
                // find all loaded components in the scene
                List<T> sceneComponents = FindComponentsInScene<T>(scene, includeInactive);
                components.AddRange(sceneComponents);
            }
            return components;
        }

        public static void FindComponentsInChildrenNonRecursive <T>(ref List<T> results, Transform trans)
        {
            if (!trans)
            {
                return ;
            }

            results.Clear() ;
            for (int iChild = 0; iChild < trans.childCount ; ++iChild)
            {
                Transform child = trans.GetChild(iChild) ;
                if (child && child.TryGetComponent(typeof(T), out Component result))
                {
                    results.Add(result.GetComponent<T>()) ;
                }
            }
        }

        public static void RelocateScene(Scene unityScene, Vector3 offset)
        {
            GameObject[] rootObjects = unityScene.GetRootGameObjects();
            for (int iRootNum = 0 ; iRootNum < rootObjects.Length ; ++iRootNum)
            {
                if (rootObjects[iRootNum])
                {
                    rootObjects[iRootNum].transform.position += offset ;
                }
            }
        }

        public static void ResetScenePhysics(Scene unityScene)
        {
            List<Rigidbody> rigidBodies = FindComponentsInScene<Rigidbody>(unityScene, true);
            for (int iRB = 0 ; iRB < rigidBodies.Count ; ++iRB)
            {
                rigidBodies[iRB].Sleep() ;
            }

            List<ObiCollider> colliders = FindComponentsInScene<ObiCollider>(unityScene, true);
            for (int iCol = 0 ; iCol < colliders.Count ; ++iCol)
            {
                Collider uCol = colliders[iCol].GetComponent<Collider>() ;
                uCol.enabled = false ;
                uCol.enabled = true ;
            }
        }

        public static void DebugRenderPrefab(GameObject gameObject, Vector3 position, Quaternion rotation)
        {
            // Small hack to control for current position
            position -= gameObject.transform.position ;

            MeshRenderer[] childRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in childRenderers)
            {
                GameObject childObject = meshRenderer.gameObject ;
                MeshFilter meshFilter = childObject.GetComponent<MeshFilter>() ;
                if (meshFilter)
                {
                    for (int iMatNum = 0 ; iMatNum < meshRenderer.sharedMaterials.Length ; ++iMatNum)
                    {
                        Vector3 resultantPosition = meshRenderer.transform.position + position ;
                        Quaternion resultantRotation = rotation * meshRenderer.transform.rotation ;
                        Vector3 resultantScale = meshRenderer.transform.localScale ;
                        Matrix4x4 matrix = Matrix4x4.TRS(resultantPosition, resultantRotation, resultantScale) ;
                        Graphics.DrawMesh(meshFilter.sharedMesh, matrix, meshRenderer.sharedMaterials[iMatNum], childObject.layer, null, iMatNum) ;
                    }
                }
            }
        }

        public static List<PlayableBinding> GetEditableTracksFromPlayableDirector(PlayableDirector playableDirector)
        {
            List<PlayableBinding> tracks = new List<PlayableBinding>() ;
            if (playableDirector && playableDirector.playableAsset)
            {
                int numOutputTracks = 0 ;
                foreach (PlayableBinding binding in playableDirector.playableAsset.outputs)
                {
                    tracks.Add(binding) ;
                    numOutputTracks++ ;
                }
            }
            return tracks;
        }

        public static int TryFindNamedTrackIndex(List<PlayableBinding> tracks, string name)
        {
            for (int iTrack = 0 ; iTrack < tracks.Count ; ++iTrack)
            {
                if (tracks[iTrack].streamName.Equals(name))
                {
                    return iTrack ;
                }
            }
            return -1 ;
        }

        public static bool FindDepthAndIndexRelativeToObject(Transform baseObject, Transform queryObject, out List<int> indexTree)
        {
            indexTree = new List<int>() ;
            int depth = -1 ;
            int idx = -1 ;
            if (!queryObject.IsChildOf(baseObject))
            {
                return false ;
            }
            idx = FindIndexRelativeToObject(baseObject, queryObject, 0, out depth) ;
            if (idx >= 0)
            {
                // Add the object index
                indexTree.Add(idx) ;
                Transform parentObject = queryObject ;
                for (int iDepth = 0 ; iDepth < depth ; ++iDepth)
                {
                    parentObject = parentObject.parent ;
                    indexTree.Add(parentObject.GetSiblingIndex());
                }
                indexTree.Reverse() ;
                return true ;
            }
            return false ;
        }

        private static int FindIndexRelativeToObject(Transform baseObject, Transform queryObject, int currDepth, out int finalDepth)
        {
            if (queryObject.parent == baseObject)
            {
                finalDepth = currDepth ;
                return queryObject.GetSiblingIndex() ;
            }
            else
            {
                currDepth++ ;
                for (int iChild = 0; iChild < baseObject.childCount ; ++iChild)
                {
                    int result = FindIndexRelativeToObject(baseObject.GetChild(iChild), queryObject, currDepth, out finalDepth) ;
                    if (result > -1)
                    {
                        finalDepth = Mathf.Max(finalDepth, currDepth) ;
                        return result ;
                    }
                }
            }

            finalDepth = -1 ;
            return -1 ;
        }

        public static int LayermaskToLayer(LayerMask layerMask)
        {
            int layerNumber = layerMask > 0 ? 0 : 31;
            while (layerMask > 1)
            {
                layerMask = layerMask >> 1;
                layerNumber++;
            }
            return layerNumber ;
        }

        public static string AddRichTextColourTag(string mainText, Color colour)
        {
            return ($"<color=#{ColorUtility.ToHtmlStringRGBA(colour)}>{mainText}</color>") ;
        }

        public static bool IsValidGameOrSceneCamera(Camera camera)
        {
            return (camera && ((camera.cameraType == CameraType.Game) || (camera.cameraType == CameraType.SceneView))) ;
        }

        public static bool GameObjectHasBeenDestroyed(GameObject gameObject)
        {
            // Check if Unity fakenull, otherwise reference is null
            return ((gameObject == null) && !ReferenceEquals(gameObject, null));
        }

        public static bool InSameScene(GameObject itemA, GameObject itemB)
        {
            return (itemA.scene == itemB.scene) ;
        }

        public static LayerMask GetObjectCollisionLayerMask(GameObject gameObject)
        {
            int outCollisionMask = 0 ;
            int gameObjectLayer = gameObject.layer ;
            for (int iOtherLayer = 0; iOtherLayer < 32; ++iOtherLayer)
            {
                if (Physics.GetIgnoreLayerCollision(gameObjectLayer, iOtherLayer) == false)
                {
                    outCollisionMask |= (1 << iOtherLayer) ;
                }
            }
            return outCollisionMask ;
        }
    }
}
