using brivatia;
using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace brivatia
{
    /// <summary>
    /// The FBX spawner is a more lightweight spawner which will take the input and if there are more than one renderers it will simply convert them to meshcolliders as required
    /// </summary>
    public class FbxSpawner : BaseSpawner
    {
        [Header("The fbx asset we are going to spawn")]
        public GameObject FbxToSpawn;

        [Header("Spawner Options")]
        public FbxSpawnerSettings settingsPrefab;

        [Header("Editor Use Only")]
        public Vector3 editorIconOffset;

        public override bool AllowLiveEditInEditor => false;


        private void OnValidate()
        {
            if (settingsPrefab == null && HelperEditorSettings.GetEditorSettings(null))
            {
                settingsPrefab = HelperEditorSettings.GetEditorSettings(null).defaultFBXSpawnerSettings;
            }
        }

        public override GameObject TryGetAsGameObject => FbxToSpawn;

        public override GameObject OnTrySpawn()
        {
            GameObject host = new GameObject(FbxToSpawn.name);
            GameObject item = base.OnTrySpawn();
            if (item)
            {
                host.transform.SetParent(item.transform.parent);
                item.transform.SetParent(host.transform, true);

                //do the logic for adding the physics 
                if (settingsPrefab)
                {
                    foreach (var renderer in item.GetComponentsInChildren<MeshRenderer>())
                    {
                        foreach (var option in settingsPrefab.colliderOptions)
                        {
                            if (renderer.name.Contains(option.patternMatch))
                            {
                                 var mesh = renderer.gameObject.AddComponent<MeshCollider>();
                                renderer.gameObject.layer = Utils.GetLayerIndexFromMask(option.layerToUse);
                            }
                        }
                    }
                }
            }
            return host;
        }
    }
}
