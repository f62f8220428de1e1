// Stand-in for Managed DirectX 9's D3DX meshes (namespace Microsoft.DirectX.Direct3D). The storage
// is real: a vertex buffer laid out by the declaration, an index buffer of 16-bit indices (32-bit
// with MeshFlags.Use32Bit) and an attribute buffer with one subset id per face. So are the helpers
// the libraries call: Clone, GenerateAdjacency, ComputeNormals, ComputeTangent, Intersect, Box,
// Sphere and FromFile (text .x files, see XFile.cs). ProgressiveMesh does not simplify: it keeps
// the source's buffers and only clamps its counts. Drawing does nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    [Flags]
    public enum MeshFlags { Managed = 1, Use32Bit = 2, SimplifyFace = 4 }
    public enum LockFlags { None }

    public abstract class BaseMesh : IDisposable
    {
        internal VertexElement[] declaration;
        internal int stride;
        internal byte[] vertices;
        internal byte[] indices;
        internal int indexSize;
        internal int[] attributes;
        protected int numberFaces, numberVertices;
        private Array lockedVertices, lockedIndices;

        internal void Create(int numFaces, int numVertices, MeshFlags options, VertexElement[] declaration)
        {
            this.declaration = declaration;
            stride = 0;
            foreach (VertexElement element in declaration)
                stride = Math.Max(stride, element.Offset + element.Size);
            indexSize = (options & MeshFlags.Use32Bit) != 0 ? 4 : 2;
            vertices = new byte[numVertices * stride];
            indices = new byte[numFaces * 3 * indexSize];
            attributes = new int[numFaces];
            numberFaces = numFaces;
            numberVertices = numVertices;
        }

        public int NumberVertices
        {
            get { return numberVertices; }
        }

        public int NumberFaces
        {
            get { return numberFaces; }
        }

        /// <summary>
        /// Returns a copy of the first count vertices as an array of the given struct.
        /// </summary>
        public Array LockVertexBuffer(Type typeLock, LockFlags flags, int count)
        {
            return lockedVertices = Lock(vertices, typeLock, count);
        }

        /// <summary>
        /// Writes the array handed out by LockVertexBuffer back into the buffer.
        /// </summary>
        public void UnlockVertexBuffer()
        {
            Unlock(lockedVertices, vertices);
        }

        public Array LockIndexBuffer(Type typeLock, LockFlags flags, int count)
        {
            return lockedIndices = Lock(indices, typeLock, count);
        }

        public void UnlockIndexBuffer()
        {
            Unlock(lockedIndices, indices);
        }

        private static Array Lock(byte[] buffer, Type type, int count)
        {
            Array array = Array.CreateInstance(type, count);
            Copy(buffer, array, true);
            return array;
        }

        private static void Unlock(Array array, byte[] buffer)
        {
            if (array != null)
                Copy(buffer, array, false);
        }

        private static void Copy(byte[] buffer, Array array, bool toArray)
        {
            GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                int length = Math.Min(buffer.Length, array.Length * Marshal.SizeOf(array.GetType().GetElementType()));
                if (toArray)
                    Marshal.Copy(buffer, 0, handle.AddrOfPinnedObject(), length);
                else
                    Marshal.Copy(handle.AddrOfPinnedObject(), buffer, 0, length);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Byte offset of the element with this usage and usage index, or -1.
        /// </summary>
        internal int Find(DeclarationUsage usage, int usageIndex)
        {
            foreach (VertexElement element in declaration)
                if (element.Stream == 0 && element.DeclarationUsage == usage && element.UsageIndex == usageIndex)
                    return element.Offset;
            return -1;
        }

        internal float Read(int vertex, int offset)
        {
            return BitConverter.ToSingle(vertices, vertex * stride + offset);
        }

        internal Vector3 Read3(int vertex, int offset)
        {
            return new Vector3(Read(vertex, offset), Read(vertex, offset + 4), Read(vertex, offset + 8));
        }

        internal void Write(int vertex, int offset, params float[] values)
        {
            Buffer.BlockCopy(values, 0, vertices, vertex * stride + offset, values.Length * 4);
        }

        internal void Write(int vertex, int offset, Vector3 value)
        {
            Write(vertex, offset, value.X, value.Y, value.Z);
        }

        internal int GetIndex(int i)
        {
            return indexSize == 4 ? BitConverter.ToInt32(indices, 4 * i) : BitConverter.ToUInt16(indices, 2 * i);
        }

        internal void SetIndex(int i, int value)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, indices, indexSize * i, indexSize);
        }

        /// <summary>
        /// The three corner positions of a face.
        /// </summary>
        internal Vector3[] Corners(int face)
        {
            int position = Find(DeclarationUsage.Position, 0);
            return new Vector3[] { Read3(GetIndex(3 * face), position), Read3(GetIndex(3 * face + 1), position), Read3(GetIndex(3 * face + 2), position) };
        }

        /// <summary>
        /// Copies every element that both declarations have, the indices and the attributes.
        /// </summary>
        public Mesh Clone(MeshFlags options, VertexElement[] declaration, Device device)
        {
            int faces = attributes.Length, count = vertices.Length / stride;
            Mesh clone = new Mesh(faces, count, options, declaration, device);
            foreach (VertexElement element in declaration)
            {
                int source = Find(element.DeclarationUsage, element.UsageIndex);
                if (element.Size == 0 || source < 0)
                    continue;
                int size = Math.Min(element.Size, this.declaration[Array.FindIndex(this.declaration, e => e.Stream == 0 && e.Offset == source)].Size);
                for (int v = 0; v < count; v++)
                    Buffer.BlockCopy(vertices, v * stride + source, clone.vertices, v * clone.stride + element.Offset, size);
            }
            for (int i = 0; i < 3 * faces; i++)
                clone.SetIndex(i, GetIndex(i));
            attributes.CopyTo(clone.attributes, 0);
            return clone;
        }

        /// <summary>
        /// For each edge of each face, the face that shares it, or -1. Vertices nearer than
        /// epsilon count as one.
        /// </summary>
        public void GenerateAdjacency(float epsilon, int[] adjacency)
        {
            int position = Find(DeclarationUsage.Position, 0);
            int[] same = new int[numberVertices];
            // Earlier vertices by cell of side epsilon: one nearer than epsilon lies in the 27
            // cells around a vertex, and the first of them is the one it merges with.
            Dictionary<(long, long, long), List<int>> cells = new Dictionary<(long, long, long), List<int>>();
            for (int v = 0; v < numberVertices; v++)
            {
                Vector3 p = Read3(v, position);
                long x = (long)Math.Floor(p.X / epsilon), y = (long)Math.Floor(p.Y / epsilon), z = (long)Math.Floor(p.Z / epsilon);
                int first = v;
                List<int> cell;
                for (long i = x - 1; i <= x + 1; i++)
                    for (long j = y - 1; j <= y + 1; j++)
                        for (long k = z - 1; k <= z + 1; k++)
                            if (cells.TryGetValue((i, j, k), out cell))
                                foreach (int u in cell)
                                    if (u < first && (Read3(u, position) - p).Length() < epsilon)
                                        first = u;
                same[v] = first == v ? v : same[first];
                if (!cells.TryGetValue((x, y, z), out cell))
                    cells[(x, y, z)] = cell = new List<int>();
                cell.Add(v);
            }
            Dictionary<long, int> open = new Dictionary<long, int>();
            for (int i = 0; i < 3 * numberFaces; i++)
            {
                adjacency[i] = -1;
                int a = same[GetIndex(i)], b = same[GetIndex(i - i % 3 + (i + 1) % 3)];
                long key = (long)Math.Min(a, b) * int.MaxValue + Math.Max(a, b);
                int other;
                if (open.TryGetValue(key, out other))
                {
                    adjacency[i] = other / 3;
                    adjacency[other] = i / 3;
                    open.Remove(key);
                }
                else
                    open[key] = i;
            }
        }

        /// <summary>
        /// Sums the face normals at each vertex and writes them, normalized, into the Normal
        /// element.
        /// </summary>
        public void ComputeNormals(int[] adjacency)
        {
            int normal = Find(DeclarationUsage.Normal, 0);
            if (normal < 0)
                throw new DirectXException("the vertex declaration has no normal");
            Vector3[] sums = new Vector3[numberVertices];
            for (int f = 0; f < numberFaces; f++)
            {
                Vector3[] p = Corners(f);
                Vector3 n = Vector3.Cross(p[1] - p[0], p[2] - p[0]);
                for (int k = 0; k < 3; k++)
                    sums[GetIndex(3 * f + k)] += n;
            }
            for (int v = 0; v < numberVertices; v++)
            {
                sums[v].Normalize();
                Write(v, normal, sums[v]);
            }
        }

        public void DrawSubset(int attributeId) { }
        public void Dispose() { }
    }

    public class Mesh : BaseMesh
    {
        private int[] lockedAttributes;

        public Mesh(int numFaces, int numVertices, MeshFlags options, VertexElement[] declaration, Device device)
        {
            Create(numFaces, numVertices, options, declaration);
        }

        /// <summary>
        /// Returns a copy of the subset ids, one per face.
        /// </summary>
        public int[] LockAttributeBufferArray(LockFlags flags)
        {
            return lockedAttributes = (int[])attributes.Clone();
        }

        public void UnlockAttributeBuffer()
        {
            lockedAttributes.CopyTo(attributes, 0);
        }

        /// <summary>
        /// Writes per-vertex tangents (and binormals, where the declaration has them) that follow
        /// the u and v directions of the texture coordinates of the given stage.
        /// </summary>
        public void ComputeTangent(int texStage, int tangentIndex, int binormIndex, int wrap)
        {
            int texture = Find(DeclarationUsage.TextureCoordinate, texStage);
            int tangent = Find(DeclarationUsage.Tangent, tangentIndex);
            int binormal = Find(DeclarationUsage.BiNormal, binormIndex);
            Vector3[] tangents = new Vector3[numberVertices], binormals = new Vector3[numberVertices];
            for (int f = 0; f < numberFaces; f++)
            {
                Vector3[] p = Corners(f);
                int i0 = GetIndex(3 * f), i1 = GetIndex(3 * f + 1), i2 = GetIndex(3 * f + 2);
                float du1 = Read(i1, texture) - Read(i0, texture), dv1 = Read(i1, texture + 4) - Read(i0, texture + 4);
                float du2 = Read(i2, texture) - Read(i0, texture), dv2 = Read(i2, texture + 4) - Read(i0, texture + 4);
                float r = du1 * dv2 - du2 * dv1;
                if (r == 0)
                    continue;
                Vector3 e1 = p[1] - p[0], e2 = p[2] - p[0];
                Vector3 t = Vector3.Multiply(Vector3.Multiply(e1, dv2) - Vector3.Multiply(e2, dv1), 1 / r);
                Vector3 b = Vector3.Multiply(Vector3.Multiply(e2, du1) - Vector3.Multiply(e1, du2), 1 / r);
                foreach (int v in new int[] { i0, i1, i2 })
                {
                    tangents[v] += t;
                    binormals[v] += b;
                }
            }
            for (int v = 0; v < numberVertices; v++)
            {
                tangents[v].Normalize();
                binormals[v].Normalize();
                if (tangent >= 0)
                    Write(v, tangent, tangents[v]);
                if (binormal >= 0)
                    Write(v, binormal, binormals[v]);
            }
        }

        /// <summary>
        /// True when the ray from rayPos along rayDir meets a face of the mesh, from either side.
        /// </summary>
        public bool Intersect(Vector3 rayPos, Vector3 rayDir)
        {
            for (int f = 0; f < numberFaces; f++)
            {
                Vector3[] p = Corners(f);
                Vector3 e1 = p[1] - p[0], e2 = p[2] - p[0];
                Vector3 pv = Vector3.Cross(rayDir, e2);
                float det = Vector3.Dot(e1, pv);
                if (Math.Abs(det) < 1e-12f)
                    continue;
                Vector3 tv = rayPos - p[0];
                float u = Vector3.Dot(tv, pv) / det;
                Vector3 qv = Vector3.Cross(tv, e1);
                float v = Vector3.Dot(rayDir, qv) / det;
                if (u >= 0 && v >= 0 && u + v <= 1 && Vector3.Dot(e2, qv) / det >= 0)
                    return true;
            }
            return false;
        }

        private static readonly VertexElement[] PositionNormal =
        {
            new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
            new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
            VertexElement.VertexDeclarationEnd
        };

        /// <summary>
        /// A box centred on the origin, four vertices per side, with position and normal.
        /// </summary>
        public static Mesh Box(Device device, float width, float height, float depth)
        {
            List<Vector3> positions = new List<Vector3>();
            List<int> triangles = new List<int>();
            for (int side = 0; side < 6; side++)
            {
                float sign = side % 2 == 0 ? 1 : -1;
                Vector3 n = new Vector3(side / 2 == 0 ? sign : 0, side / 2 == 1 ? sign : 0, side / 2 == 2 ? sign : 0);
                Vector3 a = new Vector3(n.Y, n.Z, n.X), b = Vector3.Cross(n, a);
                int first = positions.Count;
                foreach (float[] corner in new float[][] { new float[] { -1, -1 }, new float[] { -1, 1 }, new float[] { 1, 1 }, new float[] { 1, -1 } })
                {
                    Vector3 p = n + Vector3.Multiply(a, corner[0]) + Vector3.Multiply(b, corner[1]);
                    positions.Add(new Vector3(p.X * width / 2, p.Y * height / 2, p.Z * depth / 2));
                }
                triangles.AddRange(new int[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }
            return Convex(device, positions, triangles);
        }

        /// <summary>
        /// A sphere centred on the origin with its poles on the z axis, with position and normal.
        /// </summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            List<Vector3> positions = new List<Vector3>();
            List<int> triangles = new List<int>();
            positions.Add(new Vector3(0, 0, radius));
            for (int i = 1; i < stacks; i++)
                for (int j = 0; j < slices; j++)
                {
                    double theta = Math.PI * i / stacks, phi = 2 * Math.PI * j / slices;
                    positions.Add(new Vector3((float)(radius * Math.Sin(theta) * Math.Cos(phi)), (float)(radius * Math.Sin(theta) * Math.Sin(phi)), (float)(radius * Math.Cos(theta))));
                }
            positions.Add(new Vector3(0, 0, -radius));
            int last = positions.Count - 1;
            for (int j = 0; j < slices; j++)
            {
                int next = (j + 1) % slices;
                triangles.AddRange(new int[] { 0, 1 + j, 1 + next, last, last - slices + j, last - slices + next });
                for (int i = 1; i < stacks - 1; i++)
                {
                    int a = 1 + (i - 1) * slices;
                    triangles.AddRange(new int[] { a + j, a + slices + j, a + slices + next, a + j, a + slices + next, a + next });
                }
            }
            return Convex(device, positions, triangles);
        }

        /// <summary>
        /// Builds a position and normal mesh of a convex shape around the origin, each triangle
        /// wound clockwise as seen from outside.
        /// </summary>
        private static Mesh Convex(Device device, List<Vector3> positions, List<int> triangles)
        {
            Mesh mesh = new Mesh(triangles.Count / 3, positions.Count, MeshFlags.Managed, PositionNormal, device);
            for (int v = 0; v < positions.Count; v++)
                mesh.Write(v, 0, positions[v]);
            for (int i = 0; i < triangles.Count; i += 3)
            {
                Vector3 p0 = positions[triangles[i]], p1 = positions[triangles[i + 1]], p2 = positions[triangles[i + 2]];
                bool inward = Vector3.Dot(Vector3.Cross(p1 - p0, p2 - p0), p0 + p1 + p2) < 0;
                mesh.SetIndex(i, triangles[i]);
                mesh.SetIndex(i + 1, triangles[inward ? i + 2 : i + 1]);
                mesh.SetIndex(i + 2, triangles[inward ? i + 1 : i + 2]);
            }
            mesh.ComputeNormals(null);
            return mesh;
        }

        /// <summary>
        /// Loads the first mesh of a text .x file and its materials; see XFile.
        /// </summary>
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            return XFile.Load(filename, options, device, out materials);
        }
    }

    /// <summary>
    /// Keeps the source mesh's buffers and only clamps its counts between the minimum and the
    /// source's own; it does not simplify.
    /// </summary>
    public class ProgressiveMesh : BaseMesh
    {
        private readonly int minimum;

        public ProgressiveMesh(Mesh mesh, int[] adjacency, int minValue, MeshFlags options)
        {
            declaration = mesh.declaration;
            stride = mesh.stride;
            vertices = mesh.vertices;
            indices = mesh.indices;
            indexSize = mesh.indexSize;
            attributes = mesh.attributes;
            numberFaces = mesh.NumberFaces;
            numberVertices = mesh.NumberVertices;
            minimum = minValue;
        }

        public new int NumberFaces
        {
            get { return numberFaces; }
            set { numberFaces = Math.Min(attributes.Length, Math.Max(minimum, value)); }
        }

        public new int NumberVertices
        {
            get { return numberVertices; }
            set { numberVertices = Math.Min(vertices.Length / stride, Math.Max(minimum, value)); }
        }

        public new ProgressiveMesh Clone(MeshFlags options, VertexElement[] declaration, Device device)
        {
            ProgressiveMesh clone = new ProgressiveMesh(base.Clone(options, declaration, device), null, minimum, options);
            clone.NumberFaces = numberFaces;
            clone.NumberVertices = numberVertices;
            return clone;
        }
    }
}
