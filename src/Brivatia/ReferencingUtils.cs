using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    //utility class when passing in references to gameobject from like the job spec prefab file
    //  pass in GameObject, Transforms, Spawner templates, SpatialPoint references, and get back the object in the game database

    public class ReferencingUtils : MonoBehaviour
    {
        /// <summary>
        /// Keeps input order and drops anything that cannot be resolved, so the result can be
        /// shorter than objectArray.
        /// </summary>
        public static List<T> ResolveListOfItems<T>(List<UnityEngine.Object> objectArray, bool ignoreError = false) where T : Component
        {
            List<T> items = new List<T>();
            for (int i = 0; i < objectArray.Count; i++)
            {
                UnityEngine.Object objRef = objectArray[i];

                T item = ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<T>(objRef, ignoreError);
                if (item)
                {
                    items.Add(item);
                }
                else
                {
                    //the value of that prefab from the not changes scene might not directly be what work, particular with spawner result so we
                    //  resolve our way through till we hit the one that's correct
                    GameObject gameObject = objRef as GameObject;
                    if(gameObject)
                    {
                        // Falls back to the last item spawned from this GameObject.
                        // GetComponentInChildren also checks the spawned object itself.
                        Transform resolvedTransform = SpawnDatabase.FindLastSpawnedItem<Transform>(gameObject, ignoreError);
                        if (resolvedTransform)
                        {
                            item = resolvedTransform.GetComponentInChildren<T>();
                            if (item)
                            {
                                    items.Add(item);
                            }
                        }
                    }

                }
            }

            return items;
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public static EntityBase ResolveEntityBaseFromReferenceOrDirectLinkOrEntityAssetTagId_WhenGameNotRunning(UnityEngine.Object unityObject)
        {
            //not handled when game not running
            return null;
        }

        /// <summary>
        /// When an AssetTagID is found and the entity manager exists, only the entity lookup is
        /// used. A missing entity, or one without T, gives null with no direct-link fallback.
        /// </summary>
        public static T ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<T>(UnityEngine.Object unityObject, bool ignoreError = false) where T : Component
        {
            if (unityObject != null)
            {
                GameObject objRef = unityObject as GameObject;
                AssetTagID objValue = unityObject as AssetTagID;

                if (objValue == null && objRef)
                {
                    objValue = objRef.GetComponent<AssetTagID>();
                }

                if (objValue && (AppManagerSomerville.singleton != null && AppManagerSomerville.singleton.gameStatus != null && AppManagerSomerville.singleton.gameStatus.entityManager !=null) )
                {
                    EntityBase item = AppManagerSomerville.singleton.gameStatus.entityManager.FindFirstEntity(objValue);
                    return item ? item.gameObject.GetComponent<T>() : null;
                }
            }

            return ResolveGameObjectFromReferenceOrDirectLink<T>(unityObject, ignoreError);
        }

        public static T ResolveGameObjectFromReferenceOrDirectLink<T>(UnityEngine.Object unityObject, bool ignoreError = false) where T : Component
        {
            if(unityObject != null)
            {
                System.Type objType = unityObject.GetType();
                bool isFromSpawner = false;
                GameObject g = null; 

                // Matches BaseSpawner itself and any subclass.
                bool isBaseSpawner = (objType == typeof(BaseSpawner) || objType.IsSubclassOf(typeof(BaseSpawner)));
                if (isBaseSpawner)
                {
                    isFromSpawner = true;
                    g = ((BaseSpawner)unityObject).gameObject;
                }
                else if(objType == typeof(GameObject))
                {
                    g = (GameObject)unityObject;
                }

                if(g)
                {
                    //a bit useless this - since we need to know the template we spawn from the pack
                    //  so that we never get those objects (for as long as the game is running)
                    isFromSpawner |= g.GetComponent<BaseSpawner>();

                    T resolvedItem = SpawnDatabase.FindLastSpawnedItem<T>(g, false);
                    // For spawners, the spawn lookup result is returned even when null. The
                    // direct-component checks below are only reached for non-spawners with nothing
                    // spawned.
                    if (resolvedItem != null || isFromSpawner)
                    {
                        return resolvedItem;
                    }
                }

                // The reference is already a T component, so it is returned as is.
                if(objType == typeof(T) || objType.IsSubclassOf(typeof(T)))
                {
                    return (T)unityObject;
                }

                if(objType == typeof(GameObject) && g)
                {
                    T component = g.GetComponent<T>();
                    if (component != null)
                    {
                        return component;
                    }
                }

                //if all we have is the named reference then run it through. This should not be common (Say eg find object from a
                //SpatialPoint) not sure how common this case was (ironic as it's most of what this manager does)
                if (objType == typeof(NamedReference))
                {
                    NamedReference namedReference = (NamedReference)unityObject;
                    if (namedReference)
                    {
                        return namedReference.GetComponentOnInstance<T>(ignoreError);
                    }
                }
            }
            return null;
        }

        public static NamedReference TryGetNamedReference(UnityEngine.Object unityObject)
        {
            if (unityObject != null)
            {
                System.Type objType = unityObject.GetType();
                // Exact type match only, as in the NamedReference case above.
                if (objType == typeof(NamedReference))
                {
                    NamedReference namedReference = (NamedReference)unityObject;
                    if (namedReference)
                        return namedReference;
                }
            }

            return null;
        }

        public enum eGameObjectAction
        {
            None,
            SetActive,
            SetNotActive,
            ToggleActive
        };

        /// <summary>
        /// Returns true whenever the target resolves, even if it was already in the requested
        /// state. eGameObjectAction.None activates, because setValue starts true. The comment
        /// update runs only when EnsureActive reports a change.
        /// </summary>
        public static bool TrySetActive(UnityEngine.Object unityObject, eGameObjectAction action, GameObject debugOwner = null)
        {
            Transform resultTransform = ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(unityObject);

            if (resultTransform)
            {
                bool setValue = true;

                if (action == eGameObjectAction.SetNotActive)
                {
                    setValue = false;
                }
                else if (action == eGameObjectAction.ToggleActive)
                {
                    // Toggles from activeSelf, so an object that is inactive only because of a
                    // parent still counts as active.
                    setValue = !resultTransform.gameObject.activeSelf;
                }

                if (Utils.EnsureActive(resultTransform.gameObject , value: setValue ))
                    HelperEditorSettings.UpdateObjectComments_ObjectEnabled(debugOwner, resultTransform.gameObject, setValue);

                return true;
            }

            return false;
        }
    }
}
