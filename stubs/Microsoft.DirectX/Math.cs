// Stand-in for Managed DirectX 9's math (namespace Microsoft.DirectX): vectors, matrices with row
// vectors as in Direct3D, and DirectXException. Only the members that the libraries, the example
// and the tests call; the math is real.
using System;
using Microsoft.DirectX.Direct3D;
using Num = System.Numerics;

namespace Microsoft.DirectX
{
    /// <summary>
    /// Error raised by a DirectX call.
    /// </summary>
    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }
    }

    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>
        /// Scales this vector to length 1; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            float length = Length();
            if (length > 0)
                this = Multiply(this, 1 / length);
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3 Multiply(Vector3 v, float s)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3 Subtract(Vector3 a, Vector3 b)
        {
            return a - b;
        }

        /// <summary>
        /// Transforms (x, y, z, 1) by the matrix and divides by the resulting w.
        /// </summary>
        public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
        {
            float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            return new Vector3((v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41) / w,
                               (v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42) / w,
                               (v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43) / w);
        }

        /// <summary>
        /// Maps a screen point (pixels, depth between MinZ and MaxZ) back into the space that
        /// world, view and projection start from.
        /// </summary>
        public static Vector3 Unproject(Vector3 v, Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 clip = new Vector3((v.X - viewport.X) * 2 / viewport.Width - 1,
                                       1 - (v.Y - viewport.Y) * 2 / viewport.Height,
                                       (v.Z - viewport.MinZ) / (viewport.MaxZ - viewport.MinZ));
            return TransformCoordinate(clip, Matrix.Invert(world * view * projection));
        }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    /// <summary>
    /// A 4x4 matrix for row vectors, as Direct3D uses; products and inverses are handed on to
    /// System.Numerics.Matrix4x4, which has the same layout.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        private Matrix(Num.Matrix4x4 m)
        {
            M11 = m.M11; M12 = m.M12; M13 = m.M13; M14 = m.M14;
            M21 = m.M21; M22 = m.M22; M23 = m.M23; M24 = m.M24;
            M31 = m.M31; M32 = m.M32; M33 = m.M33; M34 = m.M34;
            M41 = m.M41; M42 = m.M42; M43 = m.M43; M44 = m.M44;
        }

        private Num.Matrix4x4 ToNumerics()
        {
            return new Num.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        public static Matrix Identity
        {
            get { return new Matrix(Num.Matrix4x4.Identity); }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(a.ToNumerics() * b.ToNumerics());
        }

        internal static Matrix Invert(Matrix m)
        {
            Num.Matrix4x4 result;
            if (!Num.Matrix4x4.Invert(m.ToNumerics(), out result))
                throw new DirectXException("matrix cannot be inverted");
            return new Matrix(result);
        }

        /// <summary>
        /// Roll about Z, then pitch about X, then yaw about Y.
        /// </summary>
        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(Num.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        /// <summary>
        /// Left-handed view: the camera at eye looks along +Z towards at.
        /// </summary>
        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = at - eye;
            z.Normalize();
            Vector3 x = Vector3.Cross(up, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(new Num.Matrix4x4(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, eye), -Vector3.Dot(y, eye), -Vector3.Dot(z, eye), 1));
        }

        /// <summary>
        /// Left-handed perspective that maps depth zNear..zFar to 0..1.
        /// </summary>
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float zNear, float zFar)
        {
            float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
            float q = zFar / (zFar - zNear);
            return new Matrix(new Num.Matrix4x4(yScale / aspectRatio, 0, 0, 0, 0, yScale, 0, 0, 0, 0, q, 1, 0, 0, -q * zNear, 0));
        }
    }
}
