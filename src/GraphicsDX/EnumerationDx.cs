using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// get information about hardware and render format supported
    /// </summary>
    public class EnumerationDx
    {
        ///<summary>
        /// return a list of the supported adapters
        ///</summary>
        public static IEnumerator GetAdapters()
        {
            // Enumerates every adapter Direct3D reports, not only the first.
            return Manager.Adapters.GetEnumerator();
        }

        ///<summary>
        ///Return the caps of the first adapter
        ///</summary>
        public static Caps GetCaps()
        {
            // Always queries adapter 0 with a hardware device, so a software or reference device
            // is never considered here.
            return Manager.GetDeviceCaps(0, DeviceType.Hardware);
        }

        ///<summary>
        ///Return the caps of an adapter number
        ///</summary>
        public static Caps GetCaps(int adapter)
        {
            return Manager.GetDeviceCaps(adapter, DeviceType.Hardware);
        }

        ///<summary>
        ///Return the caps of an adapter number and device type
        ///</summary>
        public static Caps GetCaps(int adapter, DeviceType type)
        {
            return Manager.GetDeviceCaps(adapter, type);
        }

        ///<summary>
        ///Return a list of supported display modes
        ///</summary>
        public static IEnumerator GetDisplayModeList()
        {
            // Only adapter 0's modes are listed, so every CheckDisplayMode overload tests the
            // first adapter only.
            return Manager.Adapters[0].SupportedDisplayModes.GetEnumerator();
        }

        ///<summary>
        ///check if the device supports the surface format
        ///The surface format is used to rendering the texture
        ///</summary>
        public static bool CheckSurfaceSupport(Format formato, ResourceType type, DepthFormat depthFormat)
        {
            // Usage.None tests the format as an ordinary texture or surface resource, not as a
            // render target.
            return CheckFormat(formato, Usage.None, type, depthFormat);
        }

        ///<summary>
        ///check if the device supports the surface format
        ///The surface format is used to rendering the texture
        ///</summary>
        public static bool CheckSurfaceSupport(Format formato, ResourceType type)
        {
            // With no depth format given, this overload passes D16.
            return CheckSurfaceSupport(formato, type, DepthFormat.D16);
        }

        ///<summary>
        ///check if the device supports the target format
        ///The target format is used to render to a texture
        ///</summary>
        public static bool CheckRenderTargetSupport(Format formato, ResourceType type, DepthFormat depthFormat)
        {
            // Usage.RenderTarget is what decides whether the texture can be drawn into, as
            // RenderToTexture does.
            return CheckFormat(formato, Usage.RenderTarget, type, depthFormat);
        }

        ///<summary>
        ///check the format for the usage and the depth format as a depth stencil, both under the
        ///desktop's display format
        ///</summary>
        private static bool CheckFormat(Format formato, Usage usage, ResourceType type, DepthFormat depthFormat)
        {
            Format display = Manager.Adapters[0].CurrentDisplayMode.Format;
            return Manager.CheckDeviceFormat(0, DeviceType.Hardware, display, usage, type, formato)
                && Manager.CheckDeviceFormat(0, DeviceType.Hardware, display, Usage.DepthStencil, ResourceType.Surface, depthFormat);
        }

        ///<summary>
        ///check if the device supports the target format
        ///The target format is used to render to a texture
        ///</summary>
        public static bool CheckRenderTargetSupport(Format formato, ResourceType type)
        {
            // With no depth format given, this overload passes D16.
            return CheckRenderTargetSupport(formato, type, DepthFormat.D16);
        }

        ///<summary>
        ///Check if a particular display monitor mode is supported by device
        ///</summary>
        public static bool CheckDisplayMode(int width, int height)
        {
            // Linear scan that stops at the first mode matching width and height, whatever its
            // format or refresh rate.
            IEnumerator it = GetDisplayModeList();
            while (it.MoveNext())
            {
                if (((DisplayMode)it.Current).Width == width && ((DisplayMode)it.Current).Height == height)
                    return (true);
            }
            // Also reached when the adapter reports no modes at all.
            return (false);
        }

        ///<summary>
        /// check display mode width height and format
        ///</summary>
        /// 
        public static bool CheckDisplayMode(int width, int height, Format format)
        {
            // A match now also needs the same pixel format, so a size found above can still fail
            // here.
            IEnumerator it = GetDisplayModeList();
            while (it.MoveNext())
            {
               
                if (((DisplayMode)it.Current).Width == width && ((DisplayMode)it.Current).Height == height && ((DisplayMode)it.Current).Format == format)
                    return (true);
            }
            return (false);
        }

        ///<summary>
        ///Check if a particular monitor multi sample mode is supported by device
        ///</summary>
        public static bool CheckMultiSample(MultiSampleType sample)
        {
            // Tested against a non-windowed X8R8G8B8 back buffer on adapter 0, so other formats or
            // windowed mode are not covered.
            return Manager.CheckDeviceMultiSampleType(0, DeviceType.Hardware, Format.X8R8G8B8, false, sample);
        }

        ///<summary>
        ///Check if a particular display monitor mode is supported by device
        ///</summary>
        public static bool CheckDisplayMode(int width, int height, Format format, int refreshRate)
        {
            // All four values must match one mode; refresh rate is compared exactly.
            IEnumerator it = GetDisplayModeList();
            while (it.MoveNext())
            {
                if (((DisplayMode)it.Current).Width == width && ((DisplayMode)it.Current).Height == height && ((DisplayMode)it.Current).Format == format && ((DisplayMode)it.Current).RefreshRate == refreshRate)
                    return (true);
            }
            return (false);
        }

        ///<summary>
        ///Check if Fog is supported
        ///</summary>
        public static bool CheckFogSupport(bool tableMode)
        {
            // Table fog and vertex fog are separate capabilities, so a device may support one and
            // not the other.
            if (tableMode)
                return (Manager.GetDeviceCaps(0, DeviceType.Hardware).RasterCaps.SupportsFogTable);
            return (Manager.GetDeviceCaps(0, DeviceType.Hardware).RasterCaps.SupportsFogVertex);
        }

        ///<summary>
        /// check if support point sprite
        ///</summary>
        public static bool CheckPointSpriteSupport()
        {
            // A maximum point size of zero is read as no point sprite support.
            return (Manager.GetDeviceCaps(0, DeviceType.Hardware).MaxPointSize > 0);
        }

        ///<summary>
        /// return the supported vertex shader
        ///</summary>
        public static float ReturnSupportedVertexShader()
        {
            // Major plus minor over ten, e.g. version 2.0 gives 2.0 and version 1.1 gives 1.1; the
            // caps are queried twice.
            return (Manager.GetDeviceCaps(0, DeviceType.Hardware).VertexShaderVersion.Major + Manager.GetDeviceCaps(0, DeviceType.Hardware).VertexShaderVersion.Minor / 10.0f);
        }


        ///<summary>
        /// return the supported pixel shader
        ///</summary>
        public static float ReturnSupportedPixelShader()
        {
            // Same encoding as the vertex shader version, e.g. version 3.0 gives 3.0.
            return (Manager.GetDeviceCaps(0, DeviceType.Hardware).PixelShaderVersion.Major + Manager.GetDeviceCaps(0, DeviceType.Hardware).PixelShaderVersion.Minor / 10.0f);
        }
    }
}
