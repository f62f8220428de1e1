using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX.MaterialType
{
    /// <summary>
    /// Base Class for materials. Every concret material class have 3 base function
    /// init, then apply, then dispose
    /// </summary>
    public abstract class MaterialContainer
    {
        /// <summary>
        /// Init function. Have the ExtendedMaterial of DirectX mesh and texturePath
        /// string for searching texture
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="mate"></param>
        /// <param name="texturePath"></param>
        public abstract void init(DeviceDX dev, ExtendedMaterial mate, String texturePath);
        /// <summary>
        /// Apply function. It seted all steat
        /// </summary>
        /// <param name="dev"></param>
        public abstract void apply(DeviceDX dev);
        /// <summary>
        /// Destroy all resource in this material
        /// </summary>
        public abstract void dispose();
    }
    /// <summary>
    /// An empty material
    /// </summary>
    public class EmptyMaterial : MaterialContainer
    {

        public override void init(DeviceDX dev, ExtendedMaterial mate, string texturePath)
        {

        }
        public override void apply(DeviceDX dev)
        {

        }
        public override void dispose()
        {

        }
    }
}
