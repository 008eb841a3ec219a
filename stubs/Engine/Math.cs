// Engine stand-in (not the real engine): Math. Plain; it holds only what the game calls.
// Angles: Matf works in degrees unless a name says radians. The world is Y-down; an entity ZAngle turns a shape
// by Rotated(-radians), as the game does with its own polygons. Skeletons and animation are in MathSkeleton.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using AdvanceMath;

namespace TE
{
    public class Matf
    {
        public const float Pi = (float)Math.PI;
        public const float PiOver2 = Pi / 2f;
        public const float TwoPi = Pi * 2f;
        /// <summary>Degrees to radians factor.</summary>
        public const float Radians = Pi / 180f;

        public static readonly RandomGenerator Random = new RandomGenerator();

        public class RandomGenerator : System.Random
        {
            public float Float() { return (float)NextDouble(); }
            public float Float(float max) { return Float() * max; }
            public float Float(float min, float max) { return min + Float() * (max - min); }
            public int Sign() { return Next(2) == 0 ? -1 : 1; }
            /// <summary>True with the given probability (0..1).</summary>
            public bool Bool(float probability) { return NextDouble() < probability; }
            public float DegreeAngle() { return Float(0f, 360f); }
            public float RadianAngle() { return Float(0f, TwoPi); }
            public Vector2D Vector2D(float min, float max) { return new Vector2D(Float(min, max), Float(min, max)); }
            public Vector2D Vector2DSameXY(float min, float max) { float v = Float(min, max); return new Vector2D(v, v); }
            public Vector3D Vector3D(float minX, float maxX, float minY, float maxY, float minZ, float maxZ)
            {
                return new Vector3D(Float(minX, maxX), Float(minY, maxY), Float(minZ, maxZ));
            }
            public Vector2D PointInsideBounds(Bounds bounds)
            {
                return new Vector2D(Float(bounds.Left, bounds.Right), Float(bounds.Top, bounds.Bottom));
            }
        }

        public static float ToRadians(float degrees) { return degrees * Radians; }
        public static float ToDegrees(float radians) { return radians / Radians; }
        public static float Sin(float radians) { return (float)Math.Sin(radians); }

        public static float LinearInterpolate(float a, float b, float t) { return a + (b - a) * t; }
        public static Vector2D LinearInterpolate(Vector2D a, Vector2D b, float t) { return a + (b - a) * t; }
        public static Vector3D LinearInterpolate(Vector3D a, Vector3D b, float t) { return a + (b - a) * t; }

        /// <summary>0..1 eased along half a cosine wave; input outside 0..1 is clamped.</summary>
        public static float CosineSmooth(float t) { return (1f - (float)Math.Cos(ClampToZeroOneRange(t) * Pi)) * 0.5f; }
        public static float CosineInterpolate(float a, float b, float t) { return LinearInterpolate(a, b, CosineSmooth(t)); }
        public static Vector2D CosineInterpolate(Vector2D a, Vector2D b, float t) { return LinearInterpolate(a, b, CosineSmooth(t)); }
        public static Vector3D CosineInterpolate(Vector3D a, Vector3D b, float t) { return LinearInterpolate(a, b, CosineSmooth(t)); }

        /// <summary>Eases toward target: each call covers deltaTime * speed of the remaining distance (never overshoots);
        /// within 0.0001 of the target it lands on it, so fades do end.</summary>
        public static float InterpolateTowardsValue(float current, float target, float deltaTime, float speed)
        {
            float result = current + (target - current) * ClampToZeroOneRange(deltaTime * speed);
            return Math.Abs(target - result) < 0.0001f && deltaTime * speed > 0f ? target : result;
        }

        /// <summary>Vectors move straight toward the target by at most speed * deltaTime units.</summary>
        public static Vector2D InterpolateTowardsValue(Vector2D current, Vector2D target, float deltaTime, float speed)
        {
            Vector2D diff = target - current;
            float step = Math.Max(0f, deltaTime * speed);
            float dist = diff.Magnitude;
            if (dist <= step || dist == 0f) return target;
            return current + diff * (step / dist);
        }

