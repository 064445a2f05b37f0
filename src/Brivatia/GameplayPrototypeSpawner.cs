/*
 * Spawns the first gameplay prefab through the base spawner, places a copy of every other prefab
 * at the same pose, then builds an activation zone around all of them. CreateZone measures their
 * combined renderer bounds and makes a zone with a cuboid shape sized to fit. It leaves the
 * prototypes as siblings of the zone and gives the list and the default index to a
 * ToggleBetweenPrototypesZone. OnTrySpawn fills spawnedPrototypes before CreateZone reads it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameplayPrototypeSpawner : BaseSpawner
    {
        /// <summary>
        /// Index of defaultItem in spawnedPrototypes. It stays 0 when there is no default or when
        /// the default is entry 0, since only entries 1 and up are checked.
        /// </summary>
        private int defaultPrototypeIndex;
        [SerializeField] private SpawnableItem[] gameplayPrefabs;
        [SerializeField] private SpawnableItem defaultItem;

        public override SpawnableItem TryGetAsSpawnableItem
        {
            get
            {
                if (gameplayPrefabs == null || gameplayPrefabs.Length == 0)
                    return null;

                if (Application.isPlaying == false)
                {
                    if (defaultItem != null)
                        return defaultItem;
                    else
                        return null;
                }
                else
                {
                    return gameplayPrefabs[0] != null ? gameplayPrefabs[0] : null;
                }
            }
        }

        private List<GameObject> spawnedPrototypes = new List<GameObject>();

        public override GameObject OnTrySpawn()
        {
            GameObject mainSpawnedObject = base.OnTrySpawn();
            if (!mainSpawnedObject)
                return mainSpawnedObject;
            spawnedPrototypes.Add(mainSpawnedObject);

            // Starts at 1 because entry 0 is the object the base spawner made. Each extra copy
            // takes that object's world position and rotation.
            for (int i = 1; i < gameplayPrefabs.Length; i++)
            {
                var item = gameplayPrefabs[i];
                var spawned = Instantiate(item.gameObject, mainSpawnedObject.transform.position, mainSpawnedObject.transform.rotation);
                spawnedPrototypes.Add(spawned);

                if (defaultItem && defaultItem == item)
                {
                    defaultPrototypeIndex = i;
                }
            }

            if (mainSpawnedObject)
            {
                CreateZone();
            }

            return mainSpawnedObject;
        }

        private void CreateZone()
        {
            // If every prototype shares one rotation, q ends as that rotation and the bounds are
            // measured unrotated. Once two rotations differ the flag is set and q stops changing.
            // Example: rotations A, A, B set the flag at the third item.
            bool removeRotationFromBounds = false;
            Quaternion q = Quaternion.identity;
            int i = 0;
            foreach (var item in spawnedPrototypes)
            {
                if (!removeRotationFromBounds)
                {
                    if (i > 0 && item.transform.rotation != q)
                        removeRotationFromBounds = true;
                    q = item.transform.rotation;
                }

                i++;
            }

            Bounds bounds = new Bounds();
            i = 0;
            foreach (var item in spawnedPrototypes)
            {
                var itemBounds = GetMaxBounds(item.transform, !removeRotationFromBounds);
                // The size comes from the unrotated measurement when rotations agree. The center
                // always comes from the world-space measurement.
                itemBounds.center = GetMaxBounds(item.transform, false).center;

                // The first item seeds the bounds, because encapsulating into a default Bounds
                // would stretch it to the world origin.
                if (i == 0)
                    bounds = itemBounds;
                else
                {
                    bounds.Encapsulate(itemBounds);
                }

                i++;
            }

            var zoneGo = new GameObject();
            zoneGo.transform.position = bounds.center;
            zoneGo.AddComponent<ZoneBase>();

            var shapeGo = new GameObject("shape");
            shapeGo.AddComponent<ShapeCuboid>();
            shapeGo.transform.SetParent(zoneGo.transform, false);
            shapeGo.transform.localScale = bounds.size;
            // A shared rotation turns the shape so the unrotated size fits; mixed rotations use a
            // world-aligned box.
            shapeGo.transform.rotation = removeRotationFromBounds ? Quaternion.identity : q;

            var shapeCollection = zoneGo.GetComponent<ShapeCollection>();
            if (shapeCollection)
                shapeCollection.HelperFindMissingPrimitivesInChildren();

            zoneGo.name = "gameplay activation zone";
            zoneGo.transform.SetParent(transform.parent, worldPositionStays: true);
            foreach (var item in spawnedPrototypes)
            {
                // Parenting to the zone and then to the zone's parent leaves each prototype a
                // sibling of the zone.
                item.transform.SetParent(zoneGo.transform);
                item.transform.SetParent(zoneGo.transform.parent);
            }

            var toggle = zoneGo.AddComponent<ToggleBetweenPrototypesZone>();
            toggle.items = spawnedPrototypes.ToArray();
            toggle.index = defaultPrototypeIndex;
        }

        private Bounds GetMaxBounds(Transform t, bool removeRotation)
        {
            // Rotation is zeroed for a moment so the renderer bounds follow the object's own axes,
            // then put back. The start bounds sit on the pivot, so the result always contains it.
            var preRotation = t.rotation;
            if (removeRotation)
                t.rotation = Quaternion.identity;

            var total = new Bounds(t.position, Vector3.zero);
            foreach (var renderer in t.GetComponentsInChildren<Renderer>())
            {
                total.Encapsulate(renderer.bounds);
            }

            if (removeRotation)
                t.rotation = preRotation;

            return total;
        }
    }
}
