using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace brivatia
{
    [ExecuteInEditMode]
    public class PrefabDroppingHelper : MonoBehaviour
    {
        #if UNITY_EDITOR

        public GameObject prefab;
        public Texture2D thumbnail;
        public bool hideChildRenders;

        [SerializeField]
        private GameObject spawedPrefab;

        void OnEnable()
        {
            if (spawedPrefab != null)
            {
                EditorUtility.SetDirty(gameObject);
                DestroyImmediate(spawedPrefab);
                spawedPrefab = null;
            }

            if (!EditorApplication.isPlaying && !EditorApplication.isCompiling)
            {
                if (thumbnail != null)
                {
                    Mesh m = new Mesh();
                    m.name = "ThumbnailDisplay";
                    m.vertices = new Vector3[4] { new Vector3(-2.5f, 0, -2.5f), new Vector3(2.5f, 0, -2.5f), new Vector3(2.5f, 0, 2.5f), new Vector3(-2.5f, 0, 2.5f) };
                    m.uv = new Vector2[4] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
                    m.triangles = new int[6] { 0, 1, 2, 0, 2, 3 };
                    MeshFilter mf = gameObject.GetComponent<MeshFilter>();
                    if (mf == null) { mf = gameObject.AddComponent<MeshFilter>(); }
                    mf.sharedMesh = m;

                    Material mat = new Material(Shader.Find("Unlit/Transparent"));
                    mat.mainTexture = thumbnail;

                    MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
                    if (mr == null) { mr = gameObject.AddComponent<MeshRenderer>(); }
                    mr.sharedMaterial = mat;
                }
                spawedPrefab = PrefabUtility.InstantiatePrefab(prefab, gameObject.scene) as GameObject;
                spawedPrefab.transform.position = gameObject.transform.position;
                spawedPrefab.transform.rotation = gameObject.transform.rotation;

                if (hideChildRenders)
                {
                    foreach (MeshRenderer mr in spawedPrefab.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        if (mr == null) { continue; }
                        if (mr.gameObject == spawedPrefab) { continue; }

                        mr.enabled = false;
                    }
                }
            }
        }
        #endif
    }
}