        public static float InterpolateTowardsZero(float current, float deltaTime, float speed)
        {
            return InterpolateTowardsValue(current, 0f, deltaTime, speed);
        }

        /// <summary>Moves toward target by at most deltaTime * speed and stops exactly on it.</summary>
        public static float AdjustTowardsValue(float current, float target, float deltaTime, float speed)
        {
            float step = Math.Abs(deltaTime * speed);
            if (current < target) return Math.Min(current + step, target);
            return Math.Max(current - step, target);
        }

        /// <summary>Interpolates two radian angles along the shorter way round.</summary>
        public static float InterpolateRadianAngles(float from, float to, float t)
        {
            float diff = (float)Math.IEEERemainder(to - from, TwoPi);
            return from + diff * t;
        }

        /// <summary>Turns current toward target (degrees) along the shorter way, covering the given fraction (0..1) of the
        /// difference: callers pass deltaTime * rate.</summary>
        public static float RotateAngleTowardsDegreeAngle(float target, float current, float amount)
        {
            float diff = (float)Math.IEEERemainder(target - current, 360.0);
            return current + diff * ClampToZeroOneRange(amount);
        }

        /// <summary>Wraps to 0 (inclusive) .. 360 (exclusive).</summary>
        public static float FitAngleTo360Degrees(float degrees)
        {
            float a = degrees % 360f;
            if (a < 0) a += 360f;
            return a >= 360f ? 0f : a;
        }

        public static void RotatePoint(ref Vector2D point, float radians) { point = point.Rotated(radians); }

        public static float ClampToRange(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float ClampToZeroOneRange(float value) { return ClampToRange(value, 0f, 1f); }
        public static float ClampAboveOrToZero(float value) { return value < 0f ? 0f : value; }

        /// <summary>(value - min) / (max - min), not clamped.</summary>
        public static float MinMaxNormalize(float value, float min, float max)
        {
            return max == min ? 0f : (value - min) / (max - min);
        }

        public static float GetNormalizedClampedPositionBetweenValues(float min, float max, float value)
        {
            return ClampToZeroOneRange(MinMaxNormalize(value, min, max));
        }

        /// <summary>Closest point to p on the segment a..b.</summary>
        public static Vector2D ClosestPointOnLine(Vector2D a, Vector2D b, Vector2D p)
        {
            Vector2D ab = b - a;
            float lenSq = ab.MagnitudeSq;
            if (lenSq == 0f) return a;
            return a + ab * ClampToZeroOneRange(((p - a) * ab) / lenSq);
        }

        /// <summary>Closest point to p on the infinite line through a and b.</summary>
        public static Vector2D ClosestPointOnLineInfinite(Vector2D a, Vector2D b, Vector2D p)
        {
            Vector2D ab = b - a;
            float lenSq = ab.MagnitudeSq;
            if (lenSq == 0f) return a;
            return a + ab * (((p - a) * ab) / lenSq);
        }

        public static Vector2i ToVector2i(Vector2D v) { return new Vector2i((int)Math.Round(v.X), (int)Math.Round(v.Y)); }
    }

    public static class FloatIntExtensions
    {
        public static string ToStringInvariant(this float value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static string ToStringInvariant(this int value) { return value.ToString(CultureInfo.InvariantCulture); }
        public static float ToRadians(this float degrees) { return Matf.ToRadians(degrees); }
        public static float ClampToZeroOneRange(this float value) { return Matf.ClampToZeroOneRange(value); }
    }

    public struct ColorF
    {
        public float R, G, B, A;

