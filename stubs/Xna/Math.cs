// Stand-in for XNA 3.1's math types, with XNA's conventions (row vectors, right-handed), handed on
// to System.Numerics. Part of a stand-in that draws nothing. Only the members the demo calls.
using System;
using Numerics = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        /// <summary>
        /// Keeps its components privately with no way to read them back, while XNA's Vector2 has
        /// public X and Y fields; Vector4 and Color here are the same.
        /// </summary>
        private readonly Numerics.Vector2 value;

        public Vector2(float x, float y)
        {
            value = new Numerics.Vector2(x, y);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 Up
        {
            get { return new Vector3(0, 1, 0); }
        }

        public static Vector3 UnitY
        {
            get { return new Vector3(0, 1, 0); }
        }

        internal Numerics.Vector3 ToNumerics()
        {
            return new Numerics.Vector3(X, Y, Z);
        }

        internal static Vector3 From(Numerics.Vector3 value)
        {
            return new Vector3(value.X, value.Y, value.Z);
        }

        public static Vector3 operator +(Vector3 value1, Vector3 value2)
        {
            return From(value1.ToNumerics() + value2.ToNumerics());
        }

        public static Vector3 operator *(Vector3 value, float scaleFactor)
        {
            return From(value.ToNumerics() * scaleFactor);
        }

        public static Vector3 operator *(float scaleFactor, Vector3 value)
        {
            return From(scaleFactor * value.ToNumerics());
        }

        public override string ToString()
        {
            return $"{{X:{X} Y:{Y} Z:{Z}}}";
        }
    }

    public struct Vector4
    {
        private readonly Numerics.Vector4 value;

        public Vector4(float x, float y, float z, float w)
        {
            value = new Numerics.Vector4(x, y, z, w);
        }
    }

    public struct Plane
    {
        internal readonly Numerics.Plane value;

        public Plane(Vector3 normal, float d)
        {
            value = new Numerics.Plane(normal.ToNumerics(), d);
        }
    }

    public struct Matrix
    {
        /// <summary>
        /// No element can be read back, while XNA's Matrix has public M11 to M44 fields; only
        /// Translation gives anything out.
        /// </summary>
        private readonly Numerics.Matrix4x4 value;

        private Matrix(Numerics.Matrix4x4 value)
        {
            this.value = value;
        }

        public static Matrix Identity
        {
            get { return new Matrix(Numerics.Matrix4x4.Identity); }
        }

        public Vector3 Translation
        {
            get { return Vector3.From(value.Translation); }
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(Numerics.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(Numerics.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return new Matrix(Numerics.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateReflection(Plane value)
        {
            return new Matrix(Numerics.Matrix4x4.CreateReflection(value.value));
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return new Matrix(matrix1.value * matrix2.value);
        }
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return degrees * (MathF.PI / 180f);
        }

        public static float Max(float value1, float value2)
        {
            return Math.Max(value1, value2);
        }
    }

    public struct Color
    {
        private readonly Numerics.Vector3 value;

        public Color(byte r, byte g, byte b)
        {
            value = new Numerics.Vector3(r, g, b) / 255f;
        }

        public static Color Black
        {
            get { return new Color(0, 0, 0); }
        }
    }
}
