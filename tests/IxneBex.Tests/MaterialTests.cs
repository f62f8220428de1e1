/*
 * Checks the three material types built from an ExtendedMaterial: init copies its colors and power
 * and loads a named texture either from a full path or from a name joined to the given directory,
 * and apply sets the device material and texture stages.
 */
using System.Drawing;
using System.IO;
using IxneBex.GraphicsDX;
using IxneBex.GraphicsDX.MaterialType;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace IxneBex.Tests
{
    public class MaterialTests
    {
        /// <summary>
        /// Builds the input every test passes to init, with diffuse (0.2, 0.4, 0.6, 1), white
        /// specular, sharpness 12 and the texture name given, null for none.
        /// </summary>
        internal static ExtendedMaterial Extended(string texture)
        {
            ExtendedMaterial mate = new ExtendedMaterial();
            mate.Material3D.DiffuseColor = new ColorValue(0.2f, 0.4f, 0.6f, 1f);
            mate.Material3D.SpecularColor = new ColorValue(1f, 1f, 1f, 1f);
            mate.Material3D.SpecularSharpness = 12f;
            mate.TextureFilename = texture;
            return mate;
        }

        [Fact]
        public void UntexturedMaterialTakesDiffuseAsAmbientAndApplies()
        {
            DeviceDX dev = Fixture.Device();
            UntexturedMaterial material = new UntexturedMaterial();
            material.init(dev, Extended(null), "");
            // init copies the diffuse color into ambient, and GetPower reads back the specular
            // sharpness 12.
            Assert.Equal(material.Mate.DiffuseColor, material.Mate.AmbientColor);
            Assert.Equal(12f, material.GetPower());
            material.SetDiffuse(Color.FromArgb(255, 0, 128));
            // Colors are compared through ToArgb because Color equality also compares how the
            // color was created, not just its channels.
            Assert.Equal(Color.FromArgb(255, 0, 128).ToArgb(), material.GetDiffuse().ToArgb());
            material.SetEmissive(Color.FromArgb(0, 255, 0));
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), material.GetEmissive().ToArgb());
            material.apply(dev);
            Assert.Equal(material.Mate, dev.device.Material);
        }

        [Fact]
        public void TexturedMaterialLoadsFromPathOrNameAndBindsStageZero()
        {
            DeviceDX dev = Fixture.Device();
            string dir = Fixture.TempDir();
            File.WriteAllText(Path.Combine(dir, "wall.dds"), "texture");
            TexturedMaterial joined = new TexturedMaterial();
            joined.init(dev, Extended("wall.dds"), dir);
            TexturedMaterial alone = new TexturedMaterial();
            // A full path with an empty directory loads the same file as a bare name joined to the
            // directory.
            alone.init(dev, Extended(Path.Combine(dir, "wall.dds")), "");
            Assert.NotNull(alone.Tex);
            joined.apply(dev);
            Assert.Same(joined.Tex, dev.device.GetTexture(0));
            Assert.Equal(joined.Mate, dev.device.Material);
            // A named texture that does not exist makes init throw FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new TexturedMaterial().init(dev, Extended("missing.dds"), dir));
        }

        [Fact]
        public void DoubleTexturedMaterialBindsStageOne()
        {
            DeviceDX dev = Fixture.Device();
            DoubleTexturedMaterial material = new DoubleTexturedMaterial();
            material.init(dev, Extended(null), "");
            material.TexNo2 = new Texture(dev.device, 4, 4, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            material.apply(dev);
            // With no texture named, apply leaves stage 0 empty, and TexNo2, set after init, is
            // bound at stage 1.
            Assert.Null(dev.device.GetTexture(0));
            Assert.Same(material.TexNo2, dev.device.GetTexture(1));
        }
    }
}
