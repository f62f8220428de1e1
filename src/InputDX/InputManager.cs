using System;
using Microsoft.DirectX.DirectInput;
using System.Collections.Generic;


namespace IxneBex.InputDX
{
    /// <summary>
    /// Manager for input device (de)initialization and key managing
    /// </summary>
    public class InputManager
    {
        private KeyboardManager keyboardM;
        public KeyboardManager KeyboardM
        {
            get { return keyboardM; }
        }
        private MouseManager mouseM;
        public MouseManager MouseM
        {
            get { return mouseM; }
        }
        private List<JoypadManager> joypadM = new List<JoypadManager>();

        public int JoypadCount
        {
            get { return joypadM.Count; }
        }

        /// <summary>
        /// Returns a joypad manager from the list
        /// </summary>
        /// <param name="index">the index of the joypad to return</param>
        /// <returns>JoypadManager</returns>
        public JoypadManager GetJoypadManager(int index)
        {
            return joypadM[index];
        }

        private List<InputKeyContainer> listOfKey = new List<InputKeyContainer>();
        private List<JoystickState> jStateList = new List<JoystickState>();

        private KeyboardState kState;
        private MouseState mState;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle">Window handle</param>
        public InputManager(IntPtr handle)
        {
            keyboardM = new KeyboardManager(handle);
            mouseM = new MouseManager(handle);
            DeviceList dl = InputUtility.GetDeviceInstances(DeviceClass.GameControl, true);
            foreach (DeviceInstance d in dl)
            {
                joypadM.Add(new JoypadManager(handle,d,5000,-5000,500));
                jStateList.Add(new JoystickState());
            }
        }
        
        /// <summary>
        /// Adds the specified InputKeyContainer and return its index in the internal list
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The index of the key in the internal list</returns>
        public int AddKey(InputKeyContainer key)
        {
            // The returned index shifts when an earlier container is removed, so it holds only
            // until the next RemoveKey.
            listOfKey.Add(key);
            return listOfKey.Count - 1;
        }
        public void RemoveKey(int index)
        {
            listOfKey.RemoveAt(index);
        }
        public void RemoveKey(string item)
        {
            // Only the first container with that name is removed; returning right after Remove
            // ends the loop before the enumerator sees the changed list.
            foreach (InputKeyContainer a in listOfKey)
            {
                if (a.Name == item)
                {
                    listOfKey.Remove(a);
                    return;
                }
            }
        }


        public void RemoveKey(InputKeyContainer key)
        {
            listOfKey.Remove(key);
        }

        public InputKeyContainer GetKey(int index)
        {
            return listOfKey[index];
        }
        /// <summary>
        /// Update all 'internal device state' and update every key status
        /// </summary>
        public void Update()
        {
            kState = keyboardM.GetState();
            mState = mouseM.GetState();
            // Slots are overwritten in place. jStateList only grows in the constructor, so
            // controllers plugged in later are not read.
            for (int i = 0; i < jStateList.Count; i++ )
            {
                jStateList[i] = joypadM[i].GetState();
            }
            for (int i = 0; i < listOfKey.Count; i++)
            {
                listOfKey[i].Update(kState, mState, jStateList);
            }
        }
    }
}
