using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// wrapper of the Direct3D device that every GraphicsDX class draws with
    /// </summary>
    public class DeviceDX
    {
        /// <summary>
        /// the Direct3D device
        /// </summary>
        public Device device;

        /// <summary>
        /// constructor: a windowed device for the window, with a depth buffer that has a stencil
        /// for the stencil shadows
        /// </summary>
        public DeviceDX(Control window)
        {
            PresentParameters presentParams = new PresentParameters();
            presentParams.Windowed = true;
            presentParams.SwapEffect = SwapEffect.Discard;
            presentParams.EnableAutoDepthStencil = true;
            presentParams.AutoDepthStencilFormat = DepthFormat.D24S8;
            device = new Device(0, DeviceType.Hardware, window, CreateFlags.SoftwareVertexProcessing, presentParams);
        }
    }
}
