/*
 * Combines several input bindings into one named action and tracks its press state across frames.
 * Update ORs every binding's result and moves KeyState through None, Pressed, Down and Up, so
 * callers can tell a fresh press or release from a held or idle key.
 */
using Microsoft.DirectX.DirectInput;
using System.Collections.Generic;


namespace IxneBex.InputDX
{
    /// <summary>
    /// Is the element that accumulate key and manage the final state of the relationship
    /// </summary>
    public class InputKeyContainer
    {
        private string name;
        public KeyState KeyState
        {
            get { return stateOfKey; }
        }
        public string Name
        {
            get { return name; }
        }

        public int KeyCount
        {
            get{return keyList.Count;}
        }

        private List<InputKey> keyList = new List<InputKey>();
        private bool state = false;
        private KeyState stateOfKey = KeyState.None;

        public InputKeyContainer(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void AddKey(InputKey key)
        {
            keyList.Add(key);
        }

        public void RemoveKey(InputKey key)
        {
            keyList.Remove(key);
        }
        public void RemoveKey(int index)
        {
            keyList.RemoveAt(index);
        }
        public void Clear()
        {
            keyList.Clear();
        }

        /// <summary>
        /// Uses |= rather than a short-circuit, so every binding updates even after one is active;
        /// this keeps values such as a mouse axis reading current.
        /// </summary>
        internal void Update(KeyboardState keyboard, MouseState mouse, List<JoystickState> joyList)
        {
            state = false;
            for (int i = 0; i < keyList.Count;i++ )
                state |= keyList[i].Update(keyboard, mouse, joyList);
            // Pressed and Up each last one call: held for three calls and then released for two
            // gives Pressed, Down, Down, Up, None. With no bindings the state stays None.
            if (state)
            {
                if (stateOfKey == KeyState.None | stateOfKey == KeyState.Up)
                {
                    stateOfKey = KeyState.Pressed;
                }
                else
                {
                    stateOfKey = KeyState.Down;
                }
            }
            else
            {
                if (stateOfKey == KeyState.None | stateOfKey == KeyState.Up)
                {
                    stateOfKey = KeyState.None;
                }
                else
                {
                    stateOfKey = KeyState.Up;
                }
            }
        }
    }
}
