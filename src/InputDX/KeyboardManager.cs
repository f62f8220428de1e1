using System;
using Microsoft.DirectX.DirectInput;

namespace IxneBex.InputDX
{
    /// <summary>
    /// Manager for keyboard (de)initialization
    /// </summary>
    public class KeyboardManager
    {
        private Device keyboard;
        public Device Keyboard
        {
            get { return keyboard; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle">Window handle</param>
        public KeyboardManager(IntPtr handle)
        {
            //crea il device tastiera
            keyboard = new Device(SystemGuid.Keyboard);
            //seleziona il livello di condivisione
            keyboard.SetCooperativeLevel(handle, (CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive));
             //assegna il formato dati
             keyboard.SetDataFormat(DeviceDataFormat.Keyboard);
            // DirectInput needs the data format and cooperative level set before Acquire.
            // Background with NonExclusive lets the state be read while the window is unfocused
            // and leaves the keyboard usable by other programs.
            keyboard.Acquire();
        }

        /// <summary>
        /// Returns the current keyboard state.
        /// </summary>
        /// <returns>The <see cref="Microsoft.DirectX.DirectInput.KeyboardState"/> </returns>
        public KeyboardState GetState()
        {
            // InputManager reads this once per Update and hands the same snapshot to every
            // binding.
            return keyboard.GetCurrentKeyboardState();
        }

        /// <summary>
        /// Return an array of pressed key
        /// </summary>
        /// <returns><see cref="System.Array"/></returns>
        public Key[] GetPressedKeys()
        {
            return keyboard.GetPressedKeys();
        }

        /// <summary>
        /// Returns name of current device
        /// </summary>
        /// <returns>name of current device</returns>
        public override string ToString()
        {
            return keyboard.DeviceInformation.ProductName;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~KeyboardManager()
        {
            // The device is released only when the garbage collector runs this finalizer, at a
            // time it chooses.
            if (keyboard != null)
            {
                keyboard.Dispose();
            }
        }
    }
}