        public ColorF(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
        public ColorF(float r, float g, float b) : this(r, g, b, 1f) { }

        public static readonly ColorF White = new ColorF(1f, 1f, 1f);
        public static readonly ColorF Black = new ColorF(0f, 0f, 0f);
        public static readonly ColorF Red = new ColorF(1f, 0f, 0f);
        public static readonly ColorF Green = new ColorF(0f, 128 / 255f, 0f);
        public static readonly ColorF Blue = new ColorF(0f, 0f, 1f);
        public static readonly ColorF DarkBlue = new ColorF(0f, 0f, 139 / 255f);
        public static readonly ColorF DodgerBlue = new ColorF(30 / 255f, 144 / 255f, 1f);
        public static readonly ColorF DodgerBlueLight = new ColorF(128 / 255f, 192 / 255f, 1f);
        public static readonly ColorF BlueViolet = new ColorF(138 / 255f, 43 / 255f, 226 / 255f);
        public static readonly ColorF Orange = new ColorF(1f, 165 / 255f, 0f);
        public static readonly ColorF Yellow = new ColorF(1f, 1f, 0f);
        public static readonly ColorF Wheat = new ColorF(245 / 255f, 222 / 255f, 179 / 255f);

        public static ColorF operator *(ColorF c, float f) { return new ColorF(c.R * f, c.G * f, c.B * f, c.A * f); }
        public static ColorF operator *(float f, ColorF c) { return c * f; }

        /// <summary>The engine tints colours by the controller's post effects; the stand-in renders nothing, so the colour stays.</summary>
        public void ColorCorrect(GameControllerBase gameController) { }

        /// <summary>Hue, saturation and lightness, each 0..1.</summary>
        public void ToHSL(out float h, out float s, out float l)
        {
            float max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
            l = (max + min) / 2f;
            if (max == min) { h = 0f; s = 0f; return; }
            float d = max - min;
            s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
            if (max == R) h = (G - B) / d + (G < B ? 6f : 0f);
            else if (max == G) h = (B - R) / d + 2f;
            else h = (R - G) / d + 4f;
            h /= 6f;
        }

        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", R, G, B, A); }
    }

    public struct Vector2i
    {
        public int X, Y;
        public Vector2i(int x, int y) { X = x; Y = y; }
        public Vector2i(float x, float y) { X = (int)x; Y = (int)y; }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public enum FacingDirection { None = 0, Right = 1, FacingRight = Right, Left = -1, FacingLeft = Left }

    /// <summary>The shape an entity is tested with: an oriented rectangle (OBRect2D) or a circle (Sphere3D).</summary>
    public interface IBoundingShape
    {
        Vector2D[] GetCornerArray();
    }

