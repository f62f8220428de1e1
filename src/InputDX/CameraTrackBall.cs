/*
 * Builds a view matrix that orbits the origin under mouse control. The constructor registers three
 * key containers with the shared InputManager: left button, scale (button 2 or S), and the mouse
 * axes. GetMatrix reads those containers' states and the axis values, adds to the stored angles
 * and distance, and returns a left-handed look-at matrix. GetMatrix polls nothing itself; Update
 * is the only call here that reaches the manager.
 */
using System.Windows.Forms;
using Microsoft.DirectX; 
using Microsoft.DirectX.Direct3D; 
using Microsoft.DirectX.DirectInput;

namespace IxneBex.InputDX
{
    /// <summary>
    /// A tutorial example for understanding the mouse.
    /// </summary>
    public class CameraTrackBall
    {
        /// <summary>
        /// Yaw and pitch in radians, added to on each GetMatrix call; scale is the eye's distance
        /// from the origin.
        /// </summary>
        private float xAngle = 0f;
        private float yAngle = 0f;
        private float scale = 10f;
        /// <summary>
        /// Multipliers that turn raw axis values into angle and distance changes.
        /// </summary>
        private float sensibility = 0.01f;
        private float scaleSensibility = 0.01f;

        private InputManager manager;
        private InputKeyContainer mouseAxis;
        private InputKeyContainer mouseButton1;
        private InputKeyContainer keyScale;

        /// <summary>
        /// Kept in fields so GetMatrix can read AxisValue from them directly.
        /// </summary>
        private MouseAxisKey xAxis;
        private MouseAxisKey yAxis;

        public float XAngle {
            get { return xAngle; }
            set { xAngle = value; }
        }

        public float YAngle {
            get { return yAngle; }
            set { yAngle = value; }
        }

        public float Scale {
            get { return scale; }
            set { scale = value; }
        }

        public float RotationSensibility {
            get { return sensibility; }
            set { sensibility = value; }
        }

        public float ScaleSensibility {
            get { return scaleSensibility; }
            set { scaleSensibility = value; }
        }

        /// <summary>
        /// Creates a new mouse module and registers its keys with the given input manager
        /// </summary>
        /// <param name="manager">The input manager that receives the camera keys</param>
        public CameraTrackBall(InputManager manager)
        {
            this.manager = manager;

            // Creating the input key (mouse left button down)
            mouseButton1 = new InputKeyContainer("mouse button 1");
            mouseButton1.AddKey(new MouseButtonKey(0));
            manager.AddKey(mouseButton1);

            // Scale key
            keyScale = new InputKeyContainer("scale");
            keyScale.AddKey(new MouseButtonKey(2));
            keyScale.AddKey(new KeyboardInputKey(Key.S));
            manager.AddKey(keyScale);

            // Creating an object to the mouse axis
            mouseAxis = new InputKeyContainer("axis");
            xAxis = new MouseAxisKey(MouseAxis.X, Comparer.Greater, 0);
            yAxis = new MouseAxisKey(MouseAxis.Y, Comparer.Greater, 0);
            mouseAxis.AddKey(xAxis);
            mouseAxis.AddKey(yAxis);
            manager.AddKey(mouseAxis);
        }

        public  Matrix GetMatrix()
        {   
            // Angles change only while the button container reports Down; an X value of 50 with
            // sensibility 0.01 adds 0.5 to the yaw.
            if (mouseButton1.KeyState == KeyState.Down)
            {
                xAngle += (xAxis.AxisValue * sensibility);
                yAngle += (yAxis.AxisValue * sensibility);
            }

            if (keyScale.KeyState == KeyState.Down)
            {
                // Zoom reuses the vertical axis value, so vertical mouse motion changes the
                // distance.
                scale += yAxis.AxisValue * scaleSensibility;
            }


            // With both angles zero the eye sits at (0, 0, scale) and looks at the origin.
            Vector3 vEye = new Vector3(0f, 0f, scale);
            Matrix mActView = Matrix.RotationYawPitchRoll(xAngle, yAngle, 0.0f);
            vEye = Vector3.TransformCoordinate(vEye, mActView);

            // The up vector gets the same rotation, so it stays perpendicular to the eye direction
            // even when pitch passes 90 degrees.
            Vector3 vUpVector = new Vector3(0, 1, 0);
            vUpVector = Vector3.TransformCoordinate(vUpVector, mActView);

            return Matrix.LookAtLH(vEye, new Vector3(0, 0, 0), vUpVector);
        }


        public void Update()
        {
            manager.Update();
        }
    }
}
