// Stands in for the Unity engine (UnityEngine.Mesh, Mesh.MeshData/MeshDataArray, MeshTopology): vertex and index
// data are kept in memory and read back; RecalculateBounds and RecalculateNormals compute for real. No GPU upload.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public sealed class Mesh : Object
    {
        private sealed class SubMesh
        {
            public int[] indices = new int[0];
            public MeshTopology topology = MeshTopology.Triangles;
        }

        private List<Vector3> m_Vertices = new List<Vector3>();
        private List<Vector3> m_Normals = new List<Vector3>();
        private List<Color> m_Colors = new List<Color>();
        private readonly List<Vector4>[] m_UVs = new List<Vector4>[8];
        private List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
        private readonly List<string> m_BlendShapeNames = new List<string>();
        private Bounds m_Bounds;

        public Mesh() { name = string.Empty; }

        /// <summary>A separate mesh with the same data (used where Unity hands out a per-object copy).</summary>
        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name + " Instance";
            m.m_Vertices = new List<Vector3>(m_Vertices);
            m.m_Normals = new List<Vector3>(m_Normals);
            m.m_Colors = new List<Color>(m_Colors);
            for (int i = 0; i < m_UVs.Length; i++) m.m_UVs[i] = m_UVs[i] == null ? null : new List<Vector4>(m_UVs[i]);
            m.m_SubMeshes = new List<SubMesh>();
            foreach (SubMesh s in m_SubMeshes) m.m_SubMeshes.Add(new SubMesh { indices = (int[])s.indices.Clone(), topology = s.topology });
            m.m_BlendShapeNames.AddRange(m_BlendShapeNames);
            m.m_Bounds = m_Bounds;
            return m;
        }

        public int vertexCount { get { return m_Vertices.Count; } }
        public int blendShapeCount { get { return m_BlendShapeNames.Count; } }
        public string GetBlendShapeName(int shapeIndex) { return m_BlendShapeNames[shapeIndex]; }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        /// <summary>Setting the vertices recomputes the bounds, as Unity does.</summary>
        public Vector3[] vertices
        {
            get { return m_Vertices.ToArray(); }
            set { m_Vertices = value == null ? new List<Vector3>() : new List<Vector3>(value); RecalculateBounds(); }
        }

        /// <summary>All triangle indices of every sub-mesh, as one array.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (SubMesh s in m_SubMeshes)
                {
                    if (s.topology == MeshTopology.Triangles) all.AddRange(s.indices);
                }
                return all.ToArray();
            }
            set
            {
                // Unlike Unity, which recalculates the bounds when triangles are assigned, this
                // stub leaves the bounds as they were.
                m_SubMeshes = new List<SubMesh> { new SubMesh { indices = value == null ? new int[0] : (int[])value.Clone() } };
            }
        }

        public void MarkDynamic() { }

        /// <summary>Nothing to reorder in memory; the data stay as they are.</summary>
        public void Optimize() { }

        public void Clear()
        {
            m_Vertices = new List<Vector3>();
            m_Normals = new List<Vector3>();
            m_Colors = new List<Color>();
            for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = null;
            m_SubMeshes = new List<SubMesh> { new SubMesh() };
            m_Bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices == null ? new List<Vector3>() : new List<Vector3>(inVertices); RecalculateBounds(); }
        public void SetVertices(Vector3[] inVertices) { vertices = inVertices; }
        public void SetVertices<T>(NativeArray<T> inVertices) where T : struct
        {
            List<Vector3> list = new List<Vector3>(inVertices.Length);
            for (int i = 0; i < inVertices.Length; i++)
            {
                Vector4 v = MeshConvert.ToVector4(inVertices[i]);
                list.Add(new Vector3(v.x, v.y, v.z));
            }
            m_Vertices = list;
            RecalculateBounds();
        }

        public void SetColors(List<Color> inColors) { m_Colors = inColors == null ? new List<Color>() : new List<Color>(inColors); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (uvs == null) { m_UVs[channel] = null; return; }
            List<Vector4> list = new List<Vector4>(uvs.Count);
            foreach (Vector2 v in uvs) list.Add(new Vector4(v.x, v.y, 0f, 0f));
            m_UVs[channel] = list;
        }

        public void SetUVs<T>(int channel, NativeArray<T> uvs) where T : struct
        {
            List<Vector4> list = new List<Vector4>(uvs.Length);
            for (int i = 0; i < uvs.Length; i++) list.Add(MeshConvert.ToVector4(uvs[i]));
            m_UVs[channel] = list;
        }

        /// <summary>
        /// The bounds stay as they were in this stub, unlike Unity, where SetTriangles recalculates
        /// them by default.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) { SetSubMesh(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh); }

        /// <summary>
        /// The bounds are not updated in this stub, unlike Unity, where SetIndices recalculates
        /// them by default.
        /// </summary>
        public void SetIndices<T>(NativeArray<T> indices, MeshTopology topology, int submesh) where T : struct
        {
            int[] a = new int[indices.Length];
            for (int i = 0; i < a.Length; i++) a[i] = Convert.ToInt32(indices[i]);
            SetSubMesh(a, topology, submesh);
        }

        public int[] GetIndices(int submesh) { return (int[])m_SubMeshes[submesh].indices.Clone(); }
        public int[] GetTriangles(int submesh) { return m_SubMeshes[submesh].topology == MeshTopology.Triangles ? GetIndices(submesh) : new int[0]; }

        public uint GetIndexCount(int submesh) { return submesh < m_SubMeshes.Count ? (uint)m_SubMeshes[submesh].indices.Length : 0u; }

        /// <summary>Each sub-mesh's indices follow the previous ones in one index buffer.</summary>
        public uint GetIndexStart(int submesh)
        {
            uint start = 0;
            for (int i = 0; i < submesh && i < m_SubMeshes.Count; i++) start += (uint)m_SubMeshes[i].indices.Length;
            return start;
        }

        /// <summary>
        /// This stub always returns 0, while Unity returns the base vertex stored for the sub-mesh,
        /// which can be non-zero.
        /// </summary>
        public uint GetBaseVertex(int submesh) { return 0u; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Count == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        /// <summary>Area-weighted face normals summed per vertex and normalised.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Count];
            foreach (SubMesh s in m_SubMeshes)
            {
                if (s.topology != MeshTopology.Triangles) continue;
                for (int i = 0; i + 2 < s.indices.Length; i += 3)
                {
                    int a = s.indices[i], b = s.indices[i + 1], c = s.indices[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] = n[a] + face;
                    n[b] = n[b] + face;
                    n[c] = n[c] + face;
                }
            }
            m_Normals = new List<Vector3>(n.Length);
            foreach (Vector3 v in n) m_Normals.Add(v.normalized);
        }

        /// <summary>Mesh data can always be read here: one MeshData per mesh, copied at the call.</summary>
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh)
        {
            return new MeshDataArray(new[] { new MeshData(mesh) });
        }

        private void SetSubMesh(int[] indices, MeshTopology topology, int submesh)
        {
            while (m_SubMeshes.Count <= submesh) m_SubMeshes.Add(new SubMesh());
            m_SubMeshes[submesh] = new SubMesh { indices = indices ?? new int[0], topology = topology };
        }

        public struct MeshData
        {
            private readonly Vector3[] m_Vertices;
            private readonly Vector4[][] m_UVs;
            private readonly int[][] m_Indices;

            internal MeshData(Mesh mesh)
            {
                m_Vertices = mesh == null ? new Vector3[0] : mesh.m_Vertices.ToArray();
                m_UVs = new Vector4[8][];
                m_Indices = new int[mesh == null ? 0 : mesh.m_SubMeshes.Count][];
                if (mesh == null) return;
                for (int i = 0; i < 8; i++) m_UVs[i] = mesh.m_UVs[i] == null ? null : mesh.m_UVs[i].ToArray();
                for (int i = 0; i < m_Indices.Length; i++) m_Indices[i] = (int[])mesh.m_SubMeshes[i].indices.Clone();
            }

            public void GetVertices(NativeArray<Vector3> outVertices)
            {
                int n = m_Vertices == null ? 0 : m_Vertices.Length;
                for (int i = 0; i < outVertices.Length && i < n; i++) outVertices[i] = m_Vertices[i];
            }

            /// <summary>A channel the mesh lacks leaves the array as it was.</summary>
            public void GetUVs<T>(int channel, NativeArray<T> outUVs) where T : struct
            {
                Vector4[] uv = m_UVs == null ? null : m_UVs[channel];
                if (uv == null) return;
                for (int i = 0; i < outUVs.Length && i < uv.Length; i++) outUVs[i] = MeshConvert.FromVector4<T>(uv[i]);
            }

            public void GetIndices<T>(NativeArray<T> outIndices, int submesh) where T : struct
            {
                if (m_Indices == null || submesh >= m_Indices.Length) return;
                int[] src = m_Indices[submesh];
                for (int i = 0; i < outIndices.Length && i < src.Length; i++) outIndices[i] = (T)Convert.ChangeType(src[i], typeof(T));
            }
        }

        public struct MeshDataArray : IDisposable
        {
            private MeshData[] m_Data;
            internal MeshDataArray(MeshData[] data) { m_Data = data; }
            public MeshData this[int index] { get { return m_Data[index]; } }
            public void Dispose() { m_Data = null; }
        }
    }

    /// <summary>Vertex values of 2 to 4 floats (Vector2..4, float2..4) read and written as their floats.</summary>
    internal static class MeshConvert
    {
        public static Vector4 ToVector4<T>(T v) where T : struct
        {
            Span<float> f = FloatsOf(ref v);
            return new Vector4(f.Length > 0 ? f[0] : 0f, f.Length > 1 ? f[1] : 0f, f.Length > 2 ? f[2] : 0f, f.Length > 3 ? f[3] : 0f);
        }

        public static T FromVector4<T>(Vector4 v) where T : struct
        {
            T r = default(T);
            Span<float> f = FloatsOf(ref r);
            float[] src = { v.x, v.y, v.z, v.w };
            for (int i = 0; i < f.Length && i < 4; i++) f[i] = src[i];
            return r;
        }

        private static Span<float> FloatsOf<T>(ref T v) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            if (size % 4 != 0 || size > 16 || RuntimeHelpers.IsReferenceOrContainsReferences<T>()) return Span<float>.Empty;
            return MemoryMarshal.Cast<T, float>(MemoryMarshal.CreateSpan(ref v, 1));
        }
    }
}
