/*
 * Stand-in for Unity's Mesh, kept as plain data: vertex streams (positions, normals, tangents,
 * colours, eight UV channels, bone weights), bind poses, and one index list per submesh with its
 * topology. The getters return copies as Unity does, an unset stream reads as an empty array, and
 * RecalculateNormals/Bounds/Tangents compute from the data. Nothing is uploaded anywhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private readonly Vector4[][] m_UVs = new Vector4[8][];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private List<int[]> m_Indices = new List<int[]> { new int[0] };
        private List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private Bounds m_Bounds;

        public Mesh()
        {
            for (int i = 0; i < m_UVs.Length; i++)
            {
                m_UVs[i] = new Vector4[0];
            }
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => m_Vertices.Length;

        /// <summary>
        /// Unity resizes the other vertex streams when a vertex array of another length is
        /// assigned, and refuses one shorter than the indices reference; here the other streams
        /// keep their own lengths and existing indices are not rechecked.
        /// </summary>
        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        /// <summary>
        /// Any length is stored here, whereas Unity rejects a normals array whose length differs
        /// from vertexCount, as it does for tangents, colours and UVs.
        /// </summary>
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => Copy(m_Tangents); set => m_Tangents = Copy(value); }
        public Color[] colors { get => Copy(m_Colors); set => m_Colors = Copy(value); }
        public BoneWeight[] boneWeights { get => Copy(m_BoneWeights); set => m_BoneWeights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(m_Bindposes); set => m_Bindposes = Copy(value); }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Color32[] colors32
        {
            get => Array.ConvertAll(m_Colors, c => (Color32)c);
            set => m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c);
        }

        public Vector2[] uv { get => GetUV2D(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUV2D(1); set => SetUVs(1, value); }
        public Vector2[] uv3 { get => GetUV2D(2); set => SetUVs(2, value); }
        public Vector2[] uv4 { get => GetUV2D(3); set => SetUVs(3, value); }
        public Vector2[] uv5 { get => GetUV2D(4); set => SetUVs(4, value); }
        public Vector2[] uv6 { get => GetUV2D(5); set => SetUVs(5, value); }
        public Vector2[] uv7 { get => GetUV2D(6); set => SetUVs(6, value); }
        public Vector2[] uv8 { get => GetUV2D(7); set => SetUVs(7, value); }

        public int subMeshCount
        {
            get => m_Indices.Count;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value));
                while (m_Indices.Count > value)
                {
                    m_Indices.RemoveAt(m_Indices.Count - 1);
                    m_Topologies.RemoveAt(m_Topologies.Count - 1);
                }
                while (m_Indices.Count < value)
                {
                    m_Indices.Add(new int[0]);
                    m_Topologies.Add(MeshTopology.Triangles);
                }
            }
        }

        /// <summary>
        /// The triangle indices of every triangle submesh, one after the other.
        /// </summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_Indices.Count; i++)
                {
                    if (m_Topologies[i] == MeshTopology.Triangles)
                        all.AddRange(m_Indices[i]);
                }
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        public void Clear() => Clear(true);

        /// <summary>
        /// keepVertexLayout is ignored, as this stub keeps no vertex layout for Unity's Clear(true)
        /// to keep or Clear(false) to reset; the data is emptied either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            for (int i = 0; i < m_UVs.Length; i++)
            {
                m_UVs[i] = new Vector4[0];
            }
            m_BoneWeights = new BoneWeight[0];
            m_Indices = new List<int[]> { new int[0] };
            m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = default;
        }

        /// <summary>
        /// Empty here; in Unity it only hints that the mesh's buffers will change often, so the
        /// mesh data is unaffected there too.
        /// </summary>
        public void MarkDynamic()
        {
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = ToArray(inVertices);
        public void SetVertices(Vector3[] inVertices) => m_Vertices = Copy(inVertices);
        public void SetVertices(List<Vector3> inVertices, int start, int length) => m_Vertices = Slice(inVertices, start, length);
        public void SetVertices(Vector3[] inVertices, int start, int length) => m_Vertices = Slice(inVertices, start, length);

        public void SetNormals(List<Vector3> inNormals) => m_Normals = ToArray(inNormals);
        public void SetNormals(Vector3[] inNormals) => m_Normals = Copy(inNormals);
        public void SetNormals(List<Vector3> inNormals, int start, int length) => m_Normals = Slice(inNormals, start, length);
        public void SetNormals(Vector3[] inNormals, int start, int length) => m_Normals = Slice(inNormals, start, length);

        public void SetTangents(List<Vector4> inTangents) => m_Tangents = ToArray(inTangents);
        public void SetTangents(Vector4[] inTangents) => m_Tangents = Copy(inTangents);

        public void SetColors(List<Color> inColors) => m_Colors = ToArray(inColors);
        public void SetColors(Color[] inColors) => m_Colors = Copy(inColors);
        public void SetColors(List<Color> inColors, int start, int length) => m_Colors = Slice(inColors, start, length);
        public void SetColors(Color[] inColors, int start, int length) => m_Colors = Slice(inColors, start, length);
        public void SetColors(List<Color32> inColors) => colors32 = ToArray(inColors);
        public void SetColors(Color32[] inColors) => colors32 = inColors;
        public void SetColors(List<Color32> inColors, int start, int length) => colors32 = Slice(inColors, start, length);
        public void SetColors(Color32[] inColors, int start, int length) => colors32 = Slice(inColors, start, length);

        public void SetUVs(int channel, List<Vector2> inUVs) => SetUVs(channel, ToArray(inUVs));
        public void SetUVs(int channel, List<Vector2> inUVs, int start, int length) => SetUVs(channel, Slice(inUVs, start, length));
        public void SetUVs(int channel, Vector2[] inUVs, int start, int length) => SetUVs(channel, Slice(inUVs, start, length));
        public void SetUVs(int channel, Vector2[] inUVs) => SetUVChannel(channel, inUVs == null ? null : Array.ConvertAll(inUVs, v => (Vector4)v));
        public void SetUVs(int channel, List<Vector3> inUVs) => SetUVChannel(channel, ToVector4(ToArray(inUVs)));
        public void SetUVs(int channel, Vector3[] inUVs) => SetUVChannel(channel, inUVs == null ? null : ToVector4(inUVs));
        public void SetUVs(int channel, Vector3[] inUVs, int start, int length) => SetUVChannel(channel, ToVector4(Slice(inUVs, start, length)));
        public void SetUVs(int channel, List<Vector4> inUVs) => SetUVChannel(channel, ToArray(inUVs));
        public void SetUVs(int channel, Vector4[] inUVs) => SetUVChannel(channel, Copy(inUVs));
        public void SetUVs(int channel, List<Vector4> inUVs, int start, int length) => SetUVChannel(channel, Slice(inUVs, start, length));
        public void SetUVs(int channel, Vector4[] inUVs, int start, int length) => SetUVChannel(channel, Slice(inUVs, start, length));

        public void SetTriangles(int[] inTriangles, int submesh) => SetIndices(inTriangles, MeshTopology.Triangles, submesh);
        public void SetTriangles(List<int> inTriangles, int submesh) => SetIndices(ToArray(inTriangles), MeshTopology.Triangles, submesh);
        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds) => SetIndices(inTriangles, MeshTopology.Triangles, submesh, calculateBounds);
        public void SetTriangles(int[] inTriangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true)
            => SetIndices(Slice(inTriangles, trianglesStart, trianglesLength), MeshTopology.Triangles, submesh, calculateBounds);
        public void SetTriangles(List<int> inTriangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true)
            => SetIndices(Slice(inTriangles, trianglesStart, trianglesLength), MeshTopology.Triangles, submesh, calculateBounds);

        public int[] GetTriangles(int submesh)
        {
            CheckSubmesh(submesh);
            return m_Topologies[submesh] == MeshTopology.Triangles ? Copy(m_Indices[submesh]) : new int[0];
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true)
            => SetIndices(ToArray(indices), topology, submesh, calculateBounds);
        public void SetIndices(int[] indices, int indicesStart, int indicesLength, MeshTopology topology, int submesh, bool calculateBounds = true)
            => SetIndices(Slice(indices, indicesStart, indicesLength), topology, submesh, calculateBounds);
        public void SetIndices(List<int> indices, int indicesStart, int indicesLength, MeshTopology topology, int submesh, bool calculateBounds = true)
            => SetIndices(Slice(indices, indicesStart, indicesLength), topology, submesh, calculateBounds);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            CheckSubmesh(submesh);
            indices = indices ?? new int[0];
            // Only the range is checked; Unity also refuses a Triangles list whose length is not a
            // multiple of 3, which this stub stores, and ForEachTriangle then skips the trailing
            // indices.
            foreach (int index in indices)
            {
                if (index < 0 || index >= m_Vertices.Length)
                    throw new ArgumentException($"Mesh.SetIndices: index {index} is out of the {m_Vertices.Length} vertices.");
            }
            m_Indices[submesh] = Copy(indices);
            m_Topologies[submesh] = topology;
            if (calculateBounds)
                RecalculateBounds();
        }

        public int[] GetIndices(int submesh)
        {
            CheckSubmesh(submesh);
            return Copy(m_Indices[submesh]);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = default;
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Each vertex gets the normalised sum of the area-weighted normals of the triangles that
        /// use it; vertices at the same place are not merged.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            ForEachTriangle((a, b, c) =>
            {
                var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                sums[a] += n;
                sums[b] += n;
                sums[c] += n;
            });
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            m_Normals = sums;
        }

        /// <summary>
        /// Tangents along the first UV channel's u direction, made orthogonal to the normal, with
        /// w giving the handedness of the v direction.
        /// </summary>
        public void RecalculateTangents()
        {
            int count = m_Vertices.Length;
            var uv0 = m_UVs[0];
            if (m_Normals.Length != count || uv0.Length != count)
                return;

            var tan = new Vector3[count];
            var bitan = new Vector3[count];
            ForEachTriangle((a, b, c) =>
            {
                Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                float du1 = uv0[b].x - uv0[a].x, dv1 = uv0[b].y - uv0[a].y;
                float du2 = uv0[c].x - uv0[a].x, dv2 = uv0[c].y - uv0[a].y;
                float det = du1 * dv2 - du2 * dv1;
                if (Mathf.Abs(det) < 1e-12f)
                    return;
                float r = 1f / det;
                var t = (e1 * dv2 - e2 * dv1) * r;
                var bt = (e2 * du1 - e1 * du2) * r;
                tan[a] += t; tan[b] += t; tan[c] += t;
                bitan[a] += bt; bitan[b] += bt; bitan[c] += bt;
            });

            m_Tangents = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                var n = m_Normals[i];
                var t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bitan[i]) < 0f ? -1f : 1f;
                m_Tangents[i] = new Vector4(t.x, t.y, t.z, w);
            }
        }

        private void ForEachTriangle(Action<int, int, int> action)
        {
            for (int s = 0; s < m_Indices.Count; s++)
            {
                if (m_Topologies[s] != MeshTopology.Triangles)
                    continue;
                var indices = m_Indices[s];
                for (int i = 0; i + 2 < indices.Length; i += 3)
                {
                    action(indices[i], indices[i + 1], indices[i + 2]);
                }
            }
        }

        private void SetUVChannel(int channel, Vector4[] values)
        {
            if (channel < 0 || channel >= m_UVs.Length)
                throw new ArgumentOutOfRangeException(nameof(channel));
            m_UVs[channel] = values ?? new Vector4[0];
        }

        private Vector2[] GetUV2D(int channel)
        {
            return Array.ConvertAll(m_UVs[channel], v => new Vector2(v.x, v.y));
        }

        private void CheckSubmesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_Indices.Count)
                throw new IndexOutOfRangeException($"Mesh submesh {submesh} is out of range (subMeshCount {m_Indices.Count}).");
        }

        private static Vector4[] ToVector4(Vector3[] values) => Array.ConvertAll(values, v => (Vector4)v);
        private static T[] Copy<T>(T[] source) => source == null ? new T[0] : (T[])source.Clone();
        private static T[] ToArray<T>(List<T> source) => source == null ? new T[0] : source.ToArray();

        private static T[] Slice<T>(IList<T> source, int start, int length)
        {
            if (source == null)
                return new T[0];
            if (start < 0 || length < 0 || start + length > source.Count)
                throw new ArgumentOutOfRangeException(nameof(length));
            var result = new T[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = source[start + i];
            }
            return result;
        }
    }
}
