using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// utility to load textures
    /// </summary>
    public class TextureUtility
    {
        /// <summary>
        /// load a 2D texture from a file; a missing file throws
        /// </summary>
        public static Texture CreateTexture2D(DeviceDX dev, string path)
        {
            return TextureLoader.FromFile(dev.device, path);
        }
    }
}
