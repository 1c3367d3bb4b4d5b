// Stand-in for the Godot engine (Godot 4 with C# can't be had here): vectors, colours and the
// Mathf functions that the game calls.
using System;

namespace Godot
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length() => MathF.Sqrt(X * X + Y * Y);
        public bool IsZeroApprox() => MathF.Abs(X) + MathF.Abs(Y) < 1e-6f;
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

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 Up => new Vector3(0, 1, 0);
        public static Vector3 Down => new Vector3(0, -1, 0);
        public static Vector3 Forward => new Vector3(0, 0, -1);

        public float Length() => MathF.Sqrt(Dot(this));
        public float Dot(Vector3 with) => X * with.X + Y * with.Y + Z * with.Z;
        public Vector3 Cross(Vector3 with) => new Vector3(Y * with.Z - Z * with.Y, Z * with.X - X * with.Z, X * with.Y - Y * with.X);
        public Vector3 Normalized() => Length() == 0 ? Zero : this * (1 / Length());
        public Vector3 DirectionTo(Vector3 to) => (to - this).Normalized();
        public float DistanceTo(Vector3 to) => (to - this).Length();

        public Vector3 MoveToward(Vector3 to, float delta)
        {
            float length = DistanceTo(to);
            return length <= delta ? to : this + (to - this) * (delta / length);
        }

        /// <summary>
        /// The angle from this vector to another, negative when the turn is clockwise about axis.
        /// </summary>
        public float SignedAngleTo(Vector3 to, Vector3 axis)
        {
            Vector3 cross = Cross(to);
            float angle = MathF.Atan2(cross.Length(), Dot(to));
            return cross.Dot(axis) < 0 ? -angle : angle;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        public static Vector3 operator *(Vector3 vec, float scale) => new Vector3(vec.X * scale, vec.Y * scale, vec.Z * scale);
        public static bool operator ==(Vector3 left, Vector3 right) => left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        public static bool operator !=(Vector3 left, Vector3 right) => !(left == right);
        public override bool Equals(object obj) => obj is Vector3 other && other == this;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public struct Color
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color(float r, float g, float b, float a = 1)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// Math.Clamp throws when min exceeds max, which Godot's Mathf.Clamp does not. These
        /// functions also take only doubles, where Godot has float overloads too, so float
        /// arguments come back as double.
        /// </summary>
        public static double Clamp(double value, double min, double max) => Math.Clamp(value, min, max);
        public static double InverseLerp(double from, double to, double weight) => (weight - from) / (to - from);
        public static double Min(double a, double b) => Math.Min(a, b);
        public static double Max(double a, double b) => Math.Max(a, b);

        public static float MoveToward(float from, float to, float delta)
        {
            return MathF.Abs(to - from) <= delta ? to : from + MathF.Sign(to - from) * delta;
        }
    }
}
