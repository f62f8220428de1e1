using System;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;

namespace IxneBex.InputDX
{
    /// <summary>
    /// Manager for joypad (de)initialization
    /// </summary>
    public class JoypadManager
    {
        private Device joypad;
        public Device Joypad
        {
            get { return joypad; }
        }

        /// <summary>
        /// Constructor, cosntructs the first joypad (if it exist)
        /// </summary>
        /// <param name="handle">Window handle</param>
        public JoypadManager(IntPtr handle)
        {
            // Uses the first attached game controller and throws DirectXException when none is
            // attached.
            DeviceList dl = GetJoystickList();
            if (dl.Count == 0)
                throw new DirectXException("joypad not found");
            dl.MoveNext();
          CreateDevice(handle,(DeviceInstance)dl.Current,-5000,5000,500);
        }
        public JoypadManager(IntPtr handle, DeviceInstance istance)
        {
            CreateDevice(handle, istance, -5000, 5000, 500);
        }
        public JoypadManager(IntPtr handle, DeviceInstance istance,int maxRange,int minRange,int deathZone)
        {
            CreateDevice(handle, istance, minRange, maxRange, deathZone);
        }
        private void CreateDevice(IntPtr handle, DeviceInstance istance, int minimumAxis, int maximumAxis, int deathZone)
        {
            //crea il device joypad
            joypad = new Device(istance.InstanceGuid);
            //assegna il formato dati
            joypad.SetDataFormat(DeviceDataFormat.Joystick);
            //seleziona il livello di condivisione
            joypad.SetCooperativeLevel(handle, (CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive));
            //assegnazioni degli assi
            joypad.Acquire();
             // The low two ObjectId bits are DirectInput's relative and absolute axis type flags,
             // so only axes get a range. Every axis then reports values from minimumAxis to
             // maximumAxis, e.g. centre near 0 for -5000 to 5000.
             foreach (DeviceObjectInstance d in joypad.Objects)
             {
                 //sto cercando un asse?
                 if ((d.ObjectId &0x3) != 0)
                 {
                     joypad.Properties.SetRange(
                       ParameterHow.ById,
                       d.ObjectId,
                       new InputRange(minimumAxis, maximumAxis));
                 }
             }
             joypad.Properties.DeadZone = deathZone;
        }

        /// <summary>
        /// Returns the list of connected joypad
        /// </summary>
        /// <returns>DeviceList</returns>
        public static DeviceList GetJoystickList()
        {
            // AttachedOnly skips controllers that are installed but not plugged in.
            return Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly);
        }

        /// <summary>
        /// Returns the current joypad state.
        /// </summary>
        /// <returns>The <see cref="Microsoft.DirectX.DirectInput.JoystickState"/>.</returns>
        public JoystickState GetState()
        {
            // Axis values here are in the range set in CreateDevice. A device that needs polling
            // changes its state only when polled.
            joypad.Poll();
            return joypad.CurrentJoystickState;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~JoypadManager()
        {
            if (joypad != null)
            {
                // Released only when the finalizer runs.
                joypad.Dispose();
            }
        }

        /// <summary>
        /// Returns the name of the device
        /// </summary>
        /// <returns>device name</returns>
        public override string ToString()
        {
            return joypad.DeviceInformation.ProductName;
        }
    }
}
