// Stands in for the Unity engine (UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter): nothing is
// drawn; materials, property blocks and settings are kept. renderer.material hands out a per-renderer copy made on
// first access, as Unity does. bounds come from the mesh and the transform, else a zero-size box at the position.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool[] m_Instanced = new bool[0];
        private MaterialPropertyBlock m_Block;
        private readonly Dictionary<int, MaterialPropertyBlock> m_BlockPerMaterial = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;

        /// <summary>Counts as seen by some camera whenever enabled.</summary>
        public bool isVisible { get { return enabled; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) SetMaterialArray(new Material[] { value });
                else { m_Materials[0] = value; m_Instanced[0] = false; }
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { SetMaterialArray(value); }
        }

        /// <summary>This renderer's own copy of its first material, made on first access.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                InstanceSlot(0);
                return m_Materials[0];
            }
            set
            {
                sharedMaterial = value;
                if (m_Instanced.Length > 0) m_Instanced[0] = value != null;
            }
        }

        /// <summary>This renderer's own copies of all its materials.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) InstanceSlot(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                SetMaterialArray(value);
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = m_Materials[i] != null;
            }
        }

        /// <summary>Fills the list with this renderer's own material copies, as materials does.</summary>
        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }

        public void SetMaterials(List<Material> materials)
        {
            this.materials = materials == null ? new Material[0] : materials.ToArray();
        }

        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh();
                Transform t = transform;
                if (mesh != null && t != null) return RenderMath.TransformBounds(t.localToWorldMatrix, mesh.bounds);
                return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) return;
            if (m_Block == null) properties.Clear();
            else properties.CopyFrom(m_Block);
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) return;
            MaterialPropertyBlock b;
            if (m_BlockPerMaterial.TryGetValue(materialIndex, out b)) properties.CopyFrom(b);
            else properties.Clear();
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            m_Block.CopyFrom(properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) { m_BlockPerMaterial.Remove(materialIndex); return; }
            MaterialPropertyBlock b = new MaterialPropertyBlock();
            b.CopyFrom(properties);
            m_BlockPerMaterial[materialIndex] = b;
        }

        public bool HasPropertyBlock() { return m_Block != null || m_BlockPerMaterial.Count > 0; }

        /// <summary>The mesh whose bounds give the renderer's bounds.</summary>
        internal virtual Mesh BoundsMesh()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            return f != null ? f.sharedMesh : null;
        }

        private void SetMaterialArray(Material[] value)
        {
            m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
            m_Instanced = new bool[m_Materials.Length];
        }

        private void InstanceSlot(int i)
        {
            if (m_Instanced[i] || m_Materials[i] == null) return;
            Material copy = new Material(m_Materials[i]);
            copy.name = m_Materials[i].name + " (Instance)";
            m_Materials[i] = copy;
            m_Instanced[i] = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> m_BlendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// This stub keeps the weight but changes neither the vertices nor the bounds, unlike
        /// Unity, which applies blend shape weights when skinning.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value) { m_BlendShapeWeights[index] = value; }

        internal override Mesh BoundsMesh() { return sharedMesh; }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Own;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; m_Own = false; }
        }

        /// <summary>This filter's own copy of the shared mesh, made on first access, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Own)
                {
                    m_Mesh = m_Mesh.Copy();
                    m_Own = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Own = value != null; }
        }
    }
}
