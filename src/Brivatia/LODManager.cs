/*
 * Culls scene meshes and point/spot lights by their distance from the player. LODManager is a
 * lazily created singleton; EnsureCreated can scan the scene and attach a light or mesh client to
 * each qualifying GameObject, and every client registers itself from Awake. Each frame the manager
 * squares its distance settings and drops one dead entry. It then calls DoUpdate on every client
 * with the player position, counting those that want to show, and finishes with a DoDebug pass.
 * Mesh clients toggle their whole GameObject; light clients toggle only the Light.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LODClientMesh : LODClientBase
    {
        /// <summary>
        /// Captured once in Initialise from the renderer's world bounds, so moving the object later
        /// does not change where its distance is measured from.
        /// </summary>
        Vector3 worldBounds;
        Vector3 worldCentre;
        /// <summary>
        /// Places a unit cube scaled to the bounds size at the bounds centre, with the object's
        /// rotation, for the debug draw.
        /// </summary>
        Matrix4x4 worldMatrix;

        /// <summary>
        /// Stays -1 until the first DoUpdate; DoDebug compares it against the clip distance.
        /// </summary>
        float currentDistanceSq = -1.0f;

        public override void Initialise()
        {
            base.Initialise();

            var mesh = GetComponent<MeshRenderer>();
            if (mesh)
            {
                worldCentre = mesh.bounds.center;
                worldBounds = mesh.bounds.size;
                worldMatrix = Matrix4x4.TRS(worldCentre, transform.rotation, worldBounds);
            }
        }

        public static bool CanUseLODClient(GameObject target)
        {
            var mesh = target.GetComponent<MeshRenderer>();
            if (mesh)
            {
                // Objects whose bounds extents reach 8 units are refused, so large geometry is
                // never culled. For example, a 20×2×2 box has an extents length of about 10.2.
                if (mesh.bounds.extents.magnitude >= LODManager.IgnoreItemLargerThan)
                {
                    return false;
                }
            }
            // True only for a MeshRenderer under the size limit.
            return mesh != null;
        }

        public override bool DoUpdate(LODManager manager, Vector3 centre)
        {
            var distSq = (centre - worldCentre).sqrMagnitude;
            currentDistanceSq = distSq;
            // The comparison is strict, so an object exactly at LODDistance is hidden. With
            // LODDistance 50, a mesh 49 units away has distSq 2401, which is below 2500, so it
            // stays shown.
            var want = distSq < manager.LODDistanceSq;

            // Only a change of state touches the GameObject, which avoids an activation call every
            // frame.
            if (want != currentlyShown)
            {
                UpdateVisuals(want);
                currentlyShown = want;
            }
            return want;
        }

        private void UpdateVisuals(bool wantOn)
        {
            // Deactivating the GameObject hides everything on it. The manager still calls DoUpdate
            // on this component, so it can turn the object back on.
            gameObject.EnsureActive(wantOn);
        }

        public override void DoDebug(LODManager manager)
        {
            // Hidden meshes closer than the clip distance are drawn as a cube of their bounds,
            // using the cube mesh and material set in EnsureCreated.
            if (!currentlyShown)
            {
                if (currentDistanceSq < manager.ClipDistanceSq)
                {
                    Graphics.DrawMesh(manager.cubeMesh, this.worldMatrix, manager.cubeMaterial, 0);
                }
            }
        }
    }

    // -----------------------------------------------------------------------------
    public class LODClientBase : MonoBehaviour
    {
        /// <summary>
        /// Starts true, so a mesh client's first DoUpdate deactivates it if it is out of range.
        /// </summary>
        protected bool currentlyShown = true;
        protected bool isActive;
        public Transform owner;

        void Awake()
        {
            Initialise();
        }

        /// <summary>
        /// Runs from Awake, so clients added by AddLODClient are registered at once; the manager's
        /// later _Register then ignores the duplicate.
        /// </summary>
        public virtual void Initialise()
        {
            LODManager.Register(this);
        }

        public virtual bool DoUpdate(LODManager manager, Vector3 centre)
        {
            return false;
        }

        private void UpdateVisuals(bool wantOn)
        {
        }

        public virtual void DoDebug(LODManager manager)
        {
        }
    }

    // -----------------------------------------------------------------------------
    public class LODClientLight : LODClientBase
    {
        Light lightComponent;
        Vector3 worldCentre;
        float currentDistanceSq = -1.0f;

        public override void Initialise()
        {
            base.Initialise();
            lightComponent = GetComponent<Light>();
            if (lightComponent)
            {
                // The light's position is likewise captured only once.
                worldCentre = lightComponent.transform.position;
            }
        }

        public static bool CanUseLODClient(GameObject target)
        {
            var light = target.GetComponent<Light>();
            if (light)
            {
                // Only point and spot lights qualify; other light types are left alone.
                if (light.type == LightType.Point || light.type == LightType.Spot)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool DoUpdate(LODManager manager, Vector3 centre)
        {
            var distSq = (centre - worldCentre).sqrMagnitude;
            currentDistanceSq = distSq;

            var want = distSq < manager.LightDistanceSq;

            // Unlike the mesh client, this calls UpdateVisuals every frame, but enabled is written
            // only when it differs.
            UpdateVisuals(want);

            currentlyShown = want;
            return want;
        }

        private void UpdateVisuals(bool wantOn)
        {
            if (lightComponent.enabled != wantOn)
            {
                lightComponent.enabled = wantOn;
            }
        }

        public override void DoDebug(LODManager manager)
        {
        }
    }

    // -----------------------------------------------------------------------------
    public class LODManager : MonoBehaviour
    {
        public Mesh cubeMesh { get; set; }

        public Material cubeMaterial { get; set; }

        [Range(0, 200)]
        public int LODDistance = 50;

        public int LODDistanceSq { get; protected set; }

        [Range(0, 400)]
        public int clipDistance = 100;

        public int ClipDistanceSq { get; protected set; }

        [Range(0, 200)]
        public int LightDistance = 32;

        public int LightDistanceSq { get; protected set; }

        public const float IgnoreItemLargerThan = 8;

        /// <summary>
        /// Set by GetLODManager and shared by every client.
        /// </summary>
        public static LODManager instance;

        List<LODClientBase> activeItems = new List<LODClientBase>();

        /// <summary>
        /// Inspector counters: the number of registered clients, and how many were shown in the
        /// last update.
        /// </summary>
        public int total;
        public int totalActive;

        /// <summary>
        /// currentLODSettings overwrites LODDistance on every call, whether or not the scene scan
        /// runs.
        /// </summary>
        public static void EnsureCreated(int currentLODSettings, bool update)
        {
            if (instance == null)
            {
                GetLODManager();
                // A temporary primitive supplies the debug cube mesh and material, then is
                // destroyed.
                var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                instance.cubeMesh = cube.GetComponent<MeshFilter>().mesh;
                instance.cubeMaterial = cube.GetComponent<MeshRenderer>().material;
                SomervilleUtils.EnsureLegalDestroy(cube, false);
            }

            if (update)
            {
                // Each GameObject is collected once. An object with both a Light and a
                // MeshRenderer gets a single light client, because AddLODClient tries lights
                // first.
                var all = new List<GameObject>();
                AddAllComponentsInScene<MeshRenderer>(ref all);
                AddAllComponentsInScene<Light>(ref all);

                for (int idx = 0; idx < all.Count; idx++)
                {
                    instance.AddLODClient(all[idx]);
                }
            }

            instance.LODDistance = currentLODSettings;
        }

        private static void AddAllComponentsInScene<T>(ref List<GameObject> all) where T : Component
        {
            var meshes = UnityUtils.FindAllComponentsInScene<T>(true, false);
            for (int idx = 0; idx < meshes.Count; idx++)
            {
                var gameObject = meshes[idx].gameObject;
                if (!all.Contains(gameObject))
                {
                    all.Add(gameObject);
                }
            }
        }

        /// <summary>
        /// Returns false when the object has neither a point/spot light nor a small enough
        /// MeshRenderer.
        /// </summary>
        public bool AddLODClient(GameObject target)
        {
            if (LODClientLight.CanUseLODClient(target))
            {
                var lod = target.AddComponent<LODClientLight>();
                _Register(lod);
                return true;
            }
            else if (LODClientMesh.CanUseLODClient(target))
            {
                var lod = target.AddComponent<LODClientMesh>();
                _Register(lod);
                return true;
            }
            return false;
        }

        public static LODManager GetLODManager()
        {
            if (instance == null)
            {
                var manager = new GameObject("---LODManager---");
                instance = manager.AddComponent<LODManager>();
            }
            return instance;
        }

        /// <summary>
        /// The Contains check keeps registration free of duplicates, at the cost of a linear scan
        /// per add.
        /// </summary>
        private void _Register(LODClientBase client)
        {
            if (!activeItems.Contains(client))
            {
                activeItems.Add(client);
            }
        }

        public static void Register(LODClientBase client)
        {
            GetLODManager()._Register(client);
        }

        void Update()
        {
            total = activeItems.Count;
            totalActive = 0;

            // Squared every frame, so inspector edits take effect at once and clients compare
            // distances without square roots. For example, LODDistance 50 gives 2500.
            LODDistanceSq = LODDistance * LODDistance;
            ClipDistanceSq = clipDistance * clipDistance;
            LightDistanceSq = LightDistance * LightDistance;

            //remove dead entries so we don't have to worry about them later :)
            for (int idx = 0; idx < total; idx++)
            {
                // Removes at most one destroyed client per frame. The break stops the loop because
                // total was read before the removal.
                if (activeItems[idx] == null)
                {
                    activeItems.RemoveAt(idx);
                    break;
                }
            }

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            var playerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            // Recounted after the removal so both loops stay inside the list.
            total = this.activeItems.Count;
            for (int idx = 0; idx < total; idx++)
            {
                // Destroyed clients are skipped. Hidden ones still get DoUpdate, so they can come
                // back into range.
                if (activeItems[idx] && activeItems[idx].DoUpdate(this, playerPosition))
                    totalActive++;
            }

            for (int idx = 0; idx < total; idx++)
            {
                if (activeItems[idx])
                    activeItems[idx].DoDebug(this);
            }
        }
    }
}
