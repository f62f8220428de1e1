/*
 * Lists the DirectInput devices of a class, either only those attached or every installed device.
 */
using Microsoft.DirectX.DirectInput;

namespace IxneBex.InputDX
{
    public class InputUtility
    {
        public static DeviceList GetDeviceInstances(DeviceClass type, bool attachedOnly)
        {
            if (attachedOnly)
                return Manager.GetDevices(type, EnumDevicesFlags.AttachedOnly);
            else
                return Manager.GetDevices(type, EnumDevicesFlags.AllDevices);
        }
    }
}
