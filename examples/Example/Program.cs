using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using IxneBex.GraphicsDX;
using IxneBex.GraphicsDX.MaterialType;
using IxneBex.InputDX;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxneBex.Example
{
    /// <summary>
    /// Draws a lit box through a trackball camera until the window is closed. Drag with the left
    /// button to turn the camera; hold S or the middle button while moving to zoom.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Form form = new Form();
            form.Text = "IxneBex example";
            form.ClientSize = new Size(640, 480);
            form.Show();

            DeviceDX dev = new DeviceDX(form);
            UntexturedMaterial material = new UntexturedMaterial();
            material.SetDiffuse(Color.Orange);
            material.SetAmbient(Color.Orange);
            MeshDX<UntexturedMaterial> box = new MeshDX<UntexturedMaterial>();
            box.ConvertToBox(dev, 2f, 2f, 2f, material);
            DirectXShortCut.SetDirectionalLight(dev, new Vector3(1f, -1f, 1f), false, Color.White);
            dev.device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, 4f / 3, 1f, 100f);
            CameraTrackBall camera = new CameraTrackBall(new InputManager(form.Handle));
            TimerUtility timer = new TimerUtility();

            float elapsed = 0f;
            int frames = 0;
            while (form.Created)
            {
                elapsed += timer.GetTimeIntervall();
                frames++;
                camera.Update();
                dev.device.Transform.View = camera.GetMatrix();
                dev.device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, Color.Black, 1f, 0);
                dev.device.BeginScene();
                box.Draw(dev);
                dev.device.EndScene();
                dev.device.Present();
                if (elapsed >= 1f)
                {
                    Console.WriteLine("frame time {0:F4} s, x angle {1:F2}, y angle {2:F2}, scale {3:F2}",
                        elapsed / frames, camera.XAngle, camera.YAngle, camera.Scale);
                    elapsed = 0f;
                    frames = 0;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
