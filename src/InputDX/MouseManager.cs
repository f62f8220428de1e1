using System;
using Microsoft.DirectX.DirectInput;

namespace IxneBex.InputDX
{
    /// <summary>
    /// Manager for mouse (de)initialization
    /// </summary>
    public class MouseManager
    {
        private Device mouse;
        public Device Mouse { get { return mouse; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle">Window handle</param>
        public MouseManager(IntPtr handle)
        {
            //crea il device mouse
            mouse = new Device(SystemGuid.Mouse);
            //seleziona il livello di condivisione
            mouse.SetCooperativeLevel(handle, (CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive));
            //assegna il formato dati
            mouse.SetDataFormat(DeviceDataFormat.Mouse);
            // Same setup as the keyboard: format and cooperative level come before Acquire, and
            // input is read in the background and shared.
            mouse.Acquire();
        }

        /// <summary>
        /// Returns the current mouse state.
        /// </summary>
        /// <returns>The <see cref="Microsoft.DirectX.DirectInput.Device.CurrentMouseState"/> reference.</returns>
        public MouseState GetState()
        {
            // With the mouse data format, X, Y and Z are motion since the previous read, so
            // MouseAxisKey compares per-frame movement.
            return mouse.CurrentMouseState;
        }

        /// <summary>
        /// Returns the name of the device
        /// </summary>
        /// <returns>device name</returns>
        public override string ToString()
        {
            return mouse.DeviceInformation.ProductName;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MouseManager()
        {
            // Released only when the finalizer runs.
            if (mouse != null)
            {
                mouse.Dispose();
            }
        }
    }
}
