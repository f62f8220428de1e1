using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// Base Mesh Class. It can work with each type of mesh
    /// Mesh, ProgressiveMesh, PatchMesh, ... And every type of material
    /// Declared in the namespace IxneBex.GraphicsDX.MaterialType
    /// </summary>
    /// <typeparam name="MeshT"></typeparam>
    /// <typeparam name="MaterialT"></typeparam>
    public abstract class MeshBase<MeshT, MaterialT>
        where MeshT : BaseMesh
        where MaterialT : MaterialType.MaterialContainer, new()
    {
        #region Fields
        /// <summary>
        /// Null until a constructor or one of the Convert/Load methods sets it; every member that
        /// touches the mesh assumes it has been set.
        /// </summary>
        protected MeshT myMesh;
        /// <summary>
        /// One entry per mesh subset: Draw applies entry i and then draws subset i, so the length
        /// must match the subset count.
        /// </summary>
        protected MaterialT[] materialList;
        /// <summary>
        /// Three ints per face, one per edge, holding the neighbouring face index; only valid until
        /// the face count changes.
        /// </summary>
        protected int[] adia;
        #endregion

        #region Access
        public MeshT MyMesh
        {
            get { return myMesh; }
            set { myMesh = value; }
        }
        public int numMaterial
        {
            // Throws if no material array was created, as with the empty constructor.
            get { return materialList.Length; }
        }
        public MaterialT GetMaterial(int index)
        {
            return materialList[index];
        }
        public void SetMaterial(int index, MaterialT material)
        {
            materialList[index] = material;
        }
        /// <summary>
        /// Releases the materials for the finalizers; a list or a material that was never set (a
        /// load that threw) is skipped.
        /// </summary>
        protected void DisposeMaterials()
        {
            for (int i = 0; materialList != null && i < materialList.Length; i++)
            {
                if (materialList[i] != null)
                    materialList[i].dispose();
            }
        }
        #endregion

        #region Vertex and index Buffer
        /// <summary>
        /// Lock the vertex buffer, giving access for read or write to the vertices
        /// Considered consistent with the Vertex Type (casted in a struct).
        /// You can't use VertexBufferSize to locks.
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <returns></returns>
        public K[] LockVertexBuffer<K>() where K : struct
        {
            // The element count is the vertex count, so K must match the mesh vertex layout
            // exactly or the cast array will misread the buffer.
            return (K[])myMesh.LockVertexBuffer(typeof(K), LockFlags.None, myMesh.NumberVertices);
        }
        /// <summary>
        /// Unlock the vertex buffer
        /// </summary>
        public void UnlockVertexBuffer()
        {
            myMesh.UnlockVertexBuffer();
        }
        /// <summary>
        /// Set the vertex array to the Mesh
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <param name="vertices"></param>
        public void SetVertexArray<K>(K[] vertices) where K : struct
        {
            K[] verts = LockVertexBuffer<K>();
            // Throws if the source array is longer than the vertex buffer; a shorter array leaves
            // the remaining vertices unchanged.
            vertices.CopyTo(verts, 0);
            UnlockVertexBuffer();
        }
        /// <summary>
        /// Get the vertices array of the mesh
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <returns></returns>
        public K[] GetVertexArray<K>() where K : struct
        {
            // A copy is returned so the caller can keep it after the buffer is unlocked.
            K[] returnValue = new K[myMesh.NumberVertices];
            K[] buffer = LockVertexBuffer<K>();
            buffer.CopyTo(returnValue, 0);
            UnlockVertexBuffer();
            return returnValue;
        }
        /// <summary>
        /// Lock the index buffer, giving access for read or write to the vertex index
        /// Considered consistent with the Index Type (casted in a struct).
        /// You can't use VertexBufferSize to lock!!
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <returns></returns>
        public K[] LockIndexBuffer<K>() where K : struct
        {
            // Three indices per face; K must match the index width, short for 16-bit meshes and
            // int for meshes made with Use32Bit.
            return (K[])myMesh.LockIndexBuffer(typeof(K), LockFlags.None, myMesh.NumberFaces * 3);
        }
        /// <summary>
        /// Unlock the index buffer
        /// </summary>
        public void UnlockIndexBuffer()
        {
            MyMesh.UnlockIndexBuffer();
        }
        /// <summary>
        /// Set the index array to the Mesh
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <param name="indices"></param>
        public void SetIndexArray<K>(K[] indices) where K : struct
        {
            K[] buffer = LockIndexBuffer<K>();
            indices.CopyTo(buffer, 0);
            UnlockIndexBuffer();
        }
        /// <summary>
        /// Get the index array of the mesh
        /// </summary>
        /// <typeparam name="K"></typeparam>
        /// <returns></returns>
        public K[] GetIndexArray<K>() where K : struct
        {
            // Sized as three indices per face, matching the length returned by LockIndexBuffer.
            K[] returnValue = new K[myMesh.NumberFaces * 3];
            K[] buffer = LockIndexBuffer<K>();
            buffer.CopyTo(returnValue, 0);
            UnlockIndexBuffer();
            return returnValue;
        }
        /// <summary>
        /// Generate the adiacency mesh
        /// </summary>
        public void GenerateAdiacency()
        {
            // Recreated on each call so the array always matches the current face count.
            adia = new int[3 * myMesh.NumberFaces];
            // Vertices closer than 0.001 are treated as the same point when faces are matched.
            myMesh.GenerateAdjacency(0.001f, adia);
        }
        /// <summary>
        /// Compute the Normal Vector for Mesh
        /// </summary>
        public void ComputeNormal()
        {
            // Adjacency is rebuilt first because ComputeNormals needs it for the current topology.
            GenerateAdiacency();
            myMesh.ComputeNormals(adia);
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draw the mesh on the device
        /// </summary>
        /// <param name="dev"></param>
        public void Draw(DeviceDX dev)
        {
            // Subset i is drawn with material i, so the order of materials must follow the
            // attribute ids.
            for (int i = 0; i < materialList.Length; i++)
            {
                materialList[i].apply(dev);
                myMesh.DrawSubset(i);
            }
        }
        /// <summary>
        /// Draw a subset of the mesh
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="subset"></param>
        public void Draw(DeviceDX dev, int subset)
        {
            materialList[subset].apply(dev);
            myMesh.DrawSubset(subset);
        }
        /// <summary>
        /// Draw the mesh without apply material (for effect usage)
        /// </summary>
        public void DrawMesh()
        {
            // The loop runs once per material, so a mesh needs at least as many materials as
            // subsets.
            for (int i = 0; i < numMaterial; i++)
                myMesh.DrawSubset(i);
        }
        /// <summary>
        /// Draw a subset of the mesh without apply material (for effect usage)
        /// </summary>
        /// <param name="subset"></param>
        public void DrawMesh(int subset)
        {
            myMesh.DrawSubset(subset);
        }
        #endregion

    }

    /// <summary>
    /// Mesh implementation for DirectX Mesh
    /// </summary>
    /// <typeparam name="MaterialT">The material type, it can be EmptyMaterial, or Material.
    /// Used for MeshFX</typeparam>
    public class MeshDX<MaterialT> : MeshBase<Mesh, MaterialT>
        where MaterialT : MaterialType.MaterialContainer, new()
    {
        /// <summary>
        /// Number of vertices of the mesh
        /// </summary>
        public int VertexCount
        {
            get { return myMesh.NumberVertices; }
        }
        /// <summary>
        /// Number of faces of the mesh
        /// </summary>
        public int FaceCount
        {
            get { return myMesh.NumberFaces; }
        }

        #region Costruttori
        /// <summary>
        /// Costruttore Empty
        /// </summary>
        public MeshDX()
            : base()
        {

        }
        /// <summary>
        /// Create the mesh but don't set the content, you must use this function for read X File, or
        /// for each function that create a mesh
        /// </summary>
        /// <param name="materialCount"></param>
        public MeshDX(int materialCount)
            : base()
        {
            // The slots stay null; the caller must fill them before Draw.
            materialList = new MaterialT[materialCount];
        }
        /// <summary>
        /// Create e reload the mesh from a standard directX x file
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="filesrc"></param>
        public MeshDX(DeviceDX dev, string filesrc, string textureSrc)
        {
            ExtendedMaterial[] mate;
            // Managed pool, so the mesh is kept in system memory and restored by Direct3D after a
            // device reset.
            myMesh = Mesh.FromFile(filesrc, MeshFlags.Managed, dev.device, out mate);
            materialList = new MaterialT[mate.Length];
            int i = 0;
            foreach (ExtendedMaterial aMate in mate)
            {
                materialList[i] = new MaterialT();
                // Each material loads its own resources from the extended material, looking for
                // textures under textureSrc.
                materialList[i].init(dev, aMate, textureSrc);
                i++;
            }
        }
        /// <summary>
        /// Cast a base directx mesh in a DirectXMesh
        /// </summary>
        /// <param name="mesh"></param>
        public MeshDX(Mesh mesh)
            : base()
        {
            myMesh = mesh;
            // A single default material, so Draw only applies material 0 to subset 0.
            materialList = new MaterialT[1];
            materialList[0] = new MaterialT();
        }
        /// <summary>
        /// Copy a directX Mesh with a different vertex format
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="declaration"></param>
        public MeshDX(DeviceDX dev, Mesh mesh, VertexDeclaration declaration)
            : base()
        {
            // The source mesh is left as it was; only the clone is kept by this object.
            myMesh = mesh.Clone(MeshFlags.Managed, declaration.GetDeclaration(), dev.device);
            materialList = new MaterialT[1];
            materialList[0] = new MaterialT();
        }

        /// <summary>
        /// Creates a new blanc mesh
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="vertexCount"></param>
        /// <param name="faceCount"></param>
        /// <param name="elements"></param>
        public MeshDX(DeviceDX dev, int vertexCount, int faceCount, VertexElement[] elements)
            : base()
        {
            // The Mesh constructor takes faces first and vertices second, the reverse of this
            // constructor's parameter order.
            myMesh = new Mesh(faceCount, vertexCount, MeshFlags.Managed, elements, dev.device);
            materialList = new MaterialT[1];
            materialList[0] = new MaterialT();
        }
        #endregion
        /// <summary>
        /// Lock the attribute buffer for access to the packing information of the mesh
        /// </summary>
        /// <returns></returns>
        public int[] LockAttributeBuffer()
        {
            // Holds one subset id per face; these ids pick the material used by Draw.
            return myMesh.LockAttributeBufferArray(LockFlags.None);
        }
        /// <summary>
        /// Unlock the attribute buffer
        /// </summary>
        public void UnlockAttributeBuffer()
        {
            myMesh.UnlockAttributeBuffer();

        }
        /// <summary>
        /// Change theVertexDescription of the Mesh by a number of VertexElements
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="elements"></param>
        public void ChangeVertexFormat(DeviceDX dev, VertexElement[] elements)
        {
            // The mesh is replaced by the clone, and the old one is released.
            Mesh old = myMesh;
            myMesh = myMesh.Clone(MeshFlags.Managed, elements, dev.device);
            old.Dispose();
        }
        /// <summary>
        /// Change the VertexDescription of the Mesh with a VertexDeclaration
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="decl"></param>
        public void ChangeVertexFormat(DeviceDX dev, VertexDeclaration decl)
        {
            ChangeVertexFormat(dev, decl.GetDeclaration());
        }
        /// <summary>
        /// Convert The vertex format in the bump mapping format
        /// </summary>
        /// <param name="dev"></param>
        public void ConvertToBumpFormat(DeviceDX dev)
        {
            // Vertices must carry tangent and normal slots before they are computed, so the format
            // change comes first.
            ChangeVertexFormat(dev, BumpVertexS.GetVertexElements);
            ComputeTangentAndBinormal();
            // Normals are recomputed last, after tangents are written.
            ComputeNormal();
        }
        /// <summary>
        /// Compute Tangent and Binormal Vector for Mesh
        /// </summary>
        public void ComputeTangentAndBinormal()
        {
            GenerateAdiacency();
            // The adjacency built above is not passed here; the tangent goes in usage index 0 with
            // no binormal or normal output.
            myMesh.ComputeTangent(0, 0, 0, 0);
        }
        /// <summary>
        /// Trasform the mesh in a box of defined size
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="width"></param>
        /// <param name="heigth"></param>
        /// <param name="depth"></param>
        /// <param name="material"></param>
        public void ConvertToBox(DeviceDX dev, float width, float heigth, float depth, MaterialT material)
        {
            myMesh = Mesh.Box(dev.device, width, heigth, depth);
            materialList = new MaterialT[1];
            materialList[0] = material;
        }
        /// <summary>
        /// Trasform the mesh in a sky box of defined size and vertex type, the material must be a skybox material
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="size"></param>
        /// <param name="material"></param>
        public void ConvertToSkyBoxT3(DeviceDX dev, float size, MaterialT material)
        {
            // Twelve triangles over eight corner vertices, the corners being shared between faces.
            myMesh = new Mesh(12, 8, MeshFlags.Managed, VertexT3.GetVertexElements,dev.device);
            VertexT3[] vertices = new VertexT3[8];

            // The three texture coordinates equal the direction of the corner, giving a cube-map
            // lookup vector for each vertex.
            vertices[0] = new VertexT3(size, size, size, 0, 0, 0, 1, 1, 1);
            vertices[1] = new VertexT3(-size, size, size, 0, 0, 0, -1, 1, 1);
            vertices[2] = new VertexT3(size, -size, size, 0, 0, 0, 1, -1, 1);
            vertices[3] = new VertexT3(-size, -size, size, 0, 0, 0, -1, -1, 1);

            vertices[4] = new VertexT3(size, size, -size, 0, 0, 0, 1, 1, -1);
            vertices[5] = new VertexT3(-size, size, -size, 0, 0, 0, -1, 1, -1);
            vertices[6] = new VertexT3(size, -size, -size, 0, 0, 0, 1, -1, -1);
            vertices[7] = new VertexT3(-size, -size, -size, 0, 0, 0, -1, -1, -1);

            SetVertexArray<VertexT3>(vertices);

            // Six faces, two triangles each, three indices each: 36 indices in all.
            short[] indices = new short[36];

            // The winding of each face is set so it faces into the cube, where the camera sits.
            indices[0] = 1; indices[1] = 0; indices[2] = 3;
            indices[3] = 0; indices[4] = 2; indices[5] = 3;

            indices[6] = 5; indices[7] = 7; indices[8] = 4;
            indices[9] = 4; indices[10] = 7; indices[11] = 6;

            indices[12] = 2; indices[13] = 0; indices[14] = 6;
            indices[15] = 0; indices[16] = 4; indices[17] = 6;

            indices[18] = 3; indices[19] = 7; indices[20] = 1;
            indices[21] = 1; indices[22] = 7; indices[23] = 5;

            indices[24] = 1; indices[25] = 5; indices[26] = 0;
            indices[27] = 0; indices[28] = 5; indices[29] = 4;

            indices[30] = 3; indices[31] = 2; indices[32] = 7;
            indices[33] = 2; indices[34] = 6; indices[35] = 7;

            SetIndexArray<short>(indices);
            materialList = new MaterialT[1];
            materialList[0] = material;
        }

        /// <summary>
        /// Load a Terrain Format in Format T3 Flexible vertex format. On that format, the material must me a terrain material
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="filesrc"></param>
        /// <param name="size"></param>
        /// <param name="widthScale"></param>
        /// <param name="depthScale"></param>
        /// <param name="heightScale"></param>
        /// <param name="textureMulteplicity"></param>
        /// <param name="heightTextureMulteplicity"></param>
        /// <param name="material"></param>
        public void LoadRawFormatT3(DeviceDX dev, string filesrc, int size, float widthScale, float depthScale, float heightScale, float textureMulteplicity, float heightTextureMulteplicity, MaterialT material)
        {
            FileStream fs = new FileStream(filesrc, FileMode.Open);
            // One byte per sample: the file must hold at least (size+1)^2 bytes. With size=256
            // that is 66049 bytes.
            byte[] buff = new byte[fs.Length];

            // Only one Read call is made, and its return value is not checked.
            fs.Read(buff, 0, (int)fs.Length);
            fs.Close();

            // Two triangles per cell over (size+1)^2 vertices. Use32Bit is needed because the
            // vertex count soon passes the 16-bit index range; size=256 gives 66049 vertices.
            MyMesh = new Mesh(size * size * 2, (size + 1) * (size + 1), MeshFlags.Use32Bit | MeshFlags.Managed, VertexT3.GetVertexElements, dev.device);
            VertexT3[] vertices = LockVertexBuffer<VertexT3>();

            for (int i = 0; i < size + 1; i++)
            {
                for (int g = 0; g < size + 1; g++)
                {
                    // The grid is centred with integer division, so x runs from -size/2 to size/2
                    // (times widthScale). The third texture coordinate is height/256 times
                    // heightTextureMulteplicity.
                    vertices[i * (size + 1) + g] = new VertexT3((g - size / 2) * widthScale, (buff[i * (size + 1) + g]) * heightScale, (i - size / 2) * depthScale, 0, 0, 0, ((float)g / (size + 1)) * textureMulteplicity, ((float)i / (size + 1)) * textureMulteplicity, (((float)buff[i * (size + 1) + g] / 256) * heightTextureMulteplicity));
                }
            }

            myMesh.UnlockVertexBuffer();

            int[] indices = LockIndexBuffer<int>();
            int offset = 0;
            // Each cell makes two triangles sharing the edge from (i, g+1) to (i+1, g).
            for (int i = 0; i < size; i++)
            {
                for (int g = 0; g < size; g++)
                {
                    indices[offset++] = i * (size + 1) + g;
                    indices[offset++] = (i + 1) * (size + 1) + g;
                    indices[offset++] = i * (size + 1) + (g + 1);
                    indices[offset++] = i * (size + 1) + (g + 1);
                    indices[offset++] = (i + 1) * (size + 1) + g;
                    indices[offset++] = (i + 1) * (size + 1) + (g + 1);
                }
            }
            myMesh.UnlockIndexBuffer();
            // Normals are computed only after both buffers are unlocked and filled.
            ComputeNormal();
            materialList = new MaterialT[1];
            materialList[0] = material;
        }

        /// <summary>
        /// Ray Intersection Tester with position and direction parameters
        /// </summary>
        /// <param name="rayPos"></param>
        /// <param name="rayDir"></param>
        /// <returns></returns>
        public bool Intersect(Vector3 rayPos, Vector3 rayDir)
        {
            // Both ray values must be in the mesh's own object space.
            return myMesh.Intersect(rayPos, rayDir);
        }
        /// <summary>
        /// Ray Intersection Tester with 2D position to define ray
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="world"></param>
        /// <param name="view"></param>
        /// <param name="projection"></param>
        /// <param name="viewport"></param>
        /// <returns></returns>
        public bool Intersect(int x, int y, Matrix world, Matrix view, Matrix projection, Viewport viewport)
        {
            //Define the computed position to the near clip plane
            Vector3 nearClipPlane = new Vector3(x, y, -100.0f);
            // The world matrix is included, so the ray lands in object space, as Intersect needs.
            Vector3 nearWorldPos = Vector3.Unproject(nearClipPlane, viewport, projection, view, world);

            //Define the computed position to the far clip plane
            Vector3 farClipPlane = new Vector3(x, y, 100.0f);
            Vector3 farWorldPos = Vector3.Unproject(farClipPlane, viewport, projection, view, world);

            //The ray direction is the difference of the two positions
            Vector3 rayDir = Vector3.Subtract(nearWorldPos, farWorldPos);

            // The direction points from far to near, so the ray starts at the near point and goes
            // back toward the camera.
            return Intersect(nearWorldPos, rayDir);
        }
        /// <summary>
        /// Transform the mesh in the sphere with a certain size and points. The material must be a sphere material
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="radius"></param>
        /// <param name="slices"></param>
        /// <param name="stacks"></param>
        /// <param name="material"></param>
        public void ConvertToSphere(DeviceDX dev, float radius, int slices, int stacks, MaterialT material)
        {
            // The D3DX sphere is centred on the origin and has position and normal only.
            myMesh = Mesh.Sphere(dev.device, radius, slices, stacks);
            materialList = new MaterialT[1];
            materialList[0] = material;
        }
        /// <summary>
        /// Full-screen quad in -1..1 with texture v going down, for post-processing passes.
        /// </summary>
        public void ConvertToQuad(DeviceDX dev, MaterialT material)
        {
            myMesh = new Mesh(2, 4, MeshFlags.Managed, VertexS.GetVertexElements,dev.device);
            VertexS[] vert = LockVertexBuffer<VertexS>();

            vert[0] = new VertexS(-1f, 1f, 0f, 0f, 0f, 0f, 0f, 0f);
            vert[1] = new VertexS(1f, 1f, 0f, 0f, 0f, 0f, 1f, 0f);
            vert[2] = new VertexS(-1f, -1f, 0f, 0f, 0f, 0f, 0f, 1f);
            vert[3] = new VertexS(1f, -1f, 0f, 0f, 0f, 0f, 1f, 1f);

            UnlockVertexBuffer();

            short[] vertIndex = LockIndexBuffer<short>();

            // Two triangles sharing the diagonal from vertex 1 to vertex 2.
            vertIndex[0] = 0;
            vertIndex[1] = 1;
            vertIndex[2] = 2;
            vertIndex[3] = 1;
            vertIndex[4] = 3;
            vertIndex[5] = 2;

            UnlockIndexBuffer();

            materialList = new MaterialT[1];
            materialList[0] = material;
        }
        /// <summary>
        /// Runs on the finalizer thread; a mesh, a material list or a material that was never set
        /// (a load that threw, or the empty constructor) has nothing to release.
        /// </summary>
        ~MeshDX()
        {
            if (myMesh == null)
                return;
            myMesh.Dispose();
            DisposeMaterials();
        }
    }
    /// <summary>
    /// ProgressiveMesh for the editor to LOD
    /// </summary>
    /// <typeparam name="MaterialT"></typeparam>
    public class ProgressiveDX<MaterialT> : MeshBase<ProgressiveMesh, MaterialT>
        where MaterialT : MaterialType.MaterialContainer, new()
    {
        /// <summary>
        /// Kept so Recover can rebuild the progressive mesh from full detail.
        /// </summary>
        protected Mesh original;
        public int FaceCount
        {
            get { return faceCount; }
            set
            {
                faceCount = value;
                // The face count is set on the progressive mesh, which picks the level of detail.
                myMesh.NumberFaces = faceCount;
            }
        }
        public int VertexCount
        {
            get { return vertexCount; }
            set
            {
                vertexCount = value;
                myMesh.NumberVertices = vertexCount;
            }
        }
        int faceCount;
        int vertexCount;
        public ProgressiveDX()
            : base()
        {
        }
        public ProgressiveDX(DeviceDX dev, string filesrc, string textureSrc)
        {
            ExtendedMaterial[] mate;
            original = Mesh.FromFile(filesrc, MeshFlags.Managed, dev.device, out mate);
            adia = new int[original.NumberFaces * 3];
            original.GenerateAdjacency(0.001f, adia);
            // Simplification is limited to no fewer than 10 faces.
            myMesh = new ProgressiveMesh(original, adia, 10, MeshFlags.SimplifyFace);
            // Starts at full detail.
            FaceCount = original.NumberFaces;
            VertexCount = original.NumberVertices;
            materialList = new MaterialT[mate.Length];
            int i = 0;
            foreach (ExtendedMaterial aMate in mate)
            {
                materialList[i] = new MaterialT();
                materialList[i].init(dev, aMate, textureSrc);
                i++;
            }
        }
        public void ChangeVertexFormat(Device dev, VertexElement[] elements)
        {
            ProgressiveMesh old = myMesh;
            myMesh = myMesh.Clone(MeshFlags.Managed, elements, dev);
            old.Dispose();
        }
        public void Reset()
        {
            // Only the progressive mesh is freed; Recover must run before it is used again.
            myMesh.Dispose();
        }
        public void Recover()
        {
            // Uses the adjacency saved at load time, which still matches the original mesh.
            myMesh = new ProgressiveMesh(original, adia, 10, MeshFlags.SimplifyFace);
            FaceCount = original.NumberFaces;
            VertexCount = original.NumberVertices;
        }
        ~ProgressiveDX()
        {
            if (myMesh == null)
                return;
            myMesh.Dispose();
            if (original != null)
                original.Dispose();
            DisposeMaterials();
        }
    }
    /// <summary>
    /// Effetcs Ready MeshDX
    /// </summary>
    /// <typeparam name="MaterialT"></typeparam>
    public class MeshFX<MaterialT> : MeshDX<MaterialT> where MaterialT : MaterialType.EmptyMaterialFX, new()
    {
        /// <summary>
        /// Create from a DirectX X File, setting effects material for all materials of mesh
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="filesrc"></param>
        /// <param name="eff"></param>
        public MeshFX(DeviceDX dev, string filesrc, string textureSrc, EffectDX eff)
            : base(dev, filesrc, textureSrc)
        {
            // Runs after the base constructor has built one material per subset, so every subset
            // gets the effect.
            SetEffect(eff);
        }
        /// <summary>
        /// Create from a DirectX X File, setting effects material for all materials of mesh
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="filesrc"></param>
        public MeshFX(DeviceDX dev, string filesrc,string textureSrc) : base(dev,filesrc,textureSrc) {}
        /// <summary>
        /// Create a blanc meshFX
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="vertexCount"></param>
        /// <param name="faceCount"></param>
        /// <param name="vertexDescription"></param>
        /// <param name="eff"></param>
        public MeshFX(DeviceDX dev, int vertexCount, int faceCount, VertexElement[] vertexDescription, EffectDX eff)
            : base(dev, vertexCount, faceCount, vertexDescription)
        {
            SetEffect(eff);
        }
        /// <summary>
        /// Create a blanc meshFX without effect
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="vertexCount"></param>
        /// <param name="faceCount"></param>
        /// <param name="vertexDescription"></param>
        public MeshFX(DeviceDX dev, int vertexCount, int faceCount, VertexElement[] vertexDescription)
            : base(dev, vertexCount, faceCount, vertexDescription)
        {

        }
        /// <summary>
        /// Set the Effect for all subset
        /// </summary>
        /// <param name="effect"></param>
        public void SetEffect(EffectDX effect)
        {
            for (int i = 0; i < numMaterial; i++)
            {
                // The effect is added to each material in turn.
                materialList[i].AddEffect(effect);
            }
        }
        /// <summary>
        /// Set the effect for subset of index
        /// </summary>
        /// <param name="effect"></param>
        /// <param name="index"></param>
        public void SetEffect(EffectDX effect, int index)
        {
            materialList[index].AddEffect(effect);
        }
    }
}
