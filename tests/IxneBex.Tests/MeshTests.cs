/*
 * Builds meshes through MeshDX<EmptyMaterial> on the Fixture device and checks the vertex and
 * index data they hold. Vertex arrays are written and read back under several vertex declarations,
 * cloned into other formats, and produced by the sky box, quad, box and heightmap builders.
 * StencilShadowMeshDX is fed these meshes and judged by the size and corners of its shadow volume,
 * read through reflection from its private fields, while the stencil helpers are judged by the
 * render states they leave on the device. Square supplies the flat two-triangle mesh that several
 * tests share.
 */
using System;
using System.IO;
using System.Reflection;
using IxneBex.GraphicsDX;
using IxneBex.GraphicsDX.MaterialType;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace IxneBex.Tests
{
    public class MeshTests
    {
        /// <summary>
        /// Makes a mesh with exactly as many vertices as the array and one face, writes the array,
        /// and reads it back as T. This passes only if the declaration's layout returns the same
        /// values that were written.
        /// </summary>
        private static void RoundTrip<T>(DeviceDX dev, VertexElement[] elements, T[] vertices) where T : struct
        {
            MeshDX<EmptyMaterial> mesh = new MeshDX<EmptyMaterial>(dev, vertices.Length, 1, elements);
            mesh.SetVertexArray(vertices);
            Assert.Equal(vertices, mesh.GetVertexArray<T>());
        }

        [Fact]
        public void VertexFormatsRoundTripThroughBlankMesh()
        {
            DeviceDX dev = Fixture.Device();
            // Each call checks a different layout: VertexS holds 8 floats, BumpVertexS 14,
            // PositionVertex 3 and VertexT3 9.
            RoundTrip(dev, VertexS.GetVertexElements, new[] { new VertexS(1, 2, 3, 0, 1, 0, 0.5f, 0.25f), new VertexS(4, 5, 6, 1, 0, 0, 1, 0) });
            RoundTrip(dev, BumpVertexS.GetVertexElements, new[] { new BumpVertexS(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14) });
            RoundTrip(dev, PositionVertex.GetVertexElements, new[] { new PositionVertex(1, 2, 3), new PositionVertex(-1, -2, -3) });
            RoundTrip(dev, VertexT3.GetVertexElements, new[] { new VertexT3(1, 2, 3, 4, 5, 6, 7, 8, 9) });
        }

        /// <summary>
        /// Two triangles of the unit square in the plane y = 0, wound so their normals point up.
        /// </summary>
        internal static MeshDX<EmptyMaterial> Square(DeviceDX dev)
        {
            // Normals are written as zero so that ComputeNormal's result can be told apart. The
            // texture coordinates run (0,1), (0,0), (1,1), (1,0).
            MeshDX<EmptyMaterial> mesh = new MeshDX<EmptyMaterial>(dev, 4, 2, VertexS.GetVertexElements);
            mesh.SetVertexArray(new[] { new VertexS(0, 0, 0, 0, 0, 0, 0, 1), new VertexS(0, 0, 1, 0, 0, 0, 0, 0),
                                        new VertexS(1, 0, 0, 0, 0, 0, 1, 1), new VertexS(1, 0, 1, 0, 0, 0, 1, 0) });
            mesh.SetIndexArray(new short[] { 0, 1, 2, 2, 1, 3 });
            return mesh;
        }

        [Fact]
        public void FormatChangesKeepSharedElements()
        {
            DeviceDX dev = Fixture.Device();
            MeshDX<EmptyMaterial> square = Square(dev);
            VertexS[] original = square.GetVertexArray<VertexS>();
            // Cloning into the bump layout must carry over the elements both layouts share,
            // position and texture0, and keep the index buffer unchanged.
            MeshDX<EmptyMaterial> bump = new MeshDX<EmptyMaterial>(dev, square.MyMesh, new VertexDeclaration(dev.device, BumpVertexS.GetVertexElements));
            BumpVertexS[] cloned = bump.GetVertexArray<BumpVertexS>();
            Assert.Equal(original[3].position, cloned[3].position);
            Assert.Equal(original[2].texture0, cloned[2].texture0);
            Assert.Equal(new short[] { 0, 1, 2, 2, 1, 3 }, bump.GetIndexArray<short>());

            // ChangeVertexFormat accepts both a raw element array and a VertexDeclaration. The
            // position-only step drops the texture coordinate, so VertexT3's texture0 comes back
            // as zero.
            bump.ChangeVertexFormat(dev, PositionVertex.GetVertexElements);
            Assert.Equal(original[1].position, bump.GetVertexArray<PositionVertex>()[1].position);
            bump.ChangeVertexFormat(dev, new VertexDeclaration(dev.device, VertexT3.GetVertexElements));
            VertexT3 back = bump.GetVertexArray<VertexT3>()[1];
            Assert.Equal(original[1].position, back.position);
            Assert.Equal(new Vector3(0, 0, 0), back.texture0);
        }

        [Fact]
        public void AttributeBufferKeepsWhatIsWritten()
        {
            MeshDX<EmptyMaterial> square = Square(Fixture.Device());
            // Writes made through the array that the lock returns must persist after unlock. Face
            // 0 keeps its starting attribute of 0, so the second lock reads [0, 1].
            int[] attributes = square.LockAttributeBuffer();
            attributes[1] = 1;
            square.UnlockAttributeBuffer();
            Assert.Equal(new[] { 0, 1 }, square.LockAttributeBuffer());
            square.UnlockAttributeBuffer();
        }

        [Fact]
        public void ComputeNormalWritesFaceNormals()
        {
            MeshDX<EmptyMaterial> square = Square(Fixture.Device());
            // For face 0, 1, 2 the edges from vertex 0 are (0,0,1) and (1,0,0), and their cross
            // product is (0,1,0). Both faces lie in y = 0, so every vertex gets that normal.
            square.ComputeNormal();
            foreach (VertexS v in square.GetVertexArray<VertexS>())
                Assert.Equal(new Vector3(0, 1, 0), v.normal);
        }

        [Fact]
        public void SkyBoxAndQuadHoldTheirVertices()
        {
            DeviceDX dev = Fixture.Device();
            MeshDX<EmptyMaterial> sky = new MeshDX<EmptyMaterial>();
            // With size 5, corner 5 sits at (-5, 5, -5) and its 3D texture coordinate is the same
            // corner scaled to (-1, 1, -1). There are 6 sides of 2 triangles of 3 indices, giving
            // 36; the last six indices form the final side.
            sky.ConvertToSkyBoxT3(dev, 5, new EmptyMaterial());
            VertexT3[] corners = sky.GetVertexArray<VertexT3>();
            Assert.Equal(new Vector3(-5, 5, -5), corners[5].position);
            Assert.Equal(new Vector3(-1, 1, -1), corners[5].texture0);
            short[] indices = sky.GetIndexArray<short>();
            Assert.Equal(36, indices.Length);
            Assert.Equal(new short[] { 3, 2, 7, 2, 6, 7 }, new[] { indices[30], indices[31], indices[32], indices[33], indices[34], indices[35] });

            MeshDX<EmptyMaterial> quad = new MeshDX<EmptyMaterial>();
            // Vertex 3 is the quad's (1, -1, 0) corner with texture coordinate (1, 1). Both
            // triangles share the edge between vertices 1 and 2.
            quad.ConvertToQuad(dev, new EmptyMaterial());
            VertexS[] vert = quad.GetVertexArray<VertexS>();
            Assert.Equal(new Vector3(1, -1, 0), vert[3].position);
            Assert.Equal(new Vector2(1, 1), vert[3].texture0);
            Assert.Equal(new short[] { 0, 1, 2, 1, 3, 2 }, quad.GetIndexArray<short>());
        }

        [Fact]
        public void TerrainFromHeightmap()
        {
            DeviceDX dev = Fixture.Device();
            string file = Path.Combine(Fixture.TempDir(), "height.raw");
            // The nine bytes form a 3x3 heightmap, giving 9 vertices and 2x2 cells of two
            // triangles, so 8 faces. Heights come out at half the byte value: 128 at the centre
            // becomes 64 and 64 at the last corner becomes 32. The grid spans -2 to 2 in x and -3
            // to 3 in z.
            File.WriteAllBytes(file, new byte[] { 0, 0, 0, 0, 128, 0, 0, 0, 64 });
            MeshDX<EmptyMaterial> terrain = new MeshDX<EmptyMaterial>();
            terrain.LoadRawFormatT3(dev, file, 2, 2f, 3f, 0.5f, 3f, 2f, new EmptyMaterial());
            Assert.Equal(9, terrain.VertexCount);
            Assert.Equal(8, terrain.FaceCount);
            VertexT3[] v = terrain.GetVertexArray<VertexT3>();
            Assert.Equal(new Vector3(0, 64, 0), v[4].position);
            Assert.Equal(new Vector3(2, 32, 3), v[8].position);
            Assert.Equal(new Vector3(-2, 0, -3), v[0].position);
            Assert.Equal(new Vector3(2f / 3 * 3, 2f / 3 * 3, 0.25f * 2), v[8].texture0);
            // The indices are 32-bit and row-major with rows of 3, so the first cell's triangles
            // are 0,3,1 and 1,3,4.
            Assert.Equal(new[] { 0, 3, 1, 1, 3, 4 }, terrain.GetIndexArray<int>().SubArray(0, 6));
            foreach (VertexT3 vertex in v)
                Assert.True(vertex.normal.Y > 0);
            // Vertex 0 belongs only to triangle 0,3,1, whose three heights are all 0, so its
            // normal is exactly that flat face's (0,1,0).
            Assert.Equal(new Vector3(0, 1, 0), v[0].normal);
        }

        /// <summary>
        /// Reads the private field numVertices by reflection, so renaming that field makes these
        /// tests fail at run time.
        /// </summary>
        private static int VolumeVertices(StencilShadowMeshDX shadow)
        {
            return (int)typeof(StencilShadowMeshDX).GetField("numVertices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shadow);
        }

        [Fact]
        public void ShadowVolumeHasSixVerticesPerSilhouetteEdge()
        {
            DeviceDX dev = Fixture.Device();
            MeshDX<EmptyMaterial> triangle = new MeshDX<EmptyMaterial>(dev, 3, 1, VertexS.GetVertexElements);
            triangle.SetVertexArray(new[] { new VertexS(0, 0, 0, 0, 0, 0, 0, 0), new VertexS(0, 0, 1, 0, 0, 0, 0, 0), new VertexS(1, 0, 0, 0, 0, 0, 0, 0) });
            triangle.SetIndexArray(new short[] { 0, 1, 2 });
            StencilShadowMeshDX shadow = new StencilShadowMeshDX();
            shadow.SetOriginalMesh(triangle, dev);
            // The triangle's normal is (0,1,0). Light (0,-1,0) makes it cast, and its 3 edges at 6
            // vertices each give 18. Light (0,1,0) faces it and gives 0.
            shadow.UpdateMesh(new Vector3(0, -1, 0));
            Assert.Equal(18, VolumeVertices(shadow));
            shadow.Render(dev);
            Assert.Equal(PositionVertex.Format, dev.device.VertexFormat);
            shadow.UpdateMesh(new Vector3(0, 1, 0));
            Assert.Equal(0, VolumeVertices(shadow));

            MeshDX<EmptyMaterial> square = Square(dev);
            shadow.SetOriginalMesh(square, dev);
            shadow.UpdateMesh(new Vector3(0, -1, 0));
            // The square's shared diagonal appears in both triangles and drops out, leaving its 4
            // outer edges, or 24 vertices.
            Assert.Equal(24, VolumeVertices(shadow));

            // A box has position and normal only; the sides turned away from the light give
            // their four edges each, the far ends pushed by -10 x light.
            MeshDX<EmptyMaterial> box = new MeshDX<EmptyMaterial>();
            box.ConvertToBox(dev, 2, 2, 2, new EmptyMaterial());
            shadow.SetOriginalMesh(box, dev);
            Vector3 light = new Vector3(0, 5, 0);
            shadow.UpdateMesh(light);
            Assert.Equal(120, VolumeVertices(shadow));
            Vector3[] volume = (Vector3[])typeof(StencilShadowMeshDX).GetField("m_pVertices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shadow);
            foreach (Vector3 v in volume.SubArray(0, 120))
            {
                // With light (0,5,0) a far end lies 50 below its corner, at y -49 or -51. Anything
                // below -1 is moved back by 10 x light before it is checked against the corners at
                // ±1.
                Vector3 corner = v.Y < -1 ? v + Vector3.Multiply(light, 10) : v;
                Assert.True(Math.Abs(corner.X) == 1 && Math.Abs(corner.Y) == 1 && Math.Abs(corner.Z) == 1);
            }
            shadow.UpdateMesh(new Vector3(2, 3, 1));
            // Light (2,3,1) turns the -x, -y and -z sides away, so 3 sides of 4 edges at 6
            // vertices each give 72.
            Assert.Equal(72, VolumeVertices(shadow));

            // 1800 faces sharing no vertex keep all their 5400 edges: 32400 volume vertices.
            MeshDX<EmptyMaterial> soup = new MeshDX<EmptyMaterial>(dev, 5400, 1800, VertexS.GetVertexElements);
            short[] own = new short[5400];
            // Each index names its own vertex, so no edge is met again by another face.
            for (short i = 0; i < own.Length; i++)
                own[i] = i;
            soup.SetIndexArray(own);
            shadow.SetOriginalMesh(soup, dev);
            shadow.UpdateMesh(new Vector3(0, 1, 0));
            Assert.Equal(32400, VolumeVertices(shadow));

            // 16-bit indices reach vertex 65535: a face past 32767 casts its shadow too.
            MeshDX<EmptyMaterial> large = new MeshDX<EmptyMaterial>(dev, 40000, 1, VertexS.GetVertexElements);
            // The unchecked casts store 39997 as -25539 (39997 - 65536). A count of 18 is reached
            // only if they are read back as unsigned vertex numbers.
            large.SetIndexArray(new[] { unchecked((short)39997), unchecked((short)39998), unchecked((short)39999) });
            shadow.SetOriginalMesh(large, dev);
            shadow.UpdateMesh(new Vector3(0, 1, 0));
            Assert.Equal(18, VolumeVertices(shadow));
        }

        [Fact]
        public void StencilPassesSetTheirStates()
        {
            DeviceDX dev = Fixture.Device();
            RenderStates rs = dev.device.RenderState;
            StencilShadowMeshDX.SetStencilFront(dev);
            Assert.False(rs.ZBufferWriteEnable);
            Assert.True(rs.StencilEnable);
            Assert.Equal(StencilOperation.Increment, rs.StencilPass);
            Assert.Equal(Blend.One, rs.DestinationBlend);
            StencilShadowMeshDX.SetStencilBack(dev);
            Assert.Equal(Cull.Clockwise, rs.CullMode);
            Assert.Equal(StencilOperation.Decrement, rs.StencilPass);
            StencilShadowMeshDX.SetStencilShadow(dev);
            Assert.Equal(ShadeMode.Flat, rs.ShadeMode);
            Assert.Equal(Cull.CounterClockwise, rs.CullMode);
            Assert.False(rs.ZBufferEnable);
            Assert.True(rs.StencilEnable);
            // A pixel inside one volume holds 1 after the front and back passes and is darkened.
            Assert.Equal(1, rs.ReferenceStencil);
            // Direct3D compares the reference against the stored value, so with 1 and LessEqual
            // the pass draws where the stencil is at least 1. The DestinationColor source blend
            // multiplies the shadow into what is already on screen.
            Assert.Equal(Compare.LessEqual, rs.StencilFunction);
            Assert.Equal(Blend.DestinationColor, rs.SourceBlend);
            Assert.Equal(TextureArgument.TextureColor, dev.device.TextureState[0].AlphaArgument1);
            StencilShadowMeshDX.RecoverSetting(dev);
            Assert.True(rs.ZBufferEnable);
            Assert.False(rs.StencilEnable);
            Assert.False(rs.AlphaBlendEnable);
            // The two-sided mode needs culling off, so that both windings reach the stencil in one
            // pass, with counter-clockwise faces decrementing.
            StencilShadowMeshDX.SetTwoSideStencil(dev);
            Assert.True(rs.TwoSidedStencilMode);
            Assert.Equal(StencilOperation.Decrement, rs.CounterClockwiseStencilPass);
            Assert.Equal(Cull.None, rs.CullMode);
        }
    }

    internal static class ArrayExtensions
    {
        /// <summary>
        /// Copies length elements starting at start into a new array. Array.Copy throws
        /// ArgumentException when start plus length runs past the end of the array.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int start, int length)
        {
            T[] part = new T[length];
            System.Array.Copy(array, start, part, 0, length);
            return part;
        }
    }
}
