using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace IxneBex.GraphicsDX
{
    /// <summary>
    /// some utility for switch, nothing very complicated but usefull
    /// </summary>
    public class DirectXShortCut
    {
        /// <summary>
        /// set a directional light and activate lighting
        /// </summary>
        public static void SetDirectionalLight(DeviceDX dev, Vector3 light, bool specularEnable, Color color)
        {
            // Lighting must be on or the light below has no effect.
            dev.device.RenderState.Lighting = true;
            dev.device.RenderState.SpecularEnable = specularEnable;
            dev.device.Lights[0].Type = LightType.Directional;
            // Direction is normalized here, so the caller may pass any non-zero length.
            light.Normalize();
            dev.device.Lights[0].Direction = light;
            // Diffuse and specular share one color; specular is visible only when specularEnable
            // is true.
            dev.device.Lights[0].Diffuse = color;
            dev.device.Lights[0].Specular = color;
            dev.device.Lights[0].Enabled = true;
            // Sends the settings to the device; set all properties before this call.
            dev.device.Lights[0].Update();
        }
    }
}
