using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    ///<summary>
    ///utility class to render to texture
    ///</summary>
    public class RenderToTexture
    {
        /// <summary>
        /// Created in the Default pool, so it must be released by Reset and rebuilt by Restore
        /// around a device reset.
        /// </summary>
        private Texture target;                 //my target texture
        /// <summary>
        /// Level 0 of the target; it is what BeginScene draws into.
        /// </summary>
        private Surface surface;                //surface of the texture
        private RenderToSurface renderToSurf;   //my RenderToSurface
        /// <summary>
        /// Covers the whole texture, so Restore can take the size back from it.
        /// </summary>
        private Viewport viewport;              //my viewport
        /// <summary>
        /// Format, depth flag and depth format are kept only so Restore can rebuild identical
        /// surfaces.
        /// </summary>
        private Format targetFormat;            //target render format
        private bool useDepth;                  //if use the depth
        private DepthFormat depthFormat;        //format of depth/stencil buffer

        ///<summary>
        /// accessor for the target surface
        ///</summary>
        public Texture Target { get { return (target); } }

        ///<summary>
        /// accessor for the render to surface
        ///</summary>
        public RenderToSurface RenderToSurf { get { return (renderToSurf); } }

        ///<summary>
        /// constructor
        ///</summary>
        public RenderToTexture(DeviceDX dev, int width, int height, Format format, bool useDepth, DepthFormat depthFormat)
        {
            this.useDepth = useDepth;
            this.depthFormat = depthFormat;
            targetFormat = format;
            viewport = new Viewport();
            // MinZ stays 0, so the full 0 to 1 depth range is used.
            viewport.MaxZ = 1.0f;                               //viewport inside the z buffer
            viewport.Width = width;                             //viewport = to the size of the texture
            viewport.Height = height;
            CreateSurfaces(dev, width, height, format, useDepth, depthFormat);
        }
        private void CreateSurfaces(DeviceDX dev, int width, int height, Format format, bool useDepth, DepthFormat depthFormat)
        {
            // One mip level only, since just level 0 is rendered into.
            target = new Texture(dev.device, width, height, 1, Usage.RenderTarget, format, Pool.Default);
            surface = target.GetSurfaceLevel(0);
            // Must use the same size and format as the texture or the surface will not match.
            renderToSurf = new RenderToSurface(dev.device, width, height, format, useDepth, depthFormat);
        }

        ///<summary>
        ///to init the rendering ( each pass )
        ///</summary>
        public void Begin()
        {
            // Everything drawn until End goes into the texture instead of the back buffer.
            renderToSurf.BeginScene(surface, viewport);
        }
        ///<summary>
        /// to finish the rendering (each pass)
        ///</summary>
        public void End()
        {
            // Filter.None: no mip levels to generate with only one level.
            renderToSurf.EndScene(Filter.None);
        }
        ///<summary>
        ///to restore the default target before use of widnows
        /// Caution: Direct access to the dispose call not directX
        ///</summary>
        public void Reset()
        {
            // Releases the Default pool objects; call before the device is reset and follow with
            // Restore.
            renderToSurf.Dispose();
            surface.Dispose();
            target.Dispose();
        }

        ///<summary>
        ///restore this rendering in the default surface after a suspend:
        ///</summary>
        public void Restore(DeviceDX dev)
        {
            // Rebuilds with the size kept in the viewport and the stored formats, so the result
            // matches the original.
            CreateSurfaces(dev, viewport.Width, viewport.Height, targetFormat, useDepth, depthFormat);
        }
    }
} 
