// Replacement for the AdvanceMath library (not the library itself): the two vector types that the game
// uses, with the members it calls, doing the real math.
using System;

namespace AdvanceMath.Geometry2D { }
namespace AdvanceMath.Geometry3D { }

namespace AdvanceMath
{
    public struct Vector2D
    {
        public float X;
        public float Y;

        public static readonly Vector2D Zero = new Vector2D(0, 0);
        public static readonly Vector2D XYAxis = new Vector2D(1, 1);

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float MagnitudeSq { get { return X * X + Y * Y; } }

        /// <summary>Length; setting it keeps the direction (a zero vector stays zero).</summary>
        public float Magnitude
        {
            get { return (float)Math.Sqrt(MagnitudeSq); }
            set
            {
                float length = Magnitude;
                if (length == 0) return;
                X *= value / length;
                Y *= value / length;
            }
        }

        /// <summary>
        /// Angle from the X axis, in radians, counter-clockwise on the Y-down screen: (0, 1), straight down, is -pi/2.
        /// The game's code needs it so: its downward gravity's Angle + pi/2 turns velocity into the character's frame
        /// with no turn. Rotated turns the same way, so v.Rotated(w.Angle) points along w.
        /// </summary>
        public float Angle { get { return (float)Math.Atan2(-Y, X); } }

        public Vector2D Normalized
        {
            get
            {
                float length = Magnitude;
                return length == 0 ? Zero : new Vector2D(X / length, Y / length);
            }
        }

        public void Rotate(float radians)
        {
            this = Rotated(radians);
        }

        public Vector2D Rotated(float radians)
        {
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            return new Vector2D(X * cos + Y * sin, Y * cos - X * sin);
        }

        public Vector2D GetRotated(float radians)
        {
            return Rotated(radians);
        }

        public Vector3D ToVector3D()
        {
            return new Vector3D(X, Y, 0);
        }

        public Vector3D ToVector3D(float z)
        {
            return new Vector3D(X, Y, z);
        }

        public static Vector2D operator +(Vector2D a, Vector2D b) { return new Vector2D(a.X + b.X, a.Y + b.Y); }
        public static Vector2D operator -(Vector2D a, Vector2D b) { return new Vector2D(a.X - b.X, a.Y - b.Y); }
        public static Vector2D operator -(Vector2D a) { return new Vector2D(-a.X, -a.Y); }
        public static Vector2D operator *(Vector2D a, float s) { return new Vector2D(a.X * s, a.Y * s); }
        public static Vector2D operator *(float s, Vector2D a) { return new Vector2D(a.X * s, a.Y * s); }
        /// <summary>Dot product.</summary>
        public static float operator *(Vector2D a, Vector2D b) { return a.X * b.X + a.Y * b.Y; }
        public static Vector2D operator /(Vector2D a, float s) { return new Vector2D(a.X / s, a.Y / s); }
        public static bool operator ==(Vector2D a, Vector2D b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2D a, Vector2D b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector2D && this == (Vector2D)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 31); }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public struct Vector3D
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3D Zero = new Vector3D(0, 0, 0);

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float MagnitudeSq { get { return X * X + Y * Y + Z * Z; } }

        public float Magnitude
        {
            get { return (float)Math.Sqrt(MagnitudeSq); }
            set
            {
                float length = Magnitude;
                if (length == 0) return;
                X *= value / length;
                Y *= value / length;
                Z *= value / length;
            }
        }

        // Vector3D turns take degrees, as the game passes them (entity angles, Random.DegreeAngle(), orbit
        // values kept in 0..360). RotateZ turns as Vector2D.Rotated; RotateX turns +Z towards +Y: a spot light at
        // XAngle 90 shines down the screen, where CheckpointLight casts its floor ray.
        public void RotateZ(float degrees)
        {
            Vector2D xy = new Vector2D(X, Y).Rotated(degrees * (float)Math.PI / 180f);
            X = xy.X;
            Y = xy.Y;
        }

        public void RotateX(float degrees)
        {
            Vector2D zy = new Vector2D(Z, Y).Rotated(-degrees * (float)Math.PI / 180f);
            Z = zy.X;
            Y = zy.Y;
        }

        public void RotateY(float degrees)
        {
            Vector2D zx = new Vector2D(Z, X).Rotated(-degrees * (float)Math.PI / 180f);
            Z = zx.X;
            X = zx.Y;
        }

        public Vector2D ToVector2D()
        {
            return new Vector2D(X, Y);
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Vector3D a) { return new Vector3D(-a.X, -a.Y, -a.Z); }
        public static Vector3D operator *(Vector3D a, float s) { return new Vector3D(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3D operator *(float s, Vector3D a) { return a * s; }
        /// <summary>A 2D offset moves X and Y and keeps Z.</summary>
        public static Vector3D operator +(Vector3D a, Vector2D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z); }
        public static Vector3D operator -(Vector3D a, Vector2D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z); }
        public static Vector3D operator +(Vector2D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, b.Z); }
        public static Vector3D operator -(Vector2D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, -b.Z); }
        public static bool operator ==(Vector3D a, Vector3D b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3D a, Vector3D b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector3D && this == (Vector3D)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 17); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }
}
