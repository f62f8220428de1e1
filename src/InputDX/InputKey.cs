/*
 * Single input bindings that each report whether they are active, given one snapshot of keyboard,
 * mouse and joystick states. InputKeyContainer calls Update on each binding once per frame with
 * the same snapshot. Each subclass reads only its own device: a keyboard key, a mouse button, a
 * mouse axis compared against a threshold, or a joypad button chosen by index into the joystick
 * list.
 */
using System;
using Microsoft.DirectX.DirectInput;
using System.Collections.Generic;

namespace IxneBex.InputDX
{
    public abstract class InputKey
    {
        internal abstract bool Update(KeyboardState keyboard, MouseState mouse,List<JoystickState> joyList);
        /// <summary>
        /// Greater tests a &gt; b and any other mode tests a &lt; b, so a value equal to b is never
        /// active. For example, Greater with b = 0 is true for 3 and false for 0.
        /// </summary>
        protected bool Compare(int a, int b, Comparer compareMode)
        {
            if(compareMode==Comparer.Greater)
                return a > b;
            else
                return a < b;
        }
    }

    public class KeyboardInputKey:InputKey
    {
        private Key keyAssociation;
        public KeyboardInputKey(Key key)
        {
            keyAssociation = key;
        }
        internal override bool Update(KeyboardState keyboard, MouseState mouse, List<JoystickState> joyList)
        {
            return keyboard[keyAssociation];
        }
    }

    public class MouseButtonKey : InputKey
    {
        private int buttonNumber;
        public int  ButtonNumber
        {
	        get { return buttonNumber;}
        }

        public MouseButtonKey(int buttonNumber)
        {
            this.buttonNumber = buttonNumber;
        }
        internal override bool Update(KeyboardState keyboard, MouseState mouse, List<JoystickState> joyList)
        {
            // The mouse state gives one byte per button, and any nonzero byte counts as pressed. A
            // button number past the end of that array throws.
            return mouse.GetMouseButtons()[buttonNumber] > 0;
        }
    }
    public class MouseAxisKey:InputKey
    {
        private MouseAxis axis;
        public MouseAxis Axis
        {
	        get { return axis;}
        }
        private Comparer compareMode;
        public Comparer CompareMode
        {
	        get { return compareMode;}
        }
        private int compareValue;
        public int CompareValue
        {
	        get { return compareValue;}
        }
        private int lastValue;
        public int AxisValue
        {
            get{return lastValue;}
        }

        public MouseAxisKey(MouseAxis axis, Comparer compareType, int compareValue)
        {
            this.axis = axis;
            this.compareMode = compareType;
            this.compareValue = compareValue;
        }
        /// <summary>
        /// Stores the axis reading in lastValue, which AxisValue reads back, then compares it; Z is
        /// the wheel. An axis outside X, Y and Z returns false and leaves lastValue unchanged.
        /// </summary>
        internal override bool Update(KeyboardState keyboard, MouseState mouse, List<JoystickState> joyList)
        {
            switch(axis)
            {
                case MouseAxis.X:
                    lastValue = mouse.X;
                    return Compare(mouse.X,compareValue,compareMode);
                case MouseAxis.Y:
                    lastValue = mouse.Y;
                    return Compare(mouse.Y, compareValue, compareMode);
                case MouseAxis.Z:
                    lastValue = mouse.Z;
                    return Compare(mouse.Z, compareValue, compareMode);
            }
            return false;
        }   
    }

    public class JoypadButtonKey : InputKey
    {
        private int buttonNumber;
        public int ButtonNumber
        {
            get { return buttonNumber;}
        }
        private int joyNumber;
        public int JoyNumber
        {
            get { return joyNumber; }
            set { joyNumber = value; }
        }

        public JoypadButtonKey(int buttonNumber,int joyNumber)
        {
            this.buttonNumber = buttonNumber;
            this.joyNumber = joyNumber;
        }
        internal override bool Update(KeyboardState keyboard, MouseState mouse, List<JoystickState> joyList)
        {
            // A joyNumber past the connected joysticks reads as not pressed instead of failing. A
            // negative number, or a button index past the end of the array, still throws.
            if (joyNumber < joyList.Count)
            {
                return joyList[joyNumber].GetButtons()[buttonNumber] > 0;
            }
            else
            return false;
        }   
    }
}
