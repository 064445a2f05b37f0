#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class BaseSpawner : EditorOnlyVisualisationInstance
    {
        [Header("Most of the time you can delay spawning till loading is complete - for frame rate reasons")]
        public bool
        waitUntilLoadingFinishedBeforeSpawning = true;

        [Space]
        public eDelay delay;
        [ConditionalHide("delay", (int)eDelay.DelaySpawningTillPlayerWithinHorizontalRange)]
        public float delayRange = 32;
        public enum eDelay
        {
            None,
            DelaySpawningTillPlayerWithinHorizontalRange,
        }

        [Header("Want this only on high end devices PC and XboxX etc?")]
        public eSpecialMode specialMode;
        public enum eSpecialMode
        {
            None,
            OnlySpawnOnHighEnd
        }

        [Space]
        public eMode mode;
        public bool parentSpawnedItemHere = true;
        public bool canSpawnOutsideOfGame;

        bool is_finished;
        [System.NonSerialized, HideInInspector]
        public GameObject spawnedItem;
        public enum eMode
        {
            SpawnOnFirstActivation,
            SpawnOnEveryActivation,
            SpawnOnFirstActivationAndDestroySpawnedItemOnSpawnerDeactivate,
            SpawnOnEveryActivationAndDestroySpawnedItemOnSpawnerDeactivate
        }

        [Header("If you want the spawned item to have a NamedReference")]
        public NamedReference instanceNamedRef;

        [Header("Nice Object Naming wanted?")]
        public eNamingMode namingMode = eNamingMode.UsePrefabNameWithNumber;

        [ConditionalHide("namingMode", ConditionalHideAttribute.Comparer.Equals, (int)eNamingMode.SpecifySpawnedName)]
        public string optionalName;

        public enum eNamingMode
        {
            UsePrefabName,
            UsePrefabNameWithNumber,
            SpecifySpawnedName
        }

        public bool hasPartnerAsset { get; set; }
        public int editorPartneredAssetId { get; set; }
        public virtual SpawnableItem TryGetAsSpawnableItem => null;
        public virtual GameObject TryGetAsGameObject
        {
            get
            {
                SpawnableItem spawnable = TryGetAsSpawnableItem;
                if (spawnable) return spawnable.gameObject;
                return null;
            }
        }

        protected virtual void OnEnable()
        {
            DoEnable();
        }

        protected virtual void OnDisable()
        {
            DoDisable();
        }

        protected virtual void DoEnable()
        {
            if (mode == eMode.SpawnOnEveryActivation || mode == eMode.SpawnOnEveryActivationAndDestroySpawnedItemOnSpawnerDeactivate)
            {
                if (mode == eMode.SpawnOnEveryActivation)
                {
                    is_finished = false;
                }
                StartSpawning();
            }
        }

        void DoDisable()
        {
            if (mode == eMode.SpawnOnEveryActivationAndDestroySpawnedItemOnSpawnerDeactivate || mode == eMode.SpawnOnFirstActivationAndDestroySpawnedItemOnSpawnerDeactivate)
            {
                Unspawn();
            }
        }

        public void StartSpawning()
        {
            if (!spawnedItem)
            {
                is_finished = false;
            }
        }

        public bool Unspawn()
        {
            if (spawnedItem)
            {
                if (SomervilleUtils.EnsureLegalDestroy(spawnedItem))
                {
                    spawnedItem = null;
                    return true;
                }
            }

            return false;
        }

        public void Respawn()
        {
            if (Unspawn())
            {
                StartSpawning();
            }
        }

        private void OnValidate()
        {
            if (UnityUtils.CanValidateObjectNow(gameObject))
            {
                DoValidate();
            }
        }

        protected virtual void DoValidate()
        {
        }

        public virtual bool AllowLiveEditInEditor => true;

        public string TryGetNiceName()
        {
            SpawnableItem item = TryGetAsSpawnableItem;
            if (item) return $"{item.name} [Spawner]";
            return "unknown_spawner";
        }


        bool IsHighEndPlatform()
        {
            PlatformSettings.ePlatform platformToUse = AppManagerSomerville.singleton ? AppManagerSomerville.singleton.platformSettings.CurrentPlatform : PlatformSettings.ePlatform.None;
            return platformToUse != PlatformSettings.ePlatform.XboxOneS && platformToUse != PlatformSettings.ePlatform.XboxOneBase && platformToUse != PlatformSettings.ePlatform.None;
        }

        private void Update()
        {
            if (Time.deltaTime <= 0) return;

            DoUpdate();
        }

        protected virtual bool IsSpawningDelayed()
        {
            if (specialMode != eSpecialMode.None)
            {
                bool isHighEnd = IsHighEndPlatform();
                if (specialMode == eSpecialMode.OnlySpawnOnHighEnd && !isHighEnd) return true; 
            }

            if (delay == eDelay.DelaySpawningTillPlayerWithinHorizontalRange)
            {
                var player = AppManagerSomerville.Helper_PlayerEntity;
                if (player)
                {
                    var squaredRange = delayRange * delayRange;
                    Vector3 delta = player.WorldPosition - transform.position;
                    delta.y = 0;
                    float squaredDistance = delta.sqrMagnitude;

                    if (squaredDistance <= squaredRange) return false;
                }


                return true;
            }

            return false;
        }

        protected virtual void DoUpdate()
        {
            if (is_finished) return;

            if (waitUntilLoadingFinishedBeforeSpawning)
            {
                if (!AppManagerSomerville.singleton || !AppManagerSomerville.singleton.streamManager || AppManagerSomerville.singleton.streamManager.IsBusy())
                    return;
            }

            if (IsSpawningDelayed()) return;

            if (!canSpawnOutsideOfGame)
            {
                if (!AppManagerSomerville.IsInUse) return;
                if (!AppManagerSomerville.singleton.gameStatus) return;
                if (!AppManagerSomerville.IsGameReady) return;
            }

            // SPAWN

            if (TryGetAsGameObject)
            {
                spawnedItem = OnTrySpawn();

                if (spawnedItem)
                {
                    int totalSpawned = 666;
                    if (SpawnDatabase.Instance)
                    {
                        totalSpawned = SpawnDatabase.Instance.OnClassSpawned(spawnedItem.name);
                    }

                    switch (namingMode)
                    {
                        case eNamingMode.UsePrefabName:
                            {
                                //keep original name
                                break;
                            }
                        case eNamingMode.UsePrefabNameWithNumber:
                            {
                                if (totalSpawned > 1)
                                {
                                    spawnedItem.name += $"_#{totalSpawned}";
                                }
                                break;
                            }
                        case eNamingMode.SpecifySpawnedName:
                            {
                                spawnedItem.name = optionalName;
                                break;
                            }
                    }

                    if (instanceNamedRef)
                    {
                        spawnedItem.SetActive(false);
                        var referenceInstance = spawnedItem.AddComponent<NamedReferenceInstance>();
                        referenceInstance.namedReference = instanceNamedRef;
                        spawnedItem.SetActive(true);
                    }
                }
            }

            is_finished = true;
        }

        protected bool ShouldSpawn
        {
            get
            {
                var pot = GetProgressOptionToUse();
                if (pot && pot.preventSpawning) return false;
                return true;
            }
        }

        public virtual bool GetSpawnLocation(out Vector3 position, out Quaternion rotation)
        {
            var pot = GetProgressOptionToUse();
            if (pot && pot.spawnLocation)
            {
                position = pot.spawnLocation.position;
                rotation = pot.spawnLocation.rotation;
                return true;
            }
            else
            {
                position = transform.position;
                rotation = transform.rotation;
                return false;
            }

        }

        public SpawnerProgressOptions GetProgressOptionToUse()
        {
            foreach (var js in GetComponentsInChildren<SpawnerProgressOptions>())
            {
                if (js.IsValidSpawnPoint()) return js;
            }

            return null;
        }

        public virtual bool ContainsScaling => false;

        public virtual Vector3 SpawnScale => new Vector3(1f, 1, 1);

        public virtual GameObject OnTrySpawn()
        {
            if (!ShouldSpawn) return null;

            GameObject spawnedItem = null;

            GetSpawnLocation(out var position, out var rotation);
            bool parentIsNull = false;

            //if we want to spawn in out of game context
            if (canSpawnOutsideOfGame)
            {
                spawnedItem = GameObject.Instantiate(TryGetAsGameObject, position, rotation, null);
                spawnedItem.name = TryGetAsGameObject.name;
            }
            else
            {
                Transform parent = null;               
                if (parentSpawnedItemHere)
                {
                    parent = transform.parent;
                    if (parent == null && UnityEngine.SceneManagement.SceneManager.GetActiveScene() != gameObject.scene)
                    {
                        parentIsNull = true;
                    }
                }

                spawnedItem = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnMaster(TryGetAsGameObject, position, rotation, parent);
            }

            if (spawnedItem)
            {
                if (parentIsNull)
                {
                    spawnedItem.transform.SetParent(null);
                    UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(spawnedItem, gameObject.scene);
                }
                if (ContainsScaling) spawnedItem.transform.localScale = SpawnScale;

                SpawnDatabase.OnItemSpawned(this, spawnedItem);
            }

            return spawnedItem;
        }

        public virtual GameObject ActiveGameObjectPrefabForEditor { get { return TryGetAsGameObject; } }

        protected virtual List<SkinnedMeshRenderer> GetRuntimeSkinnedMeshesForEditorVisualisation()
        {
            return new List<SkinnedMeshRenderer>();
        }

        protected bool IsGroundBeneathSpawner(Vector3 origin, out float height)
        {
            float maxDistanceFromLocation = 0.2f;
            Ray ray = new Ray(origin + new Vector3(0, maxDistanceFromLocation, 0), Vector3.down);
            int mask = GlobalEditorSettings.Settings.defaultPathFloorDetectionLayerMask.value;
            if (Physics.Raycast(ray, out var hitTest, 4f, mask))
            {
                height = hitTest.distance - maxDistanceFromLocation;
                return true;
            }
            height = 0;
            return false;
        }
    }
}