    /// <summary>
    /// Oriented rectangle. The local rectangle spans -CenterXOffset..Width-CenterXOffset and
    /// -CenterYOffset..Height-CenterYOffset, is scaled by XScale/YScale (negative mirrors), turned by Angle and
    /// placed at (XPos, YPos).
    /// </summary>
    public class OBRect2D : IBoundingShape
    {
        public float XPos { get; set; }
        public float YPos { get; set; }
        public float ZPos { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float XScale { get; set; }
        public float YScale { get; set; }
        public float CenterXOffset { get; set; }
        public float CenterYOffset { get; set; }
        public float Angle { get; set; }

        public OBRect2D(float x, float y, float width, float height, float centerXOffset, float centerYOffset, float z, float angle)
        {
            XPos = x; YPos = y; ZPos = z;
            Width = width; Height = height;
            CenterXOffset = centerXOffset; CenterYOffset = centerYOffset;
            Angle = angle;
            XScale = 1f; YScale = 1f;
        }

        /// <summary>An axis-aligned rectangle covering the bounds.</summary>
        public OBRect2D(Bounds bounds)
            : this(0, 0, Math.Abs(bounds.Right - bounds.Left), Math.Abs(bounds.Bottom - bounds.Top), 0, 0, 0, 0)
        {
            XPos = Math.Min(bounds.Left, bounds.Right);
            YPos = Math.Min(bounds.Top, bounds.Bottom);
        }

        /// <summary>A rectangle of the texture's size centred on its middle (a missing or empty texture gives 64 x 64).</summary>
        public static OBRect2D FromTexture(ITexture texture, Vector3D position, float angle)
        {
            return FromSize(texture != null ? texture.Size : default(Vector2D), position, angle);
        }

        public static OBRect2D FromTexture(IShaderTexture texture, Vector3D position, float angle)
        {
            return FromSize(texture != null ? texture.Size : default(Vector2D), position, angle);
        }

        static OBRect2D FromSize(Vector2D size, Vector3D position, float angle)
        {
            float w = size.X > 0 ? size.X : 64f, h = size.Y > 0 ? size.Y : 64f;
            return new OBRect2D(position.X, position.Y, w, h, w * 0.5f, h * 0.5f, position.Z, angle);
        }

        public float ScaledWidth { get { return Width * XScale; } }
        public float ScaledHeight { get { return Height * YScale; } }

        Vector2D ToWorld(float localX, float localY)
        {
            var v = new Vector2D((localX - CenterXOffset) * XScale, (localY - CenterYOffset) * YScale).Rotated(-Matf.ToRadians(Angle));
            return new Vector2D(XPos + v.X, YPos + v.Y);
        }

        public Vector2D UpperLeftCorner { get { return ToWorld(0, 0); } }
        public Vector2D UpperRightCorner { get { return ToWorld(Width, 0); } }
        public Vector2D LowerRightCorner { get { return ToWorld(Width, Height); } }
        public Vector2D LowerLeftCorner { get { return ToWorld(0, Height); } }

        public virtual Vector2D[] GetCornerArray()
        {
            return new[] { UpperLeftCorner, UpperRightCorner, LowerRightCorner, LowerLeftCorner };
        }

        public virtual bool CollidesWith(Vector2D point)
        {
            return PolygonMath.ContainsInclusive(GetCornerArray(), ref point);
        }

        public bool CollidesWith(Vector3D point) { return CollidesWith(point.ToVector2D()); }

        /// <summary>Separating-axis test between the two shapes (circles are tested by their centre distance).</summary>
        public virtual bool CollidesWith(IBoundingShape other)
        {
            if (other == null) return false;
            var sphere = other as Sphere3D;
            if (sphere != null) return sphere.CollidesWith(this);
            return PolygonMath.ConvexPolygonsOverlap(GetCornerArray(), other.GetCornerArray());
        }
    }

    /// <summary>A circle of the given radius around (XPos, YPos); its rectangle members describe the enclosing square.</summary>
    public class Sphere3D : OBRect2D
    {
        public Sphere3D(Vector3D position, float radius)
            : base(position.X, position.Y, radius * 2f, radius * 2f, radius, radius, position.Z, 0f) { }

        public float Radius { get { return Math.Abs(ScaledWidth) * 0.5f; } }

        public override bool CollidesWith(Vector2D point)
        {
            float dx = point.X - XPos, dy = point.Y - YPos;
            return dx * dx + dy * dy <= Radius * Radius;
        }

        public override bool CollidesWith(IBoundingShape other)
        {
            if (other == null) return false;
            var center = new Vector2D(XPos, YPos);
            var sphere = other as Sphere3D;
            if (sphere != null)
            {
                float r = Radius + sphere.Radius;
                return (center - new Vector2D(sphere.XPos, sphere.YPos)).MagnitudeSq <= r * r;
            }
            Vector2D[] poly = other.GetCornerArray();
            if (PolygonMath.ContainsInclusive(poly, ref center)) return true;
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2D closest = Matf.ClosestPointOnLine(poly[i], poly[(i + 1) % poly.Length], center);
                if ((closest - center).MagnitudeSq <= Radius * Radius) return true;
            }
            return false;
        }
    }

