/*
 * Fixed-function materials that bind textures to device texture stages rather than going through
 * an effect. TexturedMaterial loads one texture in init on top of the base setup, and apply puts
 * it on stage 0 and sets the device material. DoubleTexturedMaterial adds a second texture on
 * stage 1, supplied through its TexNo2 property.
 */
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX.MaterialType
{
    public class TexturedMaterial : UntexturedMaterial
    {
        private Texture tex;
        public Texture Tex
        {
            get { return tex; }
            set { tex = value; }
        }

        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
            if (mate.TextureFilename == null)
                return;
            if (texturePath == "")
                tex = TextureUtility.CreateTexture2D(dev, mate.TextureFilename);
            else
                tex = TextureUtility.CreateTexture2D(dev, texturePath + "\\" + mate.TextureFilename);
        }

        public override void apply(DeviceDX dev)
        {
            // Stage 0 gets null when no texture was loaded, which leaves that stage untextured.
            dev.device.SetTexture(0, tex);
            dev.device.Material = mate;
        }
        public override void dispose()
        {
            if (tex != null)
                tex.Dispose();
        }
    }
    public class DoubleTexturedMaterial : TexturedMaterial
    {
        private Texture texNo2 = null;
        public Texture TexNo2
        {
            get { return texNo2; }
            set { texNo2 = value; }
        }

        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {
            base.init(dev, mate, texturePath);
        }
        /// <summary>
        /// Runs the base first so that stage 0 and the material are set, then binds TexNo2 to stage
        /// 1, or null if it was never assigned.
        /// </summary>
        public override void apply(DeviceDX dev)
        {
            base.apply(dev);
            dev.device.SetTexture(1, texNo2);
        }
        public override void dispose()
        {
            base.dispose();
            if (texNo2 != null)
                texNo2.Dispose();
        }
    }
}
