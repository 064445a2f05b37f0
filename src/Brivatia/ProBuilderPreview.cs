/*
 * Holds one prefab's mesh data together with its local transform inside the prefab, and draws it
 * under a parent pose. Depending on HelperEditorSettings it draws either one Graphics.DrawMesh per
 * material or DebugManager wire lines. ProBuilderPreviewManager is a lazily created singleton that
 * caches one preview per MeshFilter. Asking for an unknown filter queues it in pendingPrefabs and
 * returns null until AddPrefabs supplies a preview. The preview mode is checked both in Initialise
 * and in OnRender, so the mesh path only works if Mesh mode was already on when Initialise ran.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class ProBuilderPreview
    {
        List<Vector3> positions = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Color> colours = new List<Color>();
        List<int> triangles = new List<int>();
        Mesh mesh;
        List<UnityEngine.Material> materials;

        Vector3 localPosition;
        Quaternion localRotation;
        Vector3 localScale;

        /// <summary>
        /// Reset to zero by every OnRender.
        /// </summary>
        public int framesSinceRendered { get; set; }

        public Mesh Mesh
        {
            get { return this.mesh; }
        }


        /// <summary>
        /// Scales componentwise, then rotates, then translates, the same order as the TRS matrix.
        /// Local (1,0,0) with scale (2,1,1), identity rotation and origin (0,5,0) gives (2,5,0).
        /// </summary>
        static Vector3 ConvertToWorld(Vector3 origin, Quaternion rotation, Vector3 local, Vector3 scale)
        {
            Vector3 localScalePosition = new Vector3(local.x * scale.x, local.y * scale.y, local.z * scale.z);
            return (rotation) * localScalePosition + origin;
        }

        public void OnRender(Camera camera, Vector3 parentPosition, Quaternion parentRotation, Color colour)
        {
            framesSinceRendered = 0;

            // Places the prefab-local pose under the parent. Only the parent's position and
            // rotation are applied, so any parent scale is ignored.
            Vector3 pos = parentPosition + (parentRotation * localPosition);
            Quaternion rot = parentRotation * localRotation;

            if (HelperEditorSettings.ProbuilderPrefabPreviewMode ==  HelperEditorSettings.eProbuilderPrefabPreviewMode.Mesh &&  mesh && materials != null)
            {
                // Each material is drawn against the submesh with the same index.
                for (int i = 0; i < materials.Count; i++)
                {
                    Matrix4x4 meshMatrix = new Matrix4x4();
                    meshMatrix.SetTRS(pos, rot, localScale);
                    Graphics.DrawMesh(mesh, meshMatrix, materials[i], i, camera);
                }

                return;
            }

            int index = 0;

            List<Vector3> worldPositions = new List<Vector3>();
            foreach (Vector3 position in positions)
            {
                worldPositions.Add(ConvertToWorld(pos, rot, position, localScale));
            }

            // Walks the triangle list in threes and draws each triangle's three edges. Leftover
            // indices are ignored; with 7 indices, triangles start at 0 and 3 only.
            while (index < triangles.Count - 2)
            {
                int tri1 = triangles[index];
                int tri2 = triangles[index + 1];
                int tri3 = triangles[index + 2];
                DebugManager.DrawLine(worldPositions[tri1], worldPositions[tri2], colour);
                DebugManager.DrawLine(worldPositions[tri2], worldPositions[tri3], colour);
                DebugManager.DrawLine(worldPositions[tri3], worldPositions[tri1], colour);

                index = index + 3;
            }
        }

        /// <summary>
        /// Stores the caller's lists by reference, so later edits to them change what the line
        /// preview draws. Materials are kept only when a mesh is built.
        /// </summary>
        public void Initialise(List<Vector3> _positions, List<Vector2> _uvs, List<Color> _colours, List<int> _triangles, List<UnityEngine.Material> _materials, Vector3 positionInPrefab, Quaternion rotationInPrefab, Vector3 scaleInPrefab)
        {
            
            this.positions = _positions;
            this.uvs = _uvs;
            this.colours = _colours;
            this.triangles = _triangles;
            localPosition = positionInPrefab;
            localRotation = rotationInPrefab;
            localScale = scaleInPrefab;

            if(HelperEditorSettings.ProbuilderPrefabPreviewMode == HelperEditorSettings.eProbuilderPrefabPreviewMode.Mesh)
                CreateMesh(_materials);
        }

        void CreateMesh(List<UnityEngine.Material> _materials)
        {
            this.materials = _materials;

            mesh = new Mesh();
            // Vertices go in before triangles because Unity checks triangle indices against the
            // current vertex count. Every triangle is placed in submesh 0.
            mesh.SetVertices(this.positions);
            mesh.SetUVs(0, this.uvs);
            mesh.SetTriangles(this.triangles, 0);
            mesh.SetColors(this.colours);
            mesh.RecalculateNormals();

            mesh.Optimize();


        }
    }

    public class ProBuilderPreviewManager
    {
        /// <summary>
        /// Created on the first Instance access. OnEditorUpdate and OnSpawnerDrawWithCamera read
        /// this field directly, so they do nothing until something has touched Instance.
        /// </summary>
        static ProBuilderPreviewManager instance;
        public static ProBuilderPreviewManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProBuilderPreviewManager();
                }
                return instance;
            }
        }

        public static void ClearCache()
        {
            if (Instance != null)
            {
                Instance.pendingPrefabs.Clear();
                Instance.previewCache.Clear();
            }
        }

        public static void OnEditorUpdate(float elapsed)
        {
            if (instance != null)
                instance.OnUpdate(elapsed);
        }

        void OnUpdate(float elapsed)
        {
        }

        public Dictionary<MeshFilter, ProBuilderPreview> previewCache = new Dictionary<MeshFilter, ProBuilderPreview>();
        public List<MeshFilter> pendingPrefabs = new List<MeshFilter>();

        /// <summary>
        /// Replaces any earlier preview for the same filter. It leaves pendingPrefabs untouched, so
        /// the filter can still be listed there.
        /// </summary>
        public void AddPrefabs(MeshFilter prefab, ProBuilderPreview preview)
        {
            if (this.previewCache.ContainsKey(prefab))
            {
                this.previewCache.Remove(prefab);
            }

            this.previewCache.Add(prefab, preview);
        }

        public static void OnSpawnerDrawWithCamera(Camera camera, MeshFilter prefab, Vector3 position, Quaternion rotation)
        {
            if (instance != null && prefab)
            {
                instance.OnDraw(camera, prefab, position, rotation);
            }
        }

        /// <summary>
        /// Returns the cached preview. Otherwise it queues the filter once, with the Contains check
        /// preventing duplicates, and returns null.
        /// </summary>
        public ProBuilderPreview FindOrRequestPreview(MeshFilter meshFilter)
        {
            if (this.previewCache.ContainsKey(meshFilter))
            {
                return this.previewCache[meshFilter];
            }
            else if (!this.pendingPrefabs.Contains(meshFilter))
            {
                this.pendingPrefabs.Add(meshFilter);
            }

            return null;
        }

        /// <summary>
        /// Nothing is drawn until a preview for this filter has been added. Once one exists, it is
        /// drawn in white at the spawner's pose.
        /// </summary>
        void OnDraw(Camera camera, MeshFilter prefab, Vector3 position, Quaternion rotation)
        {
            ProBuilderPreview preview = FindOrRequestPreview(prefab);

            if(preview != null)
            {
                preview.OnRender(camera, position, rotation, Color.white);
            }
        }
    }
}