    /// <summary>Axis-aligned cube (centre and edge length) used for frustum checks; the stand-in has no frustum, so it is always in view.</summary>
    public class AABCube3D
    {
        public Vector3D Position;
        public float Size;

        public AABCube3D(Vector3D position, float size) { Position = position; Size = size; }

        public Intersection IsInsideFrustum(FrustumCullerRadar culler) { return Intersection.COMPLETELY_IN; }
        public void DebugRender(ColorF color) { }
    }

    /// <summary>Rectangle edges; the world is Y-down, so Top is the smaller Y.</summary>
    public class Bounds
    {
        public float Left, Top, Right, Bottom;

        public Bounds() { }
        public Bounds(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        /// <summary>Prepares for growing with ExpandBounds: every edge starts at the far opposite extreme.</summary>
        public void SetComponentsToMinimumValues()
        {
            Left = float.MaxValue; Top = float.MaxValue;
            Right = float.MinValue; Bottom = float.MinValue;
        }

        public void ClampInside(ref Vector2D point) { ClampInsideIfNeeded(ref point); }

        /// <summary>Clamps the point into the bounds; returns true when it was already inside.</summary>
        public bool ClampInsideIfNeeded(ref Vector2D point)
        {
            float minX = Math.Min(Left, Right), maxX = Math.Max(Left, Right);
            float minY = Math.Min(Top, Bottom), maxY = Math.Max(Top, Bottom);
            var clamped = new Vector2D(Matf.ClampToRange(point.X, minX, maxX), Matf.ClampToRange(point.Y, minY, maxY));
            bool inside = clamped == point;
            point = clamped;
            return inside;
        }
    }

    public class Polygon2D
    {
        public List<Vector2D> vertices = new List<Vector2D>();

        public void AddVertice(Vector2D vertex) { vertices.Add(vertex); }
        public void AddVertice(Vector2D vertex, int at) { vertices.Insert(Math.Max(0, Math.Min(at, vertices.Count)), vertex); }
        public void RemoveVertice(int at) { if (at >= 0 && at < vertices.Count) vertices.RemoveAt(at); }
        public Vector2D[] ToArray() { return vertices.ToArray(); }

        /// <summary>Mirrors the shape across the Y axis (X negated), keeping the winding.</summary>
        public void FlipAroundX()
        {
            for (int i = 0; i < vertices.Count; i++) vertices[i] = new Vector2D(-vertices[i].X, vertices[i].Y);
            vertices.Reverse();
        }

        public static void DebugRender(Vector2D[] poly, float z, ColorF lineColor, ColorF fillColor) { }
    }

