/*
 * Drives a TestForm and reads the result through the keyboard, mouse and joypad managers, the
 * InputManager with its named key containers, and the track-ball camera. The mouse reports
 * movement and wheel as change since the previous read, so tests move once to set a baseline
 * before the move they check. Containers advance one step per Update: Pressed on the first update
 * a key is held, then Down, Up on the first update after release, then None. Joypad tests attach a
 * StandInController and detach it in a finally block so later tests start with no pad.
 */
using System;
using System.Windows.Forms;
using IxneBex.InputDX;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace IxneBex.Tests
{
    public class InputTests
    {
        [Fact]
        public void KeyboardAndMouseManagersReadTheWindow()
        {
            TestForm form = new TestForm();
            KeyboardManager keyboard = new KeyboardManager(form.Handle);
            MouseManager mouse = new MouseManager(form.Handle);
            Assert.Equal("Keyboard", keyboard.ToString());
            Assert.Equal("Mouse", mouse.ToString());

            form.Key(Keys.W, true);
            // The form raises the Windows Forms Keys.W and the state is indexed by the DirectInput
            // Key.W, so the manager maps one key set onto the other.
            Assert.True(keyboard.GetState()[Key.W]);
            Assert.False(keyboard.GetState()[Key.S]);
            // GetPressedKeys lists only keys currently held, here just W.
            Assert.Equal(new[] { Key.W }, keyboard.GetPressedKeys());
            form.Key(Keys.W, false);
            Assert.False(keyboard.GetState()[Key.W]);

            form.MoveMouse(10, 10);
            // Movement is relative to the previous position: 15 - 10 gives X 5 and 7 - 10 gives Y
            // -3.
            form.MoveMouse(15, 7);
            form.Button(MouseButtons.Right, true);
            form.Wheel(120);
            MouseState state = mouse.GetState();
            Assert.Equal(5, state.X);
            Assert.Equal(-3, state.Y);
            // The wheel delta of 120 appears as Z.
            Assert.Equal(120, state.Z);
            // Held buttons read 0x80; slot 0 is the left button and slot 1 the right.
            Assert.Equal(new byte[] { 0, 0x80, 0 }, state.GetMouseButtons().SubArray(0, 3));
            form.Button(MouseButtons.Right, false);
            state = mouse.GetState();
            // Nothing moved since the last GetState, so X reads 0 rather than keeping 5.
            Assert.Equal(0, state.X);
            Assert.Equal(0, state.GetMouseButtons()[1]);

            // Mono names every button held in a press, and the released one beside those still
            // held in a release.
            form.Button(MouseButtons.Left, true);
            form.Button(MouseButtons.Left | MouseButtons.Right, true);
            Assert.Equal(new byte[] { 0x80, 0x80, 0 }, mouse.GetState().GetMouseButtons().SubArray(0, 3));
            // The left release names both buttons while right is still held; only after the
            // following right release is every slot checked, and all three read zero.
            form.Button(MouseButtons.Left | MouseButtons.Right, false);
            form.Button(MouseButtons.Right, false);
            Assert.Equal(new byte[] { 0, 0, 0 }, mouse.GetState().GetMouseButtons().SubArray(0, 3));
        }

        [Fact]
        public void JoypadsAreOnlyThoseAttached()
        {
            TestForm form = new TestForm();
            // With no controller attached the JoypadManager constructor throws, while InputManager
            // reports zero joypads instead of failing.
            DirectXException error = Assert.Throws<DirectXException>(() => new JoypadManager(form.Handle));
            Assert.Equal("joypad not found", error.Message);
            Assert.Equal(0, new InputManager(form.Handle).JoypadCount);

            StandInController pad = new StandInController("Pad");
            // Detach sits in finally so the pad is removed even when an assertion fails.
            Manager.Attach(pad);
            try
            {
                DeviceList list = InputUtility.GetDeviceInstances(DeviceClass.GameControl, true);
                Assert.Equal(1, list.Count);
                JoypadManager joypad = new JoypadManager(form.Handle);
                Assert.Equal("Pad", joypad.ToString());
                pad.Buttons[3] = 0x80;
                // Setting a button byte on the pad shows in the next joypad state.
                Assert.Equal(0x80, joypad.GetState().GetButtons()[3]);

                InputManager manager = new InputManager(form.Handle);
                Assert.Equal(1, manager.JoypadCount);
                // Joypads opened by InputManager get a dead zone of 500.
                Assert.Equal(500, manager.GetJoypadManager(0).Joypad.Properties.DeadZone);
                Device ranged = new JoypadManager(form.Handle, joypad.Joypad.DeviceInformation, 100, -100, 250).Joypad;
                // The arguments 100 and -100 come back as the range -100 to 100 on the first
                // object, and 250 as the dead zone.
                Assert.Equal(new InputRange(-100, 100), ranged.Properties.GetRange(ParameterHow.ById, ranged.Objects[0].ObjectId));
                Assert.Equal(250, ranged.Properties.DeadZone);
                InputKeyContainer fire = new InputKeyContainer("fire");
                fire.AddKey(new JoypadButtonKey(3, 0));
                InputKeyContainer second = new InputKeyContainer("second pad");
                // This key's second argument is 1 while only one pad is attached, and its
                // container stays None.
                second.AddKey(new JoypadButtonKey(3, 1));
                manager.AddKey(fire);
                manager.AddKey(second);
                manager.Update();
                Assert.Equal(KeyState.Pressed, fire.KeyState);
                Assert.Equal(KeyState.None, second.KeyState);
                pad.Buttons[3] = 0;
                manager.Update();
                // Releasing after Pressed yields Up at once; Down needs a second update with the
                // button still held.
                Assert.Equal(KeyState.Up, fire.KeyState);
            }
            finally
            {
                Manager.Detach(pad);
            }
        }

        [Fact]
        public void ContainerGoesPressedDownUpNone()
        {
            TestForm form = new TestForm();
            InputManager manager = new InputManager(form.Handle);
            InputKeyContainer move = new InputKeyContainer("move");
            move.AddKey(new KeyboardInputKey(Key.W));
            move.AddKey(new KeyboardInputKey(Key.UpArrow));
            // AddKey returns the index the container is stored at, here 0 and then 1, and GetKey
            // returns that same instance.
            Assert.Equal(0, manager.AddKey(move));
            InputKeyContainer button = new InputKeyContainer("right");
            // Mouse button key 1 matches slot 1, the right button.
            button.AddKey(new MouseButtonKey(1));
            Assert.Equal(1, manager.AddKey(button));
            Assert.Same(button, manager.GetKey(1));

            form.Key(Keys.W, true);
            form.Button(MouseButtons.Right, true);
            manager.Update();
            Assert.Equal(KeyState.Pressed, move.KeyState);
            Assert.Equal(KeyState.Pressed, button.KeyState);
            form.Key(Keys.Up, true);
            form.Key(Keys.W, false);
            manager.Update();
            // W is released but UpArrow, raised as Keys.Up, is held in the same container, so the
            // container counts as held and moves to Down.
            Assert.Equal(KeyState.Down, move.KeyState);
            form.Key(Keys.Up, false);
            manager.Update();
            Assert.Equal(KeyState.Up, move.KeyState);
            manager.Update();
            // A second update with nothing held turns Up into None, while the right button, held
            // throughout, remains Down.
            Assert.Equal(KeyState.None, move.KeyState);
            Assert.Equal(KeyState.Down, button.KeyState);
        }

        [Fact]
        public void MouseAxisKeysCompareStrictly()
        {
            TestForm form = new TestForm();
            InputManager manager = new InputManager(form.Handle);
            MouseAxisKey right = new MouseAxisKey(MouseAxis.X, Comparer.Greater, 10);
            MouseAxisKey up = new MouseAxisKey(MouseAxis.Y, Comparer.Less, -10);
            MouseAxisKey wheel = new MouseAxisKey(MouseAxis.Z, Comparer.Greater, 0);
            InputKeyContainer[] containers = { new InputKeyContainer("right"), new InputKeyContainer("up"), new InputKeyContainer("wheel") };
            containers[0].AddKey(right);
            containers[1].AddKey(up);
            containers[2].AddKey(wheel);
            foreach (InputKeyContainer container in containers)
                manager.AddKey(container);

            form.MoveMouse(0, 0);
            form.MoveMouse(10, -10);
            // The moves give exactly 10 and -10, which meet but do not pass the Greater 10 and
            // Less -10 limits, so both stay None.
            manager.Update();
            Assert.Equal(10, right.AxisValue);
            Assert.Equal(-10, up.AxisValue);
            Assert.Equal(KeyState.None, containers[0].KeyState);
            Assert.Equal(KeyState.None, containers[1].KeyState);
            form.MoveMouse(22, -21);
            form.Wheel(-120);
            // From (10, -10) to (22, -21) the change is 12 and -11, both past their limits; the
            // wheel delta -120 is not greater than 0.
            manager.Update();
            Assert.Equal(12, right.AxisValue);
            Assert.Equal(KeyState.Pressed, containers[0].KeyState);
            Assert.Equal(KeyState.Pressed, containers[1].KeyState);
            Assert.Equal(-120, wheel.AxisValue);
            Assert.Equal(KeyState.None, containers[2].KeyState);
        }

        [Fact]
        public void ContainersAreRemovedByIndexNameAndContainer()
        {
            InputManager manager = new InputManager(new TestForm().Handle);
            InputKeyContainer a = new InputKeyContainer("a"), b = new InputKeyContainer("b"), c = new InputKeyContainer("c");
            manager.AddKey(a);
            manager.AddKey(b);
            manager.AddKey(c);
            manager.AddKey(new InputKeyContainer("b"));
            // Removing by name drops only the first container named b, leaving a, c and the second
            // b.
            manager.RemoveKey("b");
            Assert.Same(c, manager.GetKey(1));
            Assert.Equal("b", manager.GetKey(2).Name);
            // Removing index 0 drops a, then removing c leaves the second b alone, so index 1 is
            // out of range.
            manager.RemoveKey(0);
            manager.RemoveKey(c);
            Assert.Equal("b", manager.GetKey(0).Name);
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetKey(1));
        }

        [Fact]
        public void TrackBallTurnsAndZoomsWithTheMouse()
        {
            TestForm form = new TestForm();
            CameraTrackBall camera = new CameraTrackBall(new InputManager(form.Handle));
            camera.Update();
            // With no input the camera looks from (0, 0, 10) at the origin with Y up.
            Assert.Equal(Matrix.LookAtLH(new Vector3(0, 0, 10), new Vector3(0, 0, 0), new Vector3(0, 1, 0)), camera.GetMatrix());

            form.MoveMouse(100, 100);
            form.Button(MouseButtons.Left, true);
            camera.Update();
            camera.GetMatrix();
            form.MoveMouse(120, 90);
            camera.Update();
            camera.GetMatrix();
            // Dragging with the left button by (20, -10) sets XAngle to 0.2 and YAngle to -0.1,
            // 0.01 per pixel, and leaves Scale at 10.
            Assert.Equal(0.2f, camera.XAngle, 5);
            Assert.Equal(-0.1f, camera.YAngle, 5);
            Assert.Equal(10f, camera.Scale);

            form.Button(MouseButtons.Left, false);
            form.Key(Keys.S, true);
            camera.Update();
            form.MoveMouse(120, 140);
            camera.Update();
            camera.GetMatrix();
            // With S held and no button down, a downward move of 50 pixels raises Scale from 10 to
            // 10.5, again 0.01 per pixel.
            Assert.Equal(10.5f, camera.Scale, 4);
            form.Key(Keys.S, false);
            form.Button(MouseButtons.Middle, true);
            form.MoveMouse(120, 130);
            camera.Update();
            camera.GetMatrix();
            // Dragging with the middle button up by 10 pixels lowers Scale by 0.1, and zooming
            // leaves XAngle at 0.2.
            Assert.Equal(10.4f, camera.Scale, 4);
            Assert.Equal(0.2f, camera.XAngle, 5);
        }
    }
}
