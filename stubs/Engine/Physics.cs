// Engine stand-in (not the real engine): Physics. Plain; it holds only what the game calls.
// Bodies keep shape, position, angle (degrees) and velocity; forces and impulses change velocity; a world step
// applies gravity, moves bodies by their velocity, holds joints, pushes dynamic bodies back out of the solid bodies
// they overlap (dropping the velocity into the surface, with plain Coulomb friction) and reports each contact's
// normal impulse. Point and ray queries test the shapes. No restitution, stacking solver or continuous collision.
// Units: positions in pixels and velocities in pixels a second, as the game gives them; the rest in metres and
// kilograms at 200 pixels a metre (the game's tractor beam turns a velocity change into an impulse as
// mass * change * 0.005): mass = density * area / 200², gravity in m/s², forces in N, impulses in N·s.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    // Collision categories as flags. Names for the same category share one value.
    [Flags]
    public enum PhysicsCollisionGroup
    {
        None = 0, Nothing = 0, NoCollision = 0, DoNotUse = 0,
        Character = 1, Characters = 1, Character1 = 1, Character2 = 1, CharacterGroup2 = 1, CharacterZeroG = 1, NPC = 1,
        Default = 2, Normal = 2, Ground = 2, StaticSolids = 2, Scenery = 2, PlayerAndWorld = 2, Group01 = 2,
        MovableWorld = 4, DynamicGround = 4, OnlyTouchGround = 4, PhysicsObjects = 4, TheEverythingElse = 4, Physicalized = 4,
        Prop = 4, Cart = 4, Group02 = 4, Group2DynamicPhysics = 4,
        SmallProp = 8, DebrisProp = 8, Group3Collidables = 8,
        Items = 16, Collectables = 16, Pickup1 = 16, HeldItems = 16, Weapons = 16, PowerupPickuppablePhysics = 16,
        MetalGeneric = 16, Dynamic = 16, Collision = 16,
        BlackWall = 32, Swapperable = 32,
        SwapperDoesNotCollideWith = 64,
        Ragdolls = 128,
        Exit = 256,
        BlocksCharacters = 512, BlocksNpcs = 512,
        Group04 = 1024, Group4 = 1024, Tangible = 1024,
        CharactersAndItems = Character | Items,
        All = 0x7FFF,
    }

    // Engine-wide collision layers; they are subtracted from each other ("EVERYTHING - SOUND"), so plain ints.
    public static class CollisionGroups
    {
        public const int LEVEL = 1, CHARACTER = 2, BULLET = 4, SOUND = 8, SOUND_BLOCK = 16, EVERYTHING = 31;
    }

    public enum PhysicsBodyType { Static, Dynamic, Concave, Kinematic, KinematicBody = Kinematic }

    public delegate void PhysicsSubUpdateDelegate(float deltaTime);
    public delegate void PhysicsBeginContactDelegate(Vector2D collisionPoint, float velocity, Vector2D normal, Vector2D velA, Vector2D velB, IPhysicsBody bodyA, IPhysicsBody bodyB);
    public delegate void PhysicsEndContactDelegate(IPhysicsBody a, IPhysicsBody b);
    public delegate void PhysicsPostSolveDelegate(IPhysicsBody a, IPhysicsBody b, float contactImpulse);

    public class PhysicsMaterial
    {
        public ISound[] sndCollisionHard, sndCollisionMid, sndCollisionLow, sndFootstep, sndJump, sndLand;
        public ISound sndRoll;
        public float thresholdHard, thresholdMid, thresholdLow, rollThreshold, volumeMultiplier, pitchVariation;
        public bool isSoft, isGround;

        public PhysicsMaterial(ISound[] hard, ISound[] mid, ISound[] low, ISound roll, ISound[] footstep, ISound[] jump, ISound[] land,
            float thresholdHard, float thresholdMid, float thresholdLow, float rollThreshold, float volumeMultiplier, float pitchVariation,
            bool isSoft, bool isGround)
        {
            sndCollisionHard = hard; sndCollisionMid = mid; sndCollisionLow = low; sndRoll = roll;
            sndFootstep = footstep; sndJump = jump; sndLand = land;
            this.thresholdHard = thresholdHard; this.thresholdMid = thresholdMid; this.thresholdLow = thresholdLow;
            this.rollThreshold = rollThreshold; this.volumeMultiplier = volumeMultiplier; this.pitchVariation = pitchVariation;
            this.isSoft = isSoft; this.isGround = isGround;
        }
    }

    public interface IPhysicsWorld
    {
    }

    public interface IPhysicsBody
    {
        Vector2D Position { get; set; }
        Vector2D PositionNonInterpolated { get; }
        Vector2D PositionNonInterpolatedPrev { get; }
        Vector2D Velocity { get; set; }
        float Angle { get; set; }
        float AngularVelocity { get; set; }
        float AngularDamping { get; set; }
        bool FixedRotation { get; set; }
        float Density { get; set; }
        float Mass { get; }
        float Friction { get; set; }
        float FrictionMultiplier { get; set; }
        float Restitution { get; set; }
        bool Enabled { get; set; }
        bool IsAwake { get; set; }
        bool IsStatic { get; set; }
        bool IsSensor { get; set; }
        bool ReverseGravity { get; set; }
        bool AffectsTriggers { get; set; }
        PhysicsBodyType BodyType { get; set; }
        PhysicsCollisionGroup CollisionGroup { get; set; }
        short CollidesWithGroup { get; set; }
        PhysicsMaterial PhysicsMaterial { get; set; }
        Entity ParentEntity { get; set; }
        int SpecialId { get; set; }
        void ApplyForce(Vector2D force);
        void ApplyForce(ref Vector2D force);
        void ApplyLinearImpulse(Vector2D impulse);
        void ApplyLinearImpulse(ref Vector2D impulse);
        void ApplyAngularImpulse(float impulse);
        Vector2D GetWorldPoint(Vector2D localPoint);
        Vector2D GetLocalPoint(Vector2D worldPoint);
        void SetCollidesWithBody(IPhysicsBody other, bool collides);
        void AddOnCollisionEvent(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> handler);
        void ClearOnCollisionEvent();
        void AddOnContactCreatedEvent(Action<IPhysicsBody, IPhysicsBody> handler);
        void ClearOnContactCreatedEvent();
        void UpdateInterpolatedTransformation();
        void DebugRender(ColorF color);
        void Remove();
    }

    internal sealed class PhysicsWorld : IPhysicsWorld
    {
        public Vector2D Gravity { get; set; }
        internal readonly List<PlainBody> Bodies = new List<PlainBody>();
        internal readonly List<JointRecord> Joints = new List<JointRecord>();
        internal readonly List<Contact> Touching = new List<Contact>();
        public PhysicsWorld(Vector2D gravity) { Gravity = gravity; }
    }

    internal sealed class PlainBody : IPhysicsBody
    {
        internal const float PixelsPerMeter = 200f;
        internal PhysicsWorld World;
        internal List<Vector2D[]> Polygons;      // local vertices; null for a circle
        internal float Radius;
        internal bool IsRemoved;
        internal Vector2D Force;
        internal readonly List<IPhysicsBody> IgnoredBodies = new List<IPhysicsBody>();
        internal readonly List<Func<Vector2D, IPhysicsBody, IPhysicsBody, bool>> CollisionHandlers = new List<Func<Vector2D, IPhysicsBody, IPhysicsBody, bool>>();
        internal readonly List<Action<IPhysicsBody, IPhysicsBody>> ContactCreatedHandlers = new List<Action<IPhysicsBody, IPhysicsBody>>();
        Vector2D position, prevPosition;
        float area, boundRadius;   // boundRadius: distance of the farthest shape point from the body origin

        internal PlainBody(PhysicsWorld world, List<Vector2D[]> polygons, float radius, float density, PhysicsCollisionGroup group)
        {
            World = world; Polygons = polygons; Radius = radius; Density = density; CollisionGroup = group;
            Enabled = true; IsAwake = true; AffectsTriggers = true; BodyType = PhysicsBodyType.Dynamic; FrictionMultiplier = 1f; Friction = 0.2f;
            if (polygons == null) { area = (float)Math.PI * radius * radius; boundRadius = radius; }
            else foreach (var p in polygons)
            {
                area += Math.Abs(PolygonArea(p));
                foreach (var v in p) boundRadius = Math.Max(boundRadius, v.Magnitude);
            }
            world.Bodies.Add(this);
        }

        public Vector2D Position { get { return position; } set { position = value; prevPosition = value; } }
        public Vector2D PositionNonInterpolated { get { return position; } }
        public Vector2D PositionNonInterpolatedPrev { get { return prevPosition; } }
        // A body sleeps (does not move) until an impulse, force or non-zero velocity wakes it.
        public Vector2D Velocity { get { return velocity; } set { velocity = value; if (value != Vector2D.Zero) IsAwake = true; } }
        Vector2D velocity;
        public float Angle { get; set; }
        public float AngularVelocity { get; set; }
        public float AngularDamping { get; set; }
        public bool FixedRotation { get; set; }
        public float Density { get; set; }
        public float Mass { get { return Math.Max(1e-6f, Density * area / (PixelsPerMeter * PixelsPerMeter)); } }
        public float Friction { get; set; }
        public float FrictionMultiplier { get; set; }
        public float Restitution { get; set; }
        public bool Enabled { get; set; }
        public bool IsAwake { get; set; }
        public bool IsStatic { get; set; }
        public bool IsSensor { get; set; }
        public bool ReverseGravity { get; set; }
        public bool AffectsTriggers { get; set; }
        public PhysicsBodyType BodyType { get; set; }
        public PhysicsCollisionGroup CollisionGroup { get; set; }
        public short CollidesWithGroup { get; set; }
        public PhysicsMaterial PhysicsMaterial { get; set; }
        public Entity ParentEntity { get; set; }
        public int SpecialId { get; set; }

        internal bool IsDynamic { get { return !IsStatic && (BodyType == PhysicsBodyType.Dynamic); } }
        float Inertia { get { return Mass * Math.Max(1f, area / (float)Math.PI) / (2f * PixelsPerMeter * PixelsPerMeter); } }

        public void ApplyForce(Vector2D force) { if (IsDynamic) { Force += force; IsAwake = true; } }
        public void ApplyForce(ref Vector2D force) { ApplyForce(force); }
        public void ApplyLinearImpulse(Vector2D impulse) { if (IsDynamic) { Velocity += impulse * (PixelsPerMeter / Mass); IsAwake = true; } }
        public void ApplyLinearImpulse(ref Vector2D impulse) { ApplyLinearImpulse(impulse); }
        public void ApplyAngularImpulse(float impulse) { if (IsDynamic && !FixedRotation) AngularVelocity += impulse / Inertia; }

        // Angle is in degrees; local points turn by -Angle (the game's own convention: Rotated(-ToRadians(Angle))).
        public Vector2D GetWorldPoint(Vector2D localPoint) { return position + localPoint.Rotated(-Rad); }
        public Vector2D GetLocalPoint(Vector2D worldPoint) { return (worldPoint - position).Rotated(Rad); }
        float Rad { get { return Angle * (float)Math.PI / 180f; } }

        public void SetCollidesWithBody(IPhysicsBody other, bool collides)
        {
            IgnoredBodies.Remove(other);
            if (!collides) IgnoredBodies.Add(other);
        }
        public void AddOnCollisionEvent(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> handler) { CollisionHandlers.Add(handler); }
        public void ClearOnCollisionEvent() { CollisionHandlers.Clear(); }
        public void AddOnContactCreatedEvent(Action<IPhysicsBody, IPhysicsBody> handler) { ContactCreatedHandlers.Add(handler); }
        public void ClearOnContactCreatedEvent() { ContactCreatedHandlers.Clear(); }
        public void UpdateInterpolatedTransformation() { }
        public void DebugRender(ColorF color) { }

        public void Remove()
        {
            if (IsRemoved) return;
            IsRemoved = true;
            World.Bodies.Remove(this);
            World.Joints.RemoveAll(j => j.BodyA == this || j.BodyB == this);
        }

        internal bool Moves { get { return Enabled && IsAwake && !IsStatic && BodyType != PhysicsBodyType.Static && BodyType != PhysicsBodyType.Concave; } }

        internal void StepVelocity(float dt, Vector2D gravity)
        {
            prevPosition = position;
            if (Moves && BodyType == PhysicsBodyType.Dynamic)
            {
                Velocity += ((ReverseGravity ? -gravity : gravity) + Force / Mass) * (PixelsPerMeter * dt);
                if (AngularDamping > 0) AngularVelocity *= 1f / (1f + dt * AngularDamping);
            }
            Force = Vector2D.Zero;
        }

        internal void StepPosition(float dt)
        {
            if (!Moves) return;
            position += Velocity * dt;
            if (!FixedRotation) Angle += AngularVelocity * dt;
            else AngularVelocity = 0;
        }

        // Moves the body without touching its previous position (the solver's push-outs).
        internal void Shift(Vector2D offset) { position += offset; }

        // The bodies that move as one with this one (welded together), itself first.
        internal List<PlainBody> Rigid = new List<PlainBody>();
        internal bool Held;   // body B of a prismatic joint: the joint, not contacts, places it
        internal float RigidMass { get { return MassOf(Rigid); } }

        internal static float MassOf(List<PlainBody> bodies) { float m = 0; foreach (var b in bodies) m += b.Mass; return m; }

        // The share of a push or pull that side A takes: all of it when B cannot move, none when A cannot, else B's
        // share of their masses.
        internal static float ShareOfA(bool aFree, bool bFree, float ma, float mb) { return !bFree ? 1f : !aFree ? 0f : mb / (ma + mb); }

        // Separation of two overlapping bodies: the unit normal from a towards b and the depth along it that takes
        // them apart (the least separating-axis overlap, the deepest over the shapes' pieces). False when apart.
        internal static bool Penetration(PlainBody a, PlainBody b, out Vector2D normal, out float depth)
        {
            normal = Vector2D.Zero; depth = 0;
            float reach = a.boundRadius + b.boundRadius;
            if ((a.position - b.position).MagnitudeSq > reach * reach) return false;
            foreach (var pa in a.Pieces())
                foreach (var pb in b.Pieces())
                {
                    Vector2D n; float d;
                    if (PieceOverlap(pa, pb, out n, out d) && d > depth) { normal = n; depth = d; }
                }
            return depth > 0;
        }

        // A convex polygon (world vertices) or a circle (V null).
        struct Piece { public Vector2D[] V; public Vector2D C; public float R; }

        IEnumerable<Piece> Pieces()
        {
            if (Polygons == null) { yield return new Piece { C = position, R = Radius }; yield break; }
            foreach (var w in WorldPolygons())
            {
                Vector2D c = Vector2D.Zero;
                foreach (var v in w) c += v;
                yield return new Piece { V = w, C = c / w.Length };
            }
        }

        static bool PieceOverlap(Piece p, Piece q, out Vector2D normal, out float depth)
        {
            normal = Vector2D.Zero; depth = float.MaxValue;
            Vector2D between = q.C - p.C;
            var axes = new List<Vector2D>();
            if (p.V == null && q.V == null) axes.Add(between.MagnitudeSq > 1e-8f ? between.Normalized : new Vector2D(0, 1));
            AddAxes(p, q, axes);
            AddAxes(q, p, axes);
            foreach (var axis in axes)
            {
                float pMin, pMax, qMin, qMax;
                Project(p, axis, out pMin, out pMax);
                Project(q, axis, out qMin, out qMax);
                float overlap = Math.Min(pMax - qMin, qMax - pMin);
                if (overlap <= 0) return false;
                if (overlap < depth) { depth = overlap; normal = axis; }
            }
            if (normal * between < 0) normal = -normal;
            return true;
        }

        // Edge normals of a polygon; for a circle, the axis towards the other polygon's nearest corner.
        static void AddAxes(Piece p, Piece other, List<Vector2D> axes)
        {
            if (p.V == null)
            {
                if (other.V == null) return;
                Vector2D nearest = other.V[0];
                foreach (var v in other.V) if ((v - p.C).MagnitudeSq < (nearest - p.C).MagnitudeSq) nearest = v;
                if ((nearest - p.C).MagnitudeSq > 1e-8f) axes.Add((nearest - p.C).Normalized);
                return;
            }
            for (int i = 0; i < p.V.Length; i++)
            {
                Vector2D e = p.V[(i + 1) % p.V.Length] - p.V[i];
                if (e.MagnitudeSq > 1e-8f) axes.Add(new Vector2D(-e.Y, e.X).Normalized);
            }
        }

        static void Project(Piece p, Vector2D axis, out float min, out float max)
        {
            if (p.V == null) { float c = p.C * axis; min = c - p.R; max = c + p.R; return; }
            min = max = p.V[0] * axis;
            foreach (var v in p.V) { float d = v * axis; min = Math.Min(min, d); max = Math.Max(max, d); }
        }

        // World-space vertices of each polygon.
        internal IEnumerable<Vector2D[]> WorldPolygons()
        {
            foreach (var p in Polygons)
            {
                var w = new Vector2D[p.Length];
                for (int i = 0; i < p.Length; i++) w[i] = GetWorldPoint(p[i]);
                yield return w;
            }
        }

        internal bool Contains(Vector2D point)
        {
            if ((point - position).MagnitudeSq > boundRadius * boundRadius) return false;
            if (Polygons == null) return (point - position).MagnitudeSq <= Radius * Radius;
            foreach (var w in WorldPolygons())
                if (PointInPolygon(w, point)) return true;
            return false;
        }

        // Nearest entry of the segment a->b into this body: fraction along the segment, point and outward normal.
        // A segment that starts inside a shape does not hit that shape (as in Box2D).
        internal bool RayCast(Vector2D a, Vector2D b, out float fraction, out Vector2D point, out Vector2D normal)
        {
            fraction = float.MaxValue; point = b; normal = Vector2D.Zero;
            Vector2D d = b - a;
            float len2 = d.MagnitudeSq, along = len2 > 0 ? Math.Max(0f, Math.Min(1f, ((position - a) * d) / len2)) : 0f;
            if ((a + d * along - position).MagnitudeSq > boundRadius * boundRadius) return false;
            if (Polygons == null)
            {
                Vector2D s = a - position;
                float c = s.MagnitudeSq - Radius * Radius;
                float rr = d.MagnitudeSq;
                if (c < 0 || rr < 1e-12f) return false;
                float sd = s * d, sigma = sd * sd - rr * c;
                if (sigma < 0) return false;
                float t = -(sd + (float)Math.Sqrt(sigma)) / rr;
                if (t < 0 || t > 1) return false;
                fraction = t; point = a + d * t;
                normal = (point - position).Normalized;
                return true;
            }
            bool hit = false;
            foreach (var w in WorldPolygons())
            {
                if (PointInPolygon(w, a)) continue;
                float sign = PolygonArea(w) >= 0 ? 1f : -1f;
                for (int i = 0; i < w.Length; i++)
                {
                    Vector2D p = w[i], e = w[(i + 1) % w.Length] - p;
                    Vector2D n = new Vector2D(e.Y, -e.X) * sign; // outward for counter-clockwise order
                    float den = d.X * e.Y - d.Y * e.X;
                    if (Math.Abs(den) < 1e-12f || d * n >= 0) continue;
                    Vector2D ap = p - a;
                    float t = (ap.X * e.Y - ap.Y * e.X) / den, u = (ap.X * d.Y - ap.Y * d.X) / den;
                    if (t < 0 || t > 1 || u < 0 || u > 1 || t >= fraction) continue;
                    fraction = t; point = a + d * t; normal = n.Normalized; hit = true;
                }
            }
            return hit;
        }

        internal static float PolygonArea(Vector2D[] p)
        {
            float a = 0;
            for (int i = 0; i < p.Length; i++) { var q = p[(i + 1) % p.Length]; a += p[i].X * q.Y - q.X * p[i].Y; }
            return a / 2f;
        }

        // Whether the two bodies' shapes overlap: a circle reaches into a shape, or a polygon's corner lies in
        // the other shape, or two edges cross.
        internal static bool Overlap(PlainBody a, PlainBody b)
        {
            float reach = a.boundRadius + b.boundRadius;
            if ((a.position - b.position).MagnitudeSq > reach * reach) return false;
            if (a.Polygons == null) return b.Contains(a.position) || (b.ClosestBoundaryPoint(a.position) - a.position).MagnitudeSq < a.Radius * a.Radius;
            if (b.Polygons == null) return Overlap(b, a);
            foreach (var pa in a.WorldPolygons())
                foreach (var pb in b.WorldPolygons())
                {
                    foreach (var v in pa) if (PointInPolygon(pb, v)) return true;
                    foreach (var v in pb) if (PointInPolygon(pa, v)) return true;
                    for (int i = 0; i < pa.Length; i++)
                        for (int j = 0; j < pb.Length; j++)
                            if (SegmentsCross(pa[i], pa[(i + 1) % pa.Length], pb[j], pb[(j + 1) % pb.Length])) return true;
                }
            return false;
        }

        static bool SegmentsCross(Vector2D p1, Vector2D p2, Vector2D q1, Vector2D q2)
        {
            Vector2D r = p2 - p1, s = q2 - q1, qp = q1 - p1;
            float den = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(den) < 1e-12f) return false;
            float t = (qp.X * s.Y - qp.Y * s.X) / den, u = (qp.X * r.Y - qp.Y * r.X) / den;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        // The point of this body's outline nearest to the given point.
        internal Vector2D ClosestBoundaryPoint(Vector2D point)
        {
            if (Polygons == null)
            {
                Vector2D d = point - position;
                return d.MagnitudeSq > 0 ? position + d.Normalized * Radius : position + new Vector2D(0, Radius);
            }
            Vector2D best = position;
            float bestDist = float.MaxValue;
            foreach (var w in WorldPolygons())
                for (int i = 0; i < w.Length; i++)
                {
                    Vector2D p = w[i], e = w[(i + 1) % w.Length] - p;
                    float len2 = e.MagnitudeSq, t = len2 > 0 ? Math.Max(0f, Math.Min(1f, ((point - p) * e) / len2)) : 0f;
                    Vector2D c = p + e * t;
                    float dist = (c - point).MagnitudeSq;
                    if (dist < bestDist) { bestDist = dist; best = c; }
                }
            return best;
        }

        internal static bool PointInPolygon(Vector2D[] p, Vector2D pt)
        {
            bool inside = false;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
                if ((p[i].Y > pt.Y) != (p[j].Y > pt.Y) && pt.X < (p[j].X - p[i].X) * (pt.Y - p[i].Y) / (p[j].Y - p[i].Y) + p[i].X)
                    inside = !inside;
            return inside;
        }
    }

    public static class PhysicsManager
    {
        public const PhysicsCollisionGroup PHYSICSTYPE_INACTIVE = PhysicsCollisionGroup.None;
        public static readonly PhysicsCore Core = new PhysicsCore();
        public static readonly PhysicsJointFactory JointFactory = new PhysicsJointFactory();

        // One frame of the current world (called by the Scene each frame). It also advances the sound players, by
        // real time: frames are a fixed 1/60 s (the run loop's contract).
        internal static void StepFrame(float dt)
        {
            Core.Step(dt);
            SoundManager.Core.Update(dt, 1f / 60f);
        }

        public class PhysicsCore
        {
            PhysicsWorld world = new PhysicsWorld(Vector2D.Zero);
            readonly Dictionary<int, int> groupCollidesWith = new Dictionary<int, int>();

            public event PhysicsSubUpdateDelegate PhysicsSubUpdateNotifier;
            public event PhysicsSubUpdateDelegate PhysicsAfterUpdateNotifier;
            public event PhysicsBeginContactDelegate PhysicsBeginContactNotifier;
            public event PhysicsEndContactDelegate PhysicsEndContactNotifier;
            public event PhysicsPostSolveDelegate PhysicsPostSolveNotifier;

            public IPhysicsWorld CurrentWorld { get { return world; } set { world = (PhysicsWorld)value ?? new PhysicsWorld(Vector2D.Zero); } }
            public Vector2D Gravity { get { return world.Gravity; } set { world.Gravity = value; } }

            public IPhysicsWorld CreateWorld(Vector2D gravity) { return new PhysicsWorld(gravity); }
            public void SetGroupCollidesWith(int group, int collidesWith) { groupCollidesWith[group] = collidesWith; }

            public void ClearAllEventSubscriptions()
            {
                PhysicsSubUpdateNotifier = null; PhysicsAfterUpdateNotifier = null; PhysicsBeginContactNotifier = null;
                PhysicsEndContactNotifier = null; PhysicsPostSolveNotifier = null;
            }

            internal void Step(float dt)
            {
                var sub = PhysicsSubUpdateNotifier;
                if (sub != null) sub(dt);
                var w = world;
                var joints = w.Joints.ToArray();
                var bodies = w.Bodies.ToArray();
                foreach (var b in bodies) { b.Rigid = new List<PlainBody> { b }; b.Held = false; }
                foreach (var j in joints) j.Join();
                foreach (var j in joints) j.BeforeStep();
                foreach (var b in bodies) b.StepVelocity(dt, w.Gravity);
                foreach (var j in joints) j.ShareVelocity();
                foreach (var b in bodies) b.StepPosition(dt);
                for (int i = 0; i < 4; i++)
                    foreach (var j in joints) j.AfterStep(dt);
                UpdateContacts(w, dt);
                var after = PhysicsAfterUpdateNotifier;
                if (after != null) after(dt);
            }

            // Two bodies begin touching when their shapes start to overlap and end when they stop (or one is
            // removed). Pairs of non-dynamic bodies, pairs told not to collide, pairs in the same negative group and
            // pairs joined by a joint that does not collide connected bodies are left out. The normal points from
            // body A to body B, at the point of B's outline nearest to A.
            // A touching pair is solid unless one is a sensor or has no collision category, or a collision handler
            // of either body said no when they began touching. Two dynamic bodies are solid only between a character
            // and a movable-world body (a box to push). Each step the dynamic body (with what is welded to it) is
            // pushed back out; a pair that stays overlapping (squeezed) is reported with the impulse it would take to
            // part them in one step. A moving body that touches a still or sleeping one wakes it.
            void UpdateContacts(PhysicsWorld w, float dt)
            {
                var now = new List<Contact>();
                var bodies = w.Bodies.ToArray();
                for (int i = 0; i < bodies.Length; i++)
                    for (int j = i + 1; j < bodies.Length; j++)
                    {
                        PlainBody a = bodies[i], b = bodies[j];
                        if (!a.Enabled || !b.Enabled || (!a.IsDynamic && !b.IsDynamic)) continue;
                        if (a.IgnoredBodies.Contains(b) || b.IgnoredBodies.Contains(a)) continue;
                        if (a.CollidesWithGroup < 0 && a.CollidesWithGroup == b.CollidesWithGroup) continue;
                        if (!PlainBody.Overlap(a, b)) continue;
                        if (w.Joints.Exists(k => !k.CollideConnected && ((k.BodyA == a && k.BodyB == b) || (k.BodyA == b && k.BodyB == a)))) continue;
                        if (!a.IsDynamic) { var t = a; a = b; b = t; } // a moving body is body A
                        now.Add(w.Touching.Find(t => t.A == a && t.B == b) ?? new Contact(a, b));
                    }
                var begin = PhysicsBeginContactNotifier;
                foreach (var c in now)
                {
                    if (w.Touching.Contains(c)) continue;
                    Vector2D point = c.B.ClosestBoundaryPoint(c.A.Position), normal = point - c.A.Position;
                    normal = normal.MagnitudeSq > 0 ? normal.Normalized : Vector2D.Zero;
                    if (begin != null) begin(point, (c.A.Velocity - c.B.Velocity).Magnitude, normal, c.A.Velocity, c.B.Velocity, c.A, c.B);
                    // Each body's own handlers (sensors, door checkers) get the pair with their own body first.
                    bool solid = true;
                    for (int k = 0; k < 2; k++)
                    {
                        PlainBody own = k == 0 ? c.A : c.B, other = k == 0 ? c.B : c.A;
                        foreach (var h in own.CollisionHandlers.ToArray()) solid &= h(point, own, other);
                        foreach (var h in own.ContactCreatedHandlers.ToArray()) h(own, other);
                    }
                    c.Solid = solid && !c.A.IsSensor && !c.B.IsSensor && c.A.CollisionGroup != 0 && c.B.CollisionGroup != 0 &&
                        (!c.B.IsDynamic || IsPushPair(c.A, c.B) || IsPushPair(c.B, c.A));
                }
                var end = PhysicsEndContactNotifier;
                foreach (var c in w.Touching)
                    if (!now.Contains(c) && end != null) end(c.A, c.B);
                w.Touching.Clear();
                w.Touching.AddRange(now);

                var solids = now.FindAll(c => c.Solid && !c.A.IsRemoved && !c.B.IsRemoved && c.A.Rigid[0] != c.B.Rigid[0]);
                foreach (var c in solids)
                {
                    c.Impulse = 0;
                    if (c.A.Moves != c.B.Moves && (c.B.Moves ? c.B.Velocity : c.A.Velocity) != Vector2D.Zero) { c.A.IsAwake = true; c.B.IsAwake = true; }
                }
                for (int i = 0; i < 4; i++)
                    foreach (var c in solids) Resolve(c, 0f);
                var post = PhysicsPostSolveNotifier;
                foreach (var c in solids)
                {
                    Resolve(c, dt);
                    if (post != null && c.Impulse > 0) post(c.A, c.B, c.Impulse);
                }
            }

            static bool IsPushPair(PlainBody a, PlainBody b)
            {
                return (a.CollisionGroup & PhysicsCollisionGroup.Character) != 0 && (b.CollisionGroup & PhysicsCollisionGroup.MovableWorld) != 0;
            }

            // Pushes the pair apart, each side by the other's share of their masses (a non-dynamic or joint-held body
            // does not move), and drops their velocity into each other, with friction along the surface. With a
            // time step given, it only reports what is still overlapping.
            static void Resolve(Contact c, float squeezedStep)
            {
                PlainBody a = c.A, b = c.B;
                Vector2D n; float depth;
                if ((!a.Moves && !b.Moves) || !PlainBody.Penetration(a, b, out n, out depth)) return;
                bool aFree = a.Moves && !a.Held, bFree = b.IsDynamic && b.Moves && !b.Held;
                if (!aFree && !bFree) return;
                float ma = a.RigidMass, mb = b.RigidMass;
                float shareA = PlainBody.ShareOfA(aFree, bFree, ma, mb);
                float reduced = !bFree ? ma : !aFree ? mb : ma * mb / (ma + mb);
                if (squeezedStep > 0)
                {
                    if (depth > 0.5f) c.Impulse += reduced * depth / squeezedStep / PlainBody.PixelsPerMeter;
                    return;
                }
                foreach (var r in a.Rigid) r.Shift(n * (-depth * shareA));
                foreach (var r in b.Rigid) r.Shift(n * (depth * (1f - shareA)));
                Vector2D relative = a.Velocity - b.Velocity;
                float into = relative * n;
                if (into <= 0) return;
                Vector2D tangent = relative - n * into, change = n * into;
                float slide = tangent.Magnitude, mu = (float)Math.Sqrt(Math.Max(0f, a.Friction * b.Friction)) * a.FrictionMultiplier * b.FrictionMultiplier;
                if (slide > 0 && mu > 0) change += tangent * (Math.Min(slide, mu * into) / slide);
                foreach (var r in a.Rigid) r.Velocity -= change * shareA;
                foreach (var r in b.Rigid) r.Velocity += change * (1f - shareA);
                c.Impulse += reduced * into / PlainBody.PixelsPerMeter;
            }

            public IPhysicsBody CreateBody2D(List<Vector2D[]> polygons, float density, PhysicsCollisionGroup group)
            {
                return new PlainBody(world, polygons.ConvertAll(p => (Vector2D[])p.Clone()), 0, density, group);
            }
            public IPhysicsBody CreateBody2D(Vector2D[] polygon, float density, PhysicsCollisionGroup group)
            {
                return new PlainBody(world, new List<Vector2D[]> { (Vector2D[])polygon.Clone() }, 0, density, group);
            }
            public IPhysicsBody CreateBody2DFromConcave(Vector2D[] polygon, float density, PhysicsCollisionGroup group)
            {
                return polygon.Length > 3 ? CreateBody2D(DecomposeConcave(polygon), density, group) : CreateBody2D(polygon, density, group);
            }
            public IPhysicsBody CreateBody2DRectangle(float width, float height, float density, PhysicsCollisionGroup group)
            {
                float hw = width / 2f, hh = height / 2f;
                return CreateBody2D(new[] { new Vector2D(-hw, -hh), new Vector2D(hw, -hh), new Vector2D(hw, hh), new Vector2D(-hw, hh) }, density, group);
            }
            // The rectangle's corners around its centre become the local shape.
            public IPhysicsBody CreateBody2DRectangle(OBRect2D rect, float density, PhysicsCollisionGroup group)
            {
                Vector2D[] corners = rect.GetCornerArray();
                Vector2D centre = Vector2D.Zero;
                foreach (var c in corners) centre += c;
                centre = centre / corners.Length;
                var local = new Vector2D[corners.Length];
                for (int i = 0; i < corners.Length; i++) local[i] = corners[i] - centre;
                return CreateBody2D(local, density, group);
            }
            public IPhysicsBody CreateBody2DCircle(float radius, float density, PhysicsCollisionGroup group)
            {
                return new PlainBody(world, null, radius, density, group);
            }

            // Splits a simple polygon into triangles (ear clipping); a convex one stays whole.
            public List<Vector2D[]> DecomposeConcave(Vector2D[] polygon)
            {
                var result = new List<Vector2D[]>();
                var v = new List<Vector2D>(polygon);
                if (v.Count < 3) return result;
                int turns = 0;
                for (int i = 0; i < v.Count; i++)
                {
                    Vector2D a = v[i], b = v[(i + 1) % v.Count], c = v[(i + 2) % v.Count];
                    turns += Math.Sign((b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X));
                }
                if (Math.Abs(turns) == v.Count) { result.Add(v.ToArray()); return result; }
                if (PlainBody.PolygonArea(polygon) < 0) v.Reverse();
                int guard = v.Count * v.Count;
                while (v.Count > 3 && guard-- > 0)
                {
                    for (int i = 0; i < v.Count; i++)
                    {
                        Vector2D a = v[(i + v.Count - 1) % v.Count], b = v[i], c = v[(i + 1) % v.Count];
                        if ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X) <= 0) continue;
                        var tri = new[] { a, b, c };
                        bool ear = true;
                        foreach (var p in v)
                            if (p != a && p != b && p != c && PlainBody.PointInPolygon(tri, p)) { ear = false; break; }
                        if (!ear) continue;
                        result.Add(tri);
                        v.RemoveAt(i);
                        break;
                    }
                }
                if (v.Count >= 3) result.Add(v.ToArray());
                return result;
            }

            IEnumerable<PlainBody> Candidates(PhysicsCollisionGroup mask, Func<IPhysicsBody, bool> filter)
            {
                foreach (var b in world.Bodies.ToArray())
                    if (b.Enabled && !b.IsRemoved && (b.CollisionGroup & mask) != 0 && (filter == null || filter(b)))
                        yield return b;
            }

            public IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup mask)
            {
                return CheckForCollisions(point, mask, null);
            }
            public IPhysicsBody CheckForCollisions(Vector2D point, PhysicsCollisionGroup mask, Func<IPhysicsBody, bool> filter)
            {
                foreach (var b in Candidates(mask, filter))
                    if (b.Contains(point)) return b;
                return null;
            }

            // Nearest body that the segment a->b enters; point/normal of the hit (b and zero on a miss).
            public IPhysicsBody CheckForRayCollisions(Vector2D a, Vector2D b, PhysicsCollisionGroup mask, Func<IPhysicsBody, bool> filter, out Vector2D point, out Vector2D normal)
            {
                PlainBody best = null;
                float bestFraction = float.MaxValue;
                point = b; normal = Vector2D.Zero;
                foreach (var body in Candidates(mask, filter))
                {
                    float f; Vector2D p, n;
                    if (body.RayCast(a, b, out f, out p, out n) && f < bestFraction)
                    {
                        best = body; bestFraction = f; point = p; normal = n;
                    }
                }
                return best;
            }
            public IPhysicsBody CheckForRayCollisions(Vector2D a, Vector2D b, PhysicsCollisionGroup mask, out Vector2D point, out Vector2D normal, Func<IPhysicsBody, bool> filter)
            {
                return CheckForRayCollisions(a, b, mask, filter, out point, out normal);
            }

            // Pushes bodies of the group within the radius away from the centre (negative strength pulls).
            public void CreateExplosion(Vector2D centre, float radius, float strength, PhysicsCollisionGroup mask, Entity ignore)
            {
                foreach (var b in Candidates(mask, null))
                {
                    if (ignore != null && b.ParentEntity == ignore) continue;
                    Vector2D d = b.Position - centre;
                    float dist = d.Magnitude;
                    if (dist > radius || dist < 1e-4f) continue;
                    b.ApplyLinearImpulse(d / dist * (strength * (1f - dist / radius)));
                }
            }
            public void CreateImplosion(Vector2D centre, float radius, float strength, PhysicsCollisionGroup mask, Entity ignore)
            {
                CreateExplosion(centre, radius, -strength, mask, ignore);
            }

            internal void AddJoint(JointRecord j) { world.Joints.Add(j); }
            internal void RemoveJoint(JointRecord j) { foreach (var b in new[] { j.BodyA, j.BodyB }) if (b != null) b.World.Joints.Remove(j); }
        }

        public class PhysicsJointFactory
        {
            public IRevoluteJoint RevoluteJoint(IPhysicsBody a, IPhysicsBody b, Vector2D worldAnchor)
            {
                return RevoluteJoint(a, b, a.GetLocalPoint(worldAnchor), b.GetLocalPoint(worldAnchor));
            }
            public IRevoluteJoint RevoluteJoint(IPhysicsBody a, IPhysicsBody b, Vector2D localAnchorA, Vector2D localAnchorB)
            {
                var j = new RevoluteJointRecord(a, b) { LocalAnchorA = localAnchorA, LocalAnchorB = localAnchorB };
                Core.AddJoint(j);
                return j;
            }
            public IPrismaticJoint PrismaticJoint(IPhysicsBody a, IPhysicsBody b, Vector2D anchor, Vector2D axis)
            {
                var j = new PrismaticJointRecord(a, b, anchor, axis);
                Core.AddJoint(j);
                return j;
            }
            public IWeldJoint WeldJoint(IPhysicsBody a, IPhysicsBody b, Vector2D anchor)
            {
                var j = new WeldJointRecord(a, b, anchor);
                Core.AddJoint(j);
                return j;
            }
        }
    }

    internal sealed class Contact
    {
        internal readonly PlainBody A, B;
        internal bool Solid;
        internal float Impulse;
        internal Contact(PlainBody a, PlainBody b) { A = a; B = b; }
    }

    // Joints hold their bodies plainly: a weld keeps body B's origin at its anchor on body A, with their angles locked
    // (the two move as one); a revolute joint keeps its two anchors together; a prismatic joint keeps B on its axis.
    // Joined bodies share their velocity, and an anchor that drifts is pulled back, split by mass (a non-dynamic
    // body does not move). Making a joint wakes its bodies.
    internal abstract class JointRecord
    {
        internal readonly PlainBody BodyA, BodyB;
        internal bool IsRemoved;
        protected JointRecord(IPhysicsBody a, IPhysicsBody b)
        {
            BodyA = a as PlainBody; BodyB = b as PlainBody;
            if (Active) { BodyA.IsAwake = true; BodyB.IsAwake = true; }
        }
        public bool CollideConnected { get; set; }
        public void Remove() { if (!IsRemoved) { IsRemoved = true; PhysicsManager.Core.RemoveJoint(this); } }
        internal bool Active { get { return !IsRemoved && BodyA != null && BodyB != null; } }
        internal virtual void Join() { }
        internal virtual void BeforeStep() { }
        internal virtual void AfterStep(float dt) { }

        static bool Free(PlainBody b) { return b.IsDynamic && !b.Held; }

        // The momentum-weighted velocity of the free bodies of both sides (a non-dynamic side's own velocity wins).
        internal virtual void ShareVelocity()
        {
            if (!Active) return;
            var all = new List<PlainBody>(BodyA.Rigid);
            if (BodyB.Rigid != BodyA.Rigid) all.AddRange(BodyB.Rigid);
            Vector2D momentum = Vector2D.Zero;
            float mass = 0;
            foreach (var b in all) if (Free(b)) { momentum += b.Velocity * b.Mass; mass += b.Mass; }
            if (mass == 0) return;
            Vector2D v = !Free(BodyA) ? BodyA.Velocity : !Free(BodyB) ? BodyB.Velocity : momentum / mass;
            foreach (var b in all) if (Free(b)) b.Velocity = v;
        }

        // Moves side A by the error (B's anchor less A's) and side B back against it, split by mass.
        protected void Pull(Vector2D error, List<PlainBody> sideA, List<PlainBody> sideB)
        {
            bool aFree = Free(BodyA), bFree = Free(BodyB);
            if (!aFree && !bFree) return;
            float share = PlainBody.ShareOfA(aFree, bFree, PlainBody.MassOf(sideA), PlainBody.MassOf(sideB));
            foreach (var b in sideA) b.Shift(error * share);
            foreach (var b in sideB) b.Shift(error * (share - 1f));
        }
    }

    public interface IRevoluteJoint
    {
        Vector2D LocalAnchorA { get; set; }
        Vector2D LocalAnchorB { get; set; }
        float LowerLimit { get; set; }
        float UpperLimit { get; set; }
        bool LimitEnabled { get; set; }
        bool CollideConnected { get; set; }
        int SpecialId { get; set; }
        bool MotorEnabled { get; set; }
        float MaxMotorTorque { get; set; }
        float JointAngle { get; }
        void SetMotorRotationSmooth(float targetAngle, float speed);
        void SetMotorRotationForAnim(float targetAngle, float speed);
        void Remove();
    }

    internal sealed class RevoluteJointRecord : JointRecord, IRevoluteJoint
    {
        readonly float referenceAngle;
        public RevoluteJointRecord(IPhysicsBody a, IPhysicsBody b) : base(a, b) { referenceAngle = b.Angle - a.Angle; }
        internal override void AfterStep(float dt)
        {
            if (Active && BodyA.Rigid != BodyB.Rigid) Pull(BodyB.GetWorldPoint(LocalAnchorB) - BodyA.GetWorldPoint(LocalAnchorA), BodyA.Rigid, BodyB.Rigid);
        }
        public Vector2D LocalAnchorA { get; set; }
        public Vector2D LocalAnchorB { get; set; }
        public int SpecialId { get; set; }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool LimitEnabled { get; set; }
        public bool MotorEnabled { get; set; }
        public float MotorSpeed { get; set; }
        public float MaxMotorTorque { get; set; }
        public float MotorTargetAngle { get; private set; }
        // Radians, from the bodies' angles relative to when the joint was made.
        public float JointAngle { get { return (BodyB.Angle - BodyA.Angle - referenceAngle) * (float)Math.PI / 180f; } }
        public void SetMotorRotationSmooth(float targetAngle, float speed) { MotorEnabled = true; MotorTargetAngle = targetAngle; MotorSpeed = speed; }
        public void SetMotorRotationForAnim(float targetAngle, float speed) { SetMotorRotationSmooth(targetAngle, speed); }
    }

    public interface IPrismaticJoint
    {
        float LowerLimit { get; set; }
        float UpperLimit { get; set; }
        bool LimitEnabled { get; set; }
        bool MotorEnabled { get; set; }
        float MotorSpeed { get; set; }
        float MaxMotorForce { get; set; }
        float JointTranslation { get; }
        void Remove();
    }

    internal sealed class PrismaticJointRecord : JointRecord, IPrismaticJoint
    {
        readonly Vector2D localAnchorA, axis;
        readonly Vector2D startOffset;
        float stepStart;
        public PrismaticJointRecord(IPhysicsBody a, IPhysicsBody b, Vector2D anchor, Vector2D axis) : base(a, b)
        {
            localAnchorA = anchor; this.axis = axis.MagnitudeSq > 0 ? axis.Normalized : new Vector2D(1, 0);
            startOffset = b.Position - a.GetWorldPoint(anchor);
        }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool LimitEnabled { get; set; }
        public bool MotorEnabled { get; set; }
        public float MotorSpeed { get; set; }
        public float MaxMotorForce { get; set; }
        // Distance body B has moved along the axis since the joint was made.
        public float JointTranslation { get { return (BodyB.Position - BodyA.GetWorldPoint(localAnchorA) - startOffset) * axis; } }

        internal override void Join() { if (Active) BodyB.Held = true; }
        internal override void ShareVelocity() { }

        // An enabled motor moves body B along the axis at MotorSpeed (units a second), and after the step body B
        // is put back on the axis line, within the limits where enabled.
        internal override void BeforeStep()
        {
            if (!Active || BodyB.IsStatic) return;
            stepStart = JointTranslation;
            if (MotorEnabled) BodyB.Velocity = axis * MotorSpeed;
        }

        internal override void AfterStep(float dt)
        {
            if (!Active || BodyB.IsStatic) return;
            float t = MotorEnabled ? stepStart + MotorSpeed * dt : JointTranslation;
            if (LimitEnabled) t = Math.Max(LowerLimit, Math.Min(UpperLimit, t));
            BodyB.Position = BodyA.GetWorldPoint(localAnchorA) + startOffset + axis * t;
            BodyB.Velocity = MotorEnabled ? axis * ((t - stepStart) / dt) : axis * (BodyB.Velocity * axis);
        }
    }

    public interface IWeldJoint
    {
        void Remove();
    }

    internal sealed class WeldJointRecord : JointRecord, IWeldJoint
    {
        readonly float referenceAngle;
        public WeldJointRecord(IPhysicsBody a, IPhysicsBody b, Vector2D anchor) : base(a, b)
        {
            Anchor = anchor;
            referenceAngle = b.Angle - a.Angle;
        }
        // Where body B's origin sits on body A, in A's frame (the game places the player's wheel and the cart's
        // bottom so).
        public Vector2D Anchor { get; private set; }

        // Two dynamic bodies welded together move as one (their Rigid lists merge).
        internal override void Join()
        {
            if (!Active || !BodyA.IsDynamic || !BodyB.IsDynamic || BodyA.Rigid == BodyB.Rigid) return;
            var merged = BodyA.Rigid;
            merged.AddRange(BodyB.Rigid);
            foreach (var b in merged) b.Rigid = merged;
        }

        // The body that cannot turn keeps its angle; the other turns with it.
        internal override void AfterStep(float dt)
        {
            if (!Active) return;
            if (BodyA.FixedRotation && !BodyB.FixedRotation) BodyB.Angle = BodyA.Angle + referenceAngle;
            else BodyA.Angle = BodyB.Angle - referenceAngle;
            Pull(BodyB.Position - BodyA.GetWorldPoint(Anchor), new List<PlainBody> { BodyA }, new List<PlainBody> { BodyB });
        }
    }

    // Hands out collision layers to characters from a fixed pool; every character layer is in the Character category.
    public class PhysicsCharacterManager
    {
        const int LayerCount = 32;
        int layersInUse;
        public int LayersAvailable { get { return LayerCount - layersInUse; } }
        public PhysicsCollisionGroup GetCharacterGroup()
        {
            if (layersInUse < LayerCount) layersInUse++;
            return PhysicsCollisionGroup.Character;
        }
        public void FreeCharacterGroup(PhysicsCollisionGroup group)
        {
            if (layersInUse > 0) layersInUse--;
        }
    }

    // An entity driven by one physics body: the entity follows the body each update; a position or angle set on
    // the entity by code moves the body.
    public class Physicalized : Entity
    {
        IPhysicsBody body;
        Vector3D syncedPosition;
        float syncedAngle;
        protected Vector2D scaleMult = new Vector2D(1, 1);

        public Physicalized() { Density = 1f; }
        public Physicalized(Vector3D position, float width, float height, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
        {
            CreateRectangle(position, width, height, density, group, sleepUntilCollision);
        }
        public Physicalized(Vector3D position, float radius, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
        {
            CreateSphere(position, radius, density, group, sleepUntilCollision);
        }

        public IPhysicsBody PhysicsBody { get { return body; } }
        public float Density { get; set; }
        public float Friction { get { return body != null ? body.Friction : friction; } set { friction = value; if (body != null) body.Friction = value; } }
        public float Restitution { get { return body != null ? body.Restitution : restitution; } set { restitution = value; if (body != null) body.Restitution = value; } }
        float friction = 0.2f, restitution;
        public bool PositionCanBeReseted { get; set; }
        public bool NotGrabbedByTractorBeams { get; set; }

        public void CreateRectangle(Vector3D position, float width, float height, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
        {
            SetBody(PhysicsManager.Core.CreateBody2DRectangle(width, height, density, group), position, density, sleepUntilCollision);
        }
        public void CreateSphere(Vector3D position, float radius, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
        {
            SetBody(PhysicsManager.Core.CreateBody2DCircle(radius, density, group), position, density, sleepUntilCollision);
        }
        public void CreateBodyFromPoly(Vector3D position, Vector2D[] vertices, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
        {
            SetBody(PhysicsManager.Core.CreateBody2DFromConcave(vertices, density, group), position, density, sleepUntilCollision);
        }

        void SetBody(IPhysicsBody newBody, Vector3D position, float density, bool sleepUntilCollision)
        {
            if (body != null) body.Remove();
            body = newBody;
            Density = density;
            body.ParentEntity = this;
            body.Friction = friction;
            body.Restitution = restitution;
            body.IsAwake = !sleepUntilCollision;
            body.Position = position.ToVector2D();
            body.Angle = ZAngle;
            Position = position;
            syncedPosition = Position;
            syncedAngle = ZAngle;
        }

        public void SetAudioMaterial(PhysicsMaterial material) { if (body != null) body.PhysicsMaterial = material; }

        // Moves the body (and entity) to the point and stops it.
        public void ResetToPosition(Vector2D target)
        {
            if (body == null) return;
            body.Position = target;
            body.Velocity = Vector2D.Zero;
            body.AngularVelocity = 0;
            UpdatePosition();
        }

        // Brings the entity's position and angle in line with the body (code-set entity values win first).
        public void UpdatePosition()
        {
            if (body == null) return;
            if (Position.X != syncedPosition.X || Position.Y != syncedPosition.Y) body.Position = Position.ToVector2D();
            if (ZAngle != syncedAngle) body.Angle = ZAngle;
            Vector2D p = body.Position;
            Position = new Vector3D(p.X, p.Y, Position.Z);
            ZAngle = body.Angle;
            syncedPosition = Position;
            syncedAngle = ZAngle;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            UpdatePosition();
            base.Update(deltaTime, realDeltaTime);
        }

        // The level start (and the editor) moves the body to where the entity was placed.
        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            UpdatePosition();
            base.EditorUpdate(deltaTime, realDeltaTime);
        }

        public override void Remove()
        {
            if (body != null) body.Remove();
            base.Remove();
        }
    }

    public class PhysicalizedTextured : Physicalized
    {
        public PhysicalizedTextured(IShaderTexture texture, Vector3D position, float width, float height, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
            : base(position, width, height, density, group, sleepUntilCollision)
        {
            AddTexture(texture);
        }
        public PhysicalizedTextured(IShaderTexture texture, Vector3D position, float radius, float density, PhysicsCollisionGroup group, bool sleepUntilCollision)
            : base(position, radius, density, group, sleepUntilCollision)
        {
            AddTexture(texture);
        }

        void AddTexture(IShaderTexture texture)
        {
            ShaderTextureObj = new ShaderTextureRenderData(texture);
            NormalmappedDrawList.Add(ShaderTextureObj);
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            base.Update(deltaTime, realDeltaTime);
            ShaderTextureObj.Position = Position;
            ShaderTextureObj.Angle = ZAngle;
        }
    }
}