    public static class PolygonMath
    {
        /// <summary>Point in polygon (even-odd), points on an edge count as inside.</summary>
        public static bool ContainsInclusive(Vector2D[] poly, ref Vector2D p)
        {
            if (poly == null || poly.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2D a = poly[i], b = poly[j];
                if (OnSegment(a, b, p)) return true;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        static bool OnSegment(Vector2D a, Vector2D b, Vector2D p)
        {
            float cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
            float scale = Math.Max(1f, (b - a).Magnitude);
            if (Math.Abs(cross) > 1e-4f * scale) return false;
            return p.X >= Math.Min(a.X, b.X) - 1e-4f && p.X <= Math.Max(a.X, b.X) + 1e-4f
                && p.Y >= Math.Min(a.Y, b.Y) - 1e-4f && p.Y <= Math.Max(a.Y, b.Y) + 1e-4f;
        }

        /// <summary>Separating-axis test for two convex polygons (touching counts as overlap).</summary>
        internal static bool ConvexPolygonsOverlap(Vector2D[] a, Vector2D[] b)
        {
            return !HasSeparatingAxis(a, b) && !HasSeparatingAxis(b, a);
        }

        static bool HasSeparatingAxis(Vector2D[] a, Vector2D[] b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                Vector2D edge = a[(i + 1) % a.Length] - a[i];
                var axis = new Vector2D(-edge.Y, edge.X);
                if (axis.MagnitudeSq == 0f) continue;
                float minA, maxA, minB, maxB;
                Project(a, axis, out minA, out maxA);
                Project(b, axis, out minB, out maxB);
                if (maxA < minB || maxB < minA) return true;
            }
            return false;
        }

        static void Project(Vector2D[] poly, Vector2D axis, out float min, out float max)
        {
            min = float.MaxValue; max = float.MinValue;
            foreach (var v in poly)
            {
                float d = v * axis;
                if (d < min) min = d;
                if (d > max) max = d;
            }
        }

        public static void RotateVertices(ref Vector2D[] vertices, float radians)
        {
            for (int i = 0; i < vertices.Length; i++) vertices[i] = vertices[i].Rotated(radians);
        }

        public static void TranslateVertices(ref Vector2D[] vertices, Vector2D offset)
        {
            for (int i = 0; i < vertices.Length; i++) vertices[i] = vertices[i] + offset;
        }

        public static void ScaleVertices(ref Vector2D[] vertices, ref Vector2D scale)
        {
            for (int i = 0; i < vertices.Length; i++) vertices[i] = new Vector2D(vertices[i].X * scale.X, vertices[i].Y * scale.Y);
        }

        /// <summary>Grows the bounds so they hold every vertex.</summary>
        public static void ExpandBounds(Bounds bounds, Vector2D[] vertices)
        {
            if (vertices == null) return;
            foreach (var v in vertices)
            {
                bounds.Left = Math.Min(bounds.Left, v.X);
                bounds.Right = Math.Max(bounds.Right, v.X);
                bounds.Top = Math.Min(bounds.Top, v.Y);
                bounds.Bottom = Math.Max(bounds.Bottom, v.Y);
            }
        }

        /// <summary>
        /// The engine subtracts the edge polygons from the base polygon and triangulates the rest for drawing.
        /// The stand-in draws nothing: it returns the base polygon as a triangle fan (triangles of 3 vertices each).
        /// </summary>
        public static List<Vector2D[]> CombinePolygons(Vector2D[] basePolygon, IEnumerable<MapRoom.ExtraPoly> subtracted, string debugName)
        {
            var result = new List<Vector2D[]>();
            for (int i = 1; basePolygon != null && i + 1 < basePolygon.Length; i++)
                result.Add(new[] { basePolygon[0], basePolygon[i], basePolygon[i + 1] });
            return result;
        }
    }

    /// <summary>sin(Seed); AddToSeed advances Seed by the amount times Speed.</summary>
    public class SineWaveGenerator
    {
        public float Seed;
        public float Speed = 1f;

        public SineWaveGenerator() { }
        public SineWaveGenerator(float speed) { Speed = speed; }

        public void AddToSeed(float amount)
        {
            Seed += amount * Speed;
            if (Seed > 1000f * Matf.TwoPi) Seed %= Matf.TwoPi;
        }

        public float Value { get { return (float)Math.Sin(Seed); } }
    }

    /// <summary>Average of the last Length values added.</summary>
    public class AverageCounter
    {
        readonly Queue<float> values = new Queue<float>();
        readonly int length;
        float sum;

        public AverageCounter(int length) { this.length = Math.Max(1, length); }

        public void AddValue(float value)
        {
            values.Enqueue(value);
            sum += value;
            if (values.Count > length) sum -= values.Dequeue();
        }

        public float Average { get { return values.Count == 0 ? 0f : sum / values.Count; } }
    }

    /// <summary>Average direction (degrees) of the last Length angles added, taken on the circle.</summary>
    public class AverageAngleCounter
    {
        readonly Queue<float> values = new Queue<float>();
        readonly int length;

        public AverageAngleCounter(int length) { this.length = Math.Max(1, length); }

