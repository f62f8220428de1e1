/*
 * Supplies shared test helpers: a form whose protected key and mouse handlers a test calls
 * directly, so input reaches any listener without a real device, a DeviceDX built on a new blank
 * form, and a newly created directory under the system temp path on each call.
 */
using System.IO;
using System.Windows.Forms;
using IxneBex.GraphicsDX;

namespace IxneBex.Tests
{
    /// <summary>
    /// A window whose key and mouse events a test raises.
    /// </summary>
    internal class TestForm : Form
    {
        public void Key(Keys key, bool down)
        {
            if (down)
                OnKeyDown(new KeyEventArgs(key));
            else
                OnKeyUp(new KeyEventArgs(key));
        }

        public void MoveMouse(int x, int y)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        /// <summary>
        /// Button events carry a click count of one at position 0, 0; pointer coordinates come only
        /// from MoveMouse calls.
        /// </summary>
        public void Button(MouseButtons button, bool down)
        {
            if (down)
                OnMouseDown(new MouseEventArgs(button, 1, 0, 0, 0));
            else
                OnMouseUp(new MouseEventArgs(button, 1, 0, 0, 0));
        }

        public void Wheel(int delta)
        {
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
        }
    }

    internal static class Fixture
    {
        public static DeviceDX Device()
        {
            return new DeviceDX(new Form());
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
