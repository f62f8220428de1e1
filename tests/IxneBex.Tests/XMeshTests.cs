/*
 * Writes small text .x files and checks meshes built from them or generated in code: vertex and
 * face counts, one material per subset read from the file, drawing, conversion to the bump vertex
 * layout, box and sphere shapes, ray picking in model space and from screen points, and
 * progressive face counts. Quads in the written file load as two triangles each, so face counts
 * are double the quad count.
 */
using System;
using System.IO;
using System.Text;
using IxneBex.GraphicsDX;
using IxneBex.GraphicsDX.MaterialType;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace IxneBex.Tests
{
    public class XMeshTests
    {
        /// <summary>
        /// Writes a text .x file: a strip of unit quads in the plane z = 0, the first half in a
        /// red subset, the rest in a green one textured with stone.png.
        /// </summary>
        internal static string WriteXFile(string dir, int quads)
        {
            StringBuilder x = new StringBuilder("xof 0303txt 0032\ntemplate Vector {\n <3d82ab5e-62da-11cf-ab39-0020af71e433>\n FLOAT x;\n FLOAT y;\n FLOAT z;\n}\nFrame Root {\n Mesh Strip {\n");
            // Each column i from 0 to quads has a bottom vertex (i, 0) and a top one (i, 1), so 2
            // quads give 6 vertices, numbered bottom then top per column.
            x.AppendFormat("  {0};\n", 2 * (quads + 1));
            for (int i = 0; i <= quads; i++)
                x.AppendFormat("  {0}.0;0.0;0.0;,\n  {0}.0;1.0;0.0;{1}\n", i, i == quads ? ";" : ",");
            x.AppendFormat("  {0};\n", quads);
            // Quad i runs bottom-left, top-left, top-right, bottom-right, so quad 0 is 0, 1, 3, 2;
            // the last entry of each list ends with a semicolon, the others with a comma.
            for (int i = 0; i < quads; i++)
                x.AppendFormat("  4;{0},{1},{2},{3};{4}\n", 2 * i, 2 * i + 1, 2 * i + 3, 2 * i + 2, i == quads - 1 ? ";" : ",");
            x.AppendFormat("  MeshTextureCoords {{\n   {0};\n", 2 * (quads + 1));
            // u goes from 0 to 1 across the strip and v is 1 at the bottom and 0 at the top;
            // invariant culture keeps the decimal point a period.
            for (int i = 0; i <= quads; i++)
                x.AppendFormat("   {0};1.0;,\n   {0};0.0;,\n", ((float)i / quads).ToString(System.Globalization.CultureInfo.InvariantCulture));
            x.AppendFormat("  }}\n  MeshMaterialList {{\n   2;\n   {0};\n", quads);
            // Quads below quads / 2 take material 0 and the rest material 1, so 2 quads give 0, 1
            // and 8 quads give four of each.
            for (int i = 0; i < quads; i++)
                x.AppendFormat("   {0}{1}\n", i < quads / 2 ? 0 : 1, i == quads - 1 ? ";;" : ",");
            x.Append("   Material Red {\n    1.0;0.0;0.0;1.0;;\n    5.0;\n    1.0;1.0;1.0;;\n    0.0;0.0;0.0;;\n   }\n");
            x.Append("   Material {\n    0.0;1.0;0.0;1.0;;\n    8.0;\n    0.5;0.5;0.5;;\n    0.2;0.2;0.2;;\n    TextureFilename {\n     \"stone.png\";\n    }\n   }\n  }\n }\n}\n");
            string file = Path.Combine(dir, "strip.x");
            File.WriteAllText(file, x.ToString());
            // stone.png is written beside the .x file so textured materials find it in dir.
            File.WriteAllText(Path.Combine(dir, "stone.png"), "texture");
            return file;
        }

        [Fact]
        public void MeshFromFileHasItsGeometryAndOneMaterialPerSubset()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            string file = WriteXFile(dir, 2);
            MeshDX<UntexturedMaterial> plain = new MeshDX<UntexturedMaterial>(dev, file, dir);
            Assert.Equal(6, plain.VertexCount);
            Assert.Equal(4, plain.FaceCount);
            // Vertex 5 is the top of column 2.
            Assert.Equal(new Vector3(2, 1, 0), plain.GetVertexArray<VertexS>()[5].position);
            // Each quad's two triangles keep its subset, giving 0, 0, 1, 1.
            Assert.Equal(new[] { 0, 0, 1, 1 }, plain.LockAttributeBuffer());
            plain.UnlockAttributeBuffer();
            Assert.Equal(2, plain.numMaterial);
            Assert.Equal(Color(1, 0, 0), plain.GetMaterial(0).GetDiffuse());
            // The untextured green material reports its diffuse as ambient, and its power 8 comes
            // from the file.
            Assert.Equal(Color(0, 1, 0), plain.GetMaterial(1).GetAmbient());
            Assert.Equal(8f, plain.GetMaterial(1).GetPower());

            MeshDX<TexturedMaterial> textured = new MeshDX<TexturedMaterial>(dev, file, dir);
            // The red material names no texture so Tex is null; the green one loads stone.png from
            // dir.
            Assert.Null(textured.GetMaterial(0).Tex);
            Assert.NotNull(textured.GetMaterial(1).Tex);
            textured.Draw(dev);
            // After a full Draw, stage 0 holds subset 1's texture, and Draw with index 0 leaves
            // material 0 set on the device.
            Assert.Same(textured.GetMaterial(1).Tex, dev.device.GetTexture(0));
            textured.Draw(dev, 0);
            Assert.Equal(textured.GetMaterial(0).Mate, dev.device.Material);
            textured.DrawMesh();
            // The DrawMesh calls carry no checks; they pass as long as they do not throw.
            textured.DrawMesh(1);
        }

        /// <summary>
        /// Maps each 0 or 1 channel to 0 or 255 with full alpha, so Color(1, 0, 0) is opaque red.
        /// </summary>
        private static System.Drawing.Color Color(int r, int g, int b)
        {
            return System.Drawing.Color.FromArgb(r * 255, g * 255, b * 255);
        }

        [Fact]
        public void MeshFromFileFailsWithoutAMesh()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            string empty = Path.Combine(dir, "empty.x");
            File.WriteAllText(empty, "xof 0303txt 0032\nFrame Root {\n}\n");
            // A file with a frame but no mesh throws InvalidDataException, while a missing file
            // throws FileNotFoundException.
            Assert.Throws<InvalidDataException>(() => new MeshDX<EmptyMaterial>(dev, empty, dir));
            Assert.Throws<FileNotFoundException>(() => new MeshDX<EmptyMaterial>(dev, Path.Combine(dir, "missing.x"), dir));
        }

        [Fact]
        public void BumpFormatKeepsPositionsAndFollowsTheTexture()
        {
            DeviceDX dev = Fixture.Device();
            MeshDX<EmptyMaterial> square = MeshTests.Square(dev);
            VertexS[] before = square.GetVertexArray<VertexS>();
            square.ConvertToBumpFormat(dev);
            BumpVertexS[] after = square.GetVertexArray<BumpVertexS>();
            for (int i = 0; i < after.Length; i++)
            {
                // Conversion keeps each vertex's position and texture coordinate and gives every
                // vertex of this square tangent +X, binormal -Z and normal +Y.
                Assert.Equal(before[i].position, after[i].position);
                Assert.Equal(before[i].texture0, after[i].texture0);
                Assert.Equal(new Vector3(1, 0, 0), after[i].tangent);
                Assert.Equal(new Vector3(0, 0, -1), after[i].binormal);
                Assert.Equal(new Vector3(0, 1, 0), after[i].normal);
            }
        }

        /// <summary>
        /// The box and sphere vertices are read as this position-then-normal layout.
        /// </summary>
        private struct PositionNormal
        {
            public Vector3 position, normal;
        }

        [Fact]
        public void BoxAndSphereHaveTheAskedSize()
        {
            DeviceDX dev = Fixture.Device();
            UntexturedMaterial material = new UntexturedMaterial();
            MeshDX<UntexturedMaterial> box = new MeshDX<UntexturedMaterial>();
            // Sizes 2, 4 and 6 give half extents 1, 2 and 3; every vertex must lie within them, on
            // at least one side, with a normal pointing away from the center.
            box.ConvertToBox(dev, 2, 4, 6, material);
            Assert.Same(material, box.GetMaterial(0));
            // Six sides of two triangles each give 12 faces.
            Assert.Equal(12, box.FaceCount);
            foreach (PositionNormal v in box.GetVertexArray<PositionNormal>())
            {
                Vector3 p = v.position;
                Assert.True(Math.Abs(p.X) <= 1 && Math.Abs(p.Y) <= 2 && Math.Abs(p.Z) <= 3);
                Assert.True(Math.Abs(p.X) == 1 || Math.Abs(p.Y) == 2 || Math.Abs(p.Z) == 3);
                Assert.True(Vector3.Dot(v.normal, p) > 0);
            }

            MeshDX<UntexturedMaterial> sphere = new MeshDX<UntexturedMaterial>();
            sphere.ConvertToSphere(dev, 1.5f, 8, 6, material);
            Assert.Equal(1, sphere.numMaterial);
            // Six stacks leave 5 rings of 8 slices between the two poles: 2 + 40 = 42 vertices,
            // all 1.5 from the center.
            Assert.Equal(2 + 5 * 8, sphere.VertexCount);
            foreach (PositionNormal v in sphere.GetVertexArray<PositionNormal>())
                Assert.Equal(1.5f, v.position.Length(), 4);
        }

        [Fact]
        public void PickingHitsThroughTheMeshOnly()
        {
            DeviceDX dev = Fixture.Device();
            MeshDX<EmptyMaterial> box = new MeshDX<EmptyMaterial>();
            box.ConvertToBox(dev, 2, 2, 2, new EmptyMaterial());
            Assert.True(box.Intersect(new Vector3(0, 0, -5), new Vector3(0, 0, 1)));
            // The box spans -1 to 1 on each axis, so a ray along +Z from x 0 hits it and one from
            // x 3 misses.
            Assert.False(box.Intersect(new Vector3(3, 0, -5), new Vector3(0, 0, 1)));

            Matrix view = Matrix.LookAtLH(new Vector3(0, 0, -5), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            Matrix projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, 4f / 3, 1f, 100f);
            Viewport viewport = new Viewport();
            viewport.Width = 640;
            viewport.Height = 480;
            // MaxZ is set to 1 so the viewport has a depth range of 0 to 1 for turning screen
            // points into rays.
            viewport.MaxZ = 1;
            // The camera sits at z -5 facing the origin; the center pixel (320, 240) of the 640 by
            // 480 viewport casts a ray through the box, and the corner pixel (0, 0) passes beside
            // it.
            Assert.True(box.Intersect(320, 240, Matrix.Identity, view, projection, viewport));
            Assert.False(box.Intersect(0, 0, Matrix.Identity, view, projection, viewport));
        }

        [Fact]
        public void ProgressiveMeshHoldsItsFaceCount()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            ProgressiveDX<UntexturedMaterial> mesh = new ProgressiveDX<UntexturedMaterial>(dev, WriteXFile(dir, 8), dir);
            // Eight quads load as 16 triangles over 18 vertices.
            Assert.Equal(16, mesh.FaceCount);
            Assert.Equal(16, mesh.MyMesh.NumberFaces);
            Assert.Equal(18, mesh.VertexCount);
            Assert.Equal(2, mesh.numMaterial);
            mesh.FaceCount = 12;
            Assert.Equal(12, mesh.MyMesh.NumberFaces);
            // Asking for 12 faces gave 12, but asking for 4 leaves 10, so a request below what
            // this mesh reaches is not met exactly.
            mesh.FaceCount = 4;
            Assert.Equal(10, mesh.MyMesh.NumberFaces);
            mesh.FaceCount = 40;
            // A request above the full count stops at 16.
            Assert.Equal(16, mesh.MyMesh.NumberFaces);
            mesh.FaceCount = 11;
            mesh.VertexCount = 12;
            mesh.Reset();
            mesh.Recover();
            // After lowering faces and vertices, Reset and then Recover bring back all 16 faces
            // and 18 vertices.
            Assert.Equal(16, mesh.MyMesh.NumberFaces);
            Assert.Equal(18, mesh.VertexCount);
            mesh.ChangeVertexFormat(dev.device, BumpVertexS.GetVertexElements);
            // Changing to the bump layout keeps vertex 17, the top of column 8, at (8, 1, 0) and
            // keeps all 16 faces.
            Assert.Equal(new Vector3(8, 1, 0), mesh.GetVertexArray<BumpVertexS>()[17].position);
            Assert.Equal(16, mesh.MyMesh.NumberFaces);
        }
    }
}