        public void AddValue(float degrees)
        {
            values.Enqueue(degrees);
            if (values.Count > length) values.Dequeue();
        }

        public float Value
        {
            get
            {
                if (values.Count == 0) return 0f;
                double x = 0, y = 0;
                foreach (float a in values) { x += Math.Cos(a * Matf.Radians); y += Math.Sin(a * Matf.Radians); }
                if (x == 0 && y == 0) return values.Peek();
                return Matf.ToDegrees((float)Math.Atan2(y, x));
            }
        }
    }

    /// <summary>
    /// A 0..1 value that rises while the state is a fading-in/visible one and falls while it is a fading-out/hidden
    /// one, at FadeSpeedMultiplier per second. Setting the state does not move the value; UpdateFade does.
    /// </summary>
    public class ValueFader
    {
        public FadeState FadeState { get; set; }
        public float FadeSpeedMultiplier { get; set; }
        public float Value { get; private set; }

        public ValueFader() { FadeSpeedMultiplier = 1f; FadeState = FadeState.FadedOut; }

        public void SetValue(float value) { Value = Matf.ClampToZeroOneRange(value); }
        public void FadeIn() { FadeState = FadeState.FadingIn; }
        public void FadeOut() { FadeState = FadeState.FadingOut; }

        public void UpdateFade(float deltaTime)
        {
            float step = deltaTime * FadeSpeedMultiplier;
            if (IsRising(FadeState)) Value = Math.Min(1f, Value + step);
            else if (IsFalling(FadeState)) Value = Math.Max(0f, Value - step);
        }

        static bool IsRising(FadeState s)
        {
            return s == FadeState.FadingIn || s == FadeState.FadeIn || s == FadeState.In || s == FadeState.FadedIn
                || s == FadeState.FadingToVisible || s == FadeState.Visible || s == FadeState.Open;
        }

        static bool IsFalling(FadeState s)
        {
            return s == FadeState.FadingOut || s == FadeState.FadeOut || s == FadeState.Out || s == FadeState.FadedOut
                || s == FadeState.FadingToInvisible || s == FadeState.Closed || s == FadeState.FadingOutAndRemove;
        }
    }

    /// <summary>Sum of the current values of its sources (0 with none).</summary>
    public class ValueAdditionCombiner
    {
        readonly List<ValueSource> sources = new List<ValueSource>();
        public void AddSource(ValueSource source) { if (source != null && !sources.Contains(source)) sources.Add(source); }
        public void RemoveSource(ValueSource source) { sources.Remove(source); }
        public float Value { get { float v = 0f; foreach (var s in sources) v += s.Value; return v; } }
    }

    /// <summary>Product of the current values of its sources (1 with none).</summary>
    public class ValueMultiplyCombiner
    {
        readonly List<ValueSource> sources = new List<ValueSource>();
        public void AddSource(ValueSource source) { if (source != null && !sources.Contains(source)) sources.Add(source); }
        public void RemoveSource(ValueSource source) { sources.Remove(source); }
        public float Value { get { float v = 1f; foreach (var s in sources) v *= s.Value; return v; } }
    }

    /// <summary>Named wall-clock measurements; FinishMeasure returns the elapsed milliseconds.</summary>
    public static class DebugTimer
    {
        static readonly Dictionary<int, KeyValuePair<string, Stopwatch>> running = new Dictionary<int, KeyValuePair<string, Stopwatch>>();
        static int nextId;

        public static int StartMeasure(string name)
        {
            int id = ++nextId;
            running[id] = new KeyValuePair<string, Stopwatch>(name, Stopwatch.StartNew());
            return id;
        }

        public static double FinishMeasure(int id)
        {
            KeyValuePair<string, Stopwatch> m;
            if (!running.TryGetValue(id, out m)) return 0;
            running.Remove(id);
            return m.Value.Elapsed.TotalMilliseconds;
        }
    }
}
