// Engine stand-in (not the real engine): skeletons, skeleton animations, two-bone IK and the ragdoll. Plain; it
// holds only what the game calls. Skeleton files are not read: every skeleton is a built-in human figure. Animations
// are read from Data/Animations/<name>.anim (format at LoadFile); one without a file has no keys and plays the rest
// pose. Time, fades, facing, IK and bone positions are computed for real.
// Skeleton angles are degrees turning as Vector2D.Rotated(+radians) (counter-clockwise on the screen); a bone with
// world angle 0 points up. Bone entities get ZAngle = -world angle, the entity convention.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public enum AnimationInterpolation { Linear, Cosine }

    /// <summary>Keyframed values (frame, value), read with linear interpolation between keys.</summary>
    public class AnimationTrack
    {
        internal readonly List<KeyValuePair<float, float>> Keys = new List<KeyValuePair<float, float>>();

        internal bool HasKeys { get { return Keys.Count > 0; } }
        /// <summary>Frame of the last key (0 without keys).</summary>
        internal float Length { get { return Keys.Count == 0 ? 0f : Keys[Keys.Count - 1].Key; } }

        internal void AddKey(float frame, float value)
        {
            int i = 0;
            while (i < Keys.Count && Keys[i].Key < frame) i++;
            Keys.Insert(i, new KeyValuePair<float, float>(frame, value));
        }

        internal float GetValue(float frame)
        {
            if (Keys.Count == 0) return 0f;
            if (frame <= Keys[0].Key) return Keys[0].Value;
            for (int i = 1; i < Keys.Count; i++)
            {
                if (frame <= Keys[i].Key)
                {
                    var a = Keys[i - 1]; var b = Keys[i];
                    float t = b.Key == a.Key ? 1f : (frame - a.Key) / (b.Key - a.Key);
                    return Matf.LinearInterpolate(a.Value, b.Value, t);
                }
            }
            return Keys[Keys.Count - 1].Value;
        }
    }

    /// <summary>An animation: tracks by joint name plus offset and angle tracks for the whole skeleton. Length in frames.</summary>
    public class SkeletonAnimation
    {
        readonly Dictionary<string, AnimationTrack> tracks = new Dictionary<string, AnimationTrack>();
        public AnimationTrack xOffsetTrack = new AnimationTrack();
        public AnimationTrack yOffsetTrack = new AnimationTrack();
        public AnimationTrack angleTrack = new AnimationTrack();
        public float Length = AnimationManager.DefaultAnimationLength;
        public float Speed = 1f;
        internal string Name = "";

        public void AddTrack(string name, AnimationTrack track) { tracks[name] = track; }

        public AnimationTrack GetAnimationTrackByName(string name)
        {
            AnimationTrack track;
            return name != null && tracks.TryGetValue(name, out track) ? track : null;
        }
    }

    /// <summary>Frame data of the old per-joint ragdoll animations (speed and force in percent).</summary>
    public class Animation
    {
        public float speed = 100f;
        public float force = 100f;
        public bool[] affectedJoints = new bool[AnimationManager.humanJointCount];
        public bool[] isKeyframe = new bool[AnimationManager.animationLength];
        public float[,] rotationsFrameJoint = new float[AnimationManager.animationLength, AnimationManager.humanJointCount];
        public float[,] forcesFrameJoint = new float[AnimationManager.animationLength, AnimationManager.humanJointCount];
    }

    public static class AnimationManager
    {
        public static readonly int humanJointCount = 12;
        public static readonly int animationLength = 120;
        /// <summary>Skeleton animations (and timelines reading their tracks) advance this many frames per second.</summary>
        internal const float FramesPerSecond = 60f;
        internal const float DefaultAnimationLength = 60f;

        static readonly Dictionary<string, SkeletonAnimation> animations = new Dictionary<string, SkeletonAnimation>();

        /// <summary>The named animation, read from its file (Data/Animations/&lt;name&gt;.anim) the first time it is asked
        /// for; without a file one without data is made (rest pose, default length).</summary>
        public static SkeletonAnimation GetSkeletonAnimation(string name)
        {
            SkeletonAnimation anim = GetSkeletonAnimation(name, true);
            if (anim == null)
            {
                anim = new SkeletonAnimation { Name = name ?? "" };
                animations[name ?? ""] = anim;
            }
            return anim;
        }

        /// <summary>With returnNullIfMissing, a name that is neither loaded nor has a file gives null.</summary>
        public static SkeletonAnimation GetSkeletonAnimation(string name, bool returnNullIfMissing)
        {
            SkeletonAnimation anim;
            if (animations.TryGetValue(name ?? "", out anim)) return anim;
            anim = LoadFile(name);
            if (anim != null) animations[name] = anim;
            return anim != null || returnNullIfMissing ? anim : GetSkeletonAnimation(name);
        }

        // Animation file: one item a line, '#' starts a comment. "length <frames>" and "speed <multiplier>", or a
        // key "<track> <frame> <value>": track x, y and angle move and turn the whole skeleton (offset in units,
        // angle in degrees); any other track name is a joint's angle (or a named track such as a camera's z).
        // Without a length line the animation lasts until its last key.
        static SkeletonAnimation LoadFile(string name)
        {
            string path = FileHandling.PathData + "Animations/" + name + ".anim";
            if (string.IsNullOrEmpty(name) || !System.IO.File.Exists(path)) return null;
            var anim = new SkeletonAnimation { Name = name, Length = -1 };
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            float last = 0;
            foreach (string raw in System.IO.File.ReadAllLines(path))
            {
                string[] p = raw.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (p.Length == 2 && p[0] == "length") anim.Length = float.Parse(p[1], inv);
                    else if (p.Length == 2 && p[0] == "speed") anim.Speed = float.Parse(p[1], inv);
                    else if (p.Length == 3)
                    {
                        AnimationTrack track = p[0] == "x" ? anim.xOffsetTrack : p[0] == "y" ? anim.yOffsetTrack
                            : p[0] == "angle" ? anim.angleTrack : anim.GetAnimationTrackByName(p[0]);
                        if (track == null) anim.AddTrack(p[0], track = new AnimationTrack());
                        float frame = float.Parse(p[1], inv);
                        track.AddKey(frame, float.Parse(p[2], inv));
                        last = Math.Max(last, frame);
                    }
                    else if (p.Length > 0) Log.Write("Animation " + path + ": line not understood: " + raw);
                }
                catch (FormatException) { Log.Write("Animation " + path + ": bad number in: " + raw); }
            }
            if (anim.Length < 0) anim.Length = last > 0 ? last : DefaultAnimationLength;
            return anim;
        }
    }

    public interface IBoneProvider
    {
        Bone GetBoneByName(string name);
    }

    /// <summary>A bone of a skeleton, an entity placed at the joint it hangs from.</summary>
    public class Bone : Entity
    {
        public readonly string Name;
        internal readonly float Length;
        internal readonly float ZOffset;
        internal readonly List<AnimationJoint> ChildJoints = new List<AnimationJoint>();
        // Skeleton space (upright, facing right, base at origin).
        internal Vector2D StartS;
        internal float AngleS;

        /// <summary>World position of the bone's start (its joint).</summary>
        public Vector3D CurrentWorldPos;
        /// <summary>World angle in skeleton degrees (0 = up, clockwise).</summary>
        public float CurrentWorldAngle;

        internal Bone(string name, float length, float zOffset)
        {
            Name = name;
            Length = length;
            ZOffset = zOffset;
            BoundingShape = new OBRect2D(0, 0, 30f, length, 15f, length, 0, 0);
        }

        public List<AnimationJoint> GetChildJoints() { return ChildJoints; }
    }

    /// <summary>A joint between a parent bone (null = the skeleton base) and its child bone.</summary>
    public class AnimationJoint
    {
        public readonly string Name;
        internal readonly Bone ParentBone;
        internal readonly Vector2D Anchor;
        internal readonly float RestAngle;
        internal float Angle;

        public bool LowPassEnabled;
        public float ForcedAngle;
        public float ForcedAngleInterpolation;
        public float AddedAngle;
        public float IKTargetChangeSpeedExpand;
        public float IKTargetChangeSpeedContract;
        public Vector2D CustomIKTarget;
        public float AnimationIKTargetVsCustomIKTargetInterpolation;
        public IPhysicsBody ExcludedIKCollisionBody;
        internal bool UsesAlternativeInterpolationSpeed;

        public Bone ChildBone { get; private set; }
        public Vector3D WorldPosition;

        internal AnimationJoint(string name, Bone parent, Vector2D anchor, Bone child, float restAngle)
        {
            Name = name; ParentBone = parent; Anchor = anchor; ChildBone = child; RestAngle = restAngle; Angle = restAngle;
        }
    }

    public class Skeleton
    {
        const float FadeSpeed = 2f;

        class PlayingAnimation
        {
            public SkeletonAnimation Anim;
            public float Frame, Weight, FadeInSpeed, FadeOutSpeed, SpeedMultiplier = 1f;
            public bool FadingOut, StopsAtEnd, EndReached;
            public float SlowdownStartFrame;
            public Action OnEnd;
        }

        readonly List<Bone> bones = new List<Bone>();
        readonly List<AnimationJoint> joints = new List<AnimationJoint>();
        readonly List<PlayingAnimation> playing = new List<PlayingAnimation>();
        float fade = 1f, fadeTarget = 1f, boneZOffset;
        Vector2D animOffset;
        float animAngle;

        public Vector3D basePosition;
        public float degreeBaseAngle;
        public FacingDirection FacingDirection = FacingDirection.Right;
        public AnimationInterpolation Interpolation { get; set; }

        /// <summary>The built-in human figure: body, head, two-part arms and legs (texture prefix is only for drawing).</summary>
        public static Skeleton CreateBasicCharacterSkeleton(string texturePrefix = null)
        {
            var s = new Skeleton();
            Bone body = s.AddBone("body", 80f, 0.6f);
            Bone head = s.AddBone("head", 50f, -1f);
            Bone armLU = s.AddBone("armleftup", 60f, 2.6f), armLD = s.AddBone("armleftdown", 60f, 2.4f);
            Bone armRU = s.AddBone("armrightup", 60f, -1.2f), armRD = s.AddBone("armrightdown", 60f, -1.5f);
            Bone legLU = s.AddBone("legleftup", 58f, 1.2f), legLD = s.AddBone("legleftdown", 80f, 0.9f);
            Bone legRU = s.AddBone("legrightup", 58f, -0.3f), legRD = s.AddBone("legrightdown", 80f, -0.6f);
            s.AddJoint("root_body", null, new Vector2D(0, 0), body, 0f);
            s.AddJoint("body_head", body, new Vector2D(0, -body.Length), head, 0f);
            s.AddJoint("body_armleftup", body, new Vector2D(0, -65f), armLU, 180f);
            s.AddJoint("armleftup_armleftdown", armLU, new Vector2D(0, -armLU.Length), armLD, 0f);
            s.AddJoint("body_armrightup", body, new Vector2D(0, -65f), armRU, 180f);
            s.AddJoint("armrightup_armrightdown", armRU, new Vector2D(0, -armRU.Length), armRD, 0f);
            s.AddJoint("root_legleftup", null, new Vector2D(0, 0), legLU, 180f);
            s.AddJoint("legleftup_legleftdown", legLU, new Vector2D(0, -legLU.Length), legLD, 0f);
            s.AddJoint("root_legrightup", null, new Vector2D(0, 0), legRU, 180f);
            s.AddJoint("legrightup_legrightdown", legRU, new Vector2D(0, -legRU.Length), legRD, 0f);
            s.ComputePose();
            return s;
        }

        /// <summary>Skeleton files are not read; every skeleton is the built-in figure.</summary>
        public static Skeleton LoadSkeleton(string path)
        {
            Log.Write("Skeleton '" + path + "': files are not read, using the basic character skeleton.");
            return CreateBasicCharacterSkeleton();
        }

        Bone AddBone(string name, float length, float z)
        {
            var b = new Bone(name, length, z);
            bones.Add(b);
            return b;
        }

        void AddJoint(string name, Bone parent, Vector2D anchor, Bone child, float restAngle)
        {
            var j = new AnimationJoint(name, parent, anchor, child, restAngle);
            joints.Add(j);
            if (parent != null) parent.ChildJoints.Add(j);
        }

        public Bone GetBone(string name) { return bones.Find(b => b.Name == name); }
        public List<Bone> GetBones() { return bones; }
        public AnimationJoint GetJoint(string name) { return joints.Find(j => j.Name == name); }

        public void SetAlternativeInterpolationSpeedJoints(string[] jointNames)
        {
            foreach (var j in joints) j.UsesAlternativeInterpolationSpeed = Array.IndexOf(jointNames, j.Name) >= 0;
        }

        // ---- animations

        public void AddAnim(SkeletonAnimation anim, float fadeInTime, int startFrame)
        {
            AddAnim(anim, fadeInTime, fadeInTime, startFrame, null);
        }

        public void AddAnim(SkeletonAnimation anim, float fadeInTime, float fadeInTimeAlternative, int startFrame)
        {
            AddAnim(anim, fadeInTime, fadeInTimeAlternative, startFrame, null);
        }

        /// <summary>Starts the animation at startFrame, fading it in over fadeInTime seconds while the others fade out.
        /// (The alternative fade time is kept by the engine for some joints; the stand-in fades whole animations.)</summary>
        public void AddAnim(SkeletonAnimation anim, float fadeInTime, float fadeInTimeAlternative, int startFrame, Action onAnimationEnd)
        {
            if (anim == null) return;
            float speed = fadeInTime > 0 ? 1f / fadeInTime : float.PositiveInfinity;
            foreach (var p in playing) { p.FadingOut = true; p.FadeOutSpeed = speed; }
            playing.Add(new PlayingAnimation
            {
                Anim = anim, Frame = Math.Max(0, Math.Min(startFrame, anim.Length)), Weight = fadeInTime > 0 ? 0f : 1f,
                FadeInSpeed = speed, OnEnd = onAnimationEnd, SlowdownStartFrame = float.MaxValue
            });
            if (fadeInTime <= 0) playing.RemoveAll(p => p.FadingOut);
        }

        /// <summary>The latest animation stops at its end instead of looping, slowing down from the given part of its length (0..1).</summary>
        public void MakeLatestAddedAnimationSlowdownInEnd(float startPosition)
        {
            if (playing.Count == 0) return;
            var p = playing[playing.Count - 1];
            if (startPosition > 1f) startPosition /= 100f;
            p.StopsAtEnd = true;
            p.SlowdownStartFrame = Matf.ClampToZeroOneRange(startPosition) * p.Anim.Length;
        }

        public void SetAnimSpeedMultiplier(SkeletonAnimation anim, float multiplier)
        {
            for (int i = playing.Count - 1; i >= 0; i--)
                if (playing[i].Anim == anim) { playing[i].SpeedMultiplier = multiplier; return; }
        }

        /// <summary>Advances time and fades of the playing animations and poses the bones from them.</summary>
        public void UpdateAnimations(float deltaTime)
        {
            foreach (var p in playing)
            {
                float length = Math.Max(1f, p.Anim.Length);
                float rate = AnimationManager.FramesPerSecond * p.Anim.Speed * p.SpeedMultiplier;
                if (p.StopsAtEnd && p.Frame > p.SlowdownStartFrame && length > p.SlowdownStartFrame)
                    rate *= Math.Max(0.1f, 1f - (p.Frame - p.SlowdownStartFrame) / (length - p.SlowdownStartFrame));
                p.Frame += deltaTime * rate;
                if (p.StopsAtEnd)
                {
                    if (p.Frame >= length)
                    {
                        p.Frame = length;
                        if (!p.EndReached) { p.EndReached = true; if (p.OnEnd != null) p.OnEnd(); }
                    }
                }
                else if (p.Frame >= length) p.Frame %= length;
                else if (p.Frame < 0) p.Frame = length + p.Frame % length;

                if (p.FadingOut) p.Weight -= deltaTime * p.FadeOutSpeed;
                else p.Weight = Math.Min(1f, p.Weight + deltaTime * p.FadeInSpeed);
            }
            playing.RemoveAll(p => p.FadingOut && p.Weight <= 0f);

            foreach (var j in joints) j.Angle = j.RestAngle + Blend(j.Name) + j.AddedAngle;
            animOffset = new Vector2D(Blend(p => p.xOffsetTrack), Blend(p => p.yOffsetTrack));
            animAngle = Blend(p => p.angleTrack);
            foreach (var j in joints)
                j.Angle += (j.RestAngle + j.ForcedAngle - j.Angle) * Matf.ClampToZeroOneRange(j.ForcedAngleInterpolation);
            ComputePose();
        }

        float Blend(string jointName) { return Blend(a => a.GetAnimationTrackByName(jointName)); }

        float Blend(Func<SkeletonAnimation, AnimationTrack> track)
        {
            float sum = 0f, weights = 0f;
            foreach (var p in playing)
            {
                AnimationTrack t = track(p.Anim);
                if (t == null || !t.HasKeys) continue;
                float w = Interpolation == AnimationInterpolation.Cosine ? Matf.CosineSmooth(p.Weight) : Matf.ClampToZeroOneRange(p.Weight);
                sum += t.GetValue(p.Frame) * w;
                weights += w;
            }
            return weights > 0f ? sum / weights : 0f;
        }

        // ---- IK

        /// <summary>Two-bone IK: a joint with a custom target bends itself and its child joint toward it, by its interpolation weight.</summary>
        public void UpdateIK(float deltaTime)
        {
            bool changed = false;
            foreach (var j in joints)
            {
                float w = Matf.ClampToZeroOneRange(j.AnimationIKTargetVsCustomIKTargetInterpolation);
                if (w <= 0f || j.ChildBone.ChildJoints.Count == 0) continue;
                AnimationJoint lowerJoint = j.ChildBone.ChildJoints[0];
                Bone upper = j.ChildBone, lower = lowerJoint.ChildBone;
                var ikUpper = new IKBone(upper.StartS, upper.Length, 0);
                var ikLower = new IKBone(upper.StartS, lower.Length, 0);
                IKSolver.Solve(ikUpper, ikLower, WorldToSkeleton(j.CustomIKTarget), 1);
                float parentAngle = j.ParentBone != null ? j.ParentBone.AngleS : 0f;
                float upperAngle = Matf.ToDegrees(ikUpper.WorldRadianAngle) + 90f;
                float lowerAngle = Matf.ToDegrees(ikLower.WorldRadianAngle) + 90f;
                j.Angle = LerpAngle(j.Angle, upperAngle - parentAngle, w);
                lowerJoint.Angle = LerpAngle(lowerJoint.Angle, lowerAngle - upperAngle, w);
                changed = true;
                ComputePose();
            }
            if (!changed) ComputePose();
        }

        static float LerpAngle(float from, float to, float t)
        {
            return from + (float)Math.IEEERemainder(to - from, 360.0) * t;
        }

        float FaceSign { get { return FacingDirection == FacingDirection.Left ? -1f : 1f; } }

        Vector2D SkeletonToWorld(Vector2D s)
        {
            var m = new Vector2D(s.X * FaceSign, s.Y).Rotated(Matf.ToRadians(degreeBaseAngle + animAngle));
            return basePosition.ToVector2D() + new Vector2D(animOffset.X * FaceSign, animOffset.Y) + m;
        }

        Vector2D WorldToSkeleton(Vector2D w)
        {
            Vector2D d = (w - basePosition.ToVector2D() - new Vector2D(animOffset.X * FaceSign, animOffset.Y))
                .Rotated(-Matf.ToRadians(degreeBaseAngle + animAngle));
            return new Vector2D(d.X * FaceSign, d.Y);
        }

        void ComputePose()
        {
            foreach (var j in joints)
            {
                Vector2D origin = Vector2D.Zero;
                float parentAngle = 0f;
                if (j.ParentBone != null)
                {
                    parentAngle = j.ParentBone.AngleS;
                    origin = j.ParentBone.StartS + j.Anchor.Rotated(Matf.ToRadians(parentAngle));
                }
                Bone child = j.ChildBone;
                child.StartS = origin;
                child.AngleS = parentAngle + j.Angle;

                Vector2D world = SkeletonToWorld(origin);
                float z = basePosition.Z + child.ZOffset * FaceSign + boneZOffset;
                j.WorldPosition = world.ToVector3D(z);
                child.CurrentWorldPos = j.WorldPosition;
                child.CurrentWorldAngle = degreeBaseAngle + animAngle + FaceSign * child.AngleS;
                child.Position = child.CurrentWorldPos;
                child.ZAngle = -child.CurrentWorldAngle;
                child.XScale = FaceSign;
            }
        }

        /// <summary>Turns the skeleton to face the other way.</summary>
        public void Flip()
        {
            FacingDirection = FacingDirection == FacingDirection.Left ? FacingDirection.Right : FacingDirection.Left;
            ComputePose();
        }

        /// <summary>Extra depth added to every bone.</summary>
        public void OffsetBoneZ(float offset)
        {
            boneZOffset = offset;
            ComputePose();
        }

        // ---- fade (bone alpha)

        public void SetFade(float value) { fade = fadeTarget = Matf.ClampToZeroOneRange(value); ApplyFade(); }
        public float GetFade() { return fade; }
        public void FadeIn() { fadeTarget = 1f; }
        public void FadeOut() { fadeTarget = 0f; }

        public void UpdateFade(float deltaTime)
        {
            fade = Matf.AdjustTowardsValue(fade, fadeTarget, deltaTime, FadeSpeed);
            ApplyFade();
        }

        void ApplyFade() { foreach (var b in bones) b.Alpha = fade; }

        public void Remove()
        {
            foreach (var b in bones) if (!b.IsRemoved) b.Remove();
            playing.Clear();
        }
    }

    /// <summary>One bone of a two-bone IK chain. WorldRadianAngle is the direction of the bone (atan2 of end - start).</summary>
    public class IKBone
    {
        public Vector2D startPosition;
        public Vector2D endPosition;
        public float length;
        public float WorldRadianAngle;

        public IKBone(Vector2D startPosition, float length, float worldRadianAngle)
        {
            this.startPosition = startPosition;
            this.length = length;
            WorldRadianAngle = worldRadianAngle;
            endPosition = startPosition + new Vector2D(length, 0).Rotated(worldRadianAngle);
        }
    }

    public static class IKSolver
    {
        /// <summary>
        /// Places upper (from its startPosition) and lower (from upper's end) so that lower's end reaches the target,
        /// or points at it when out of reach. bendDirection's sign picks which side the middle joint bends to.
        /// </summary>
        public static void Solve(IKBone upper, IKBone lower, Vector2D target, float bendDirection)
        {
            Vector2D toTarget = target - upper.startPosition;
            float l1 = upper.length, l2 = lower.length;
            float dist = Matf.ClampToRange(toTarget.Magnitude, Math.Abs(l1 - l2) + 1e-4f, l1 + l2);
            float baseAngle = toTarget.MagnitudeSq > 0 ? toTarget.Angle : 0f;
            float cosA = (l1 * l1 + dist * dist - l2 * l2) / (2f * l1 * dist);
            float a = (float)Math.Acos(Matf.ClampToRange(cosA, -1f, 1f));
            float sign = bendDirection < 0 ? -1f : 1f;

            upper.WorldRadianAngle = baseAngle + a * sign;
            upper.endPosition = upper.startPosition + new Vector2D(l1, 0).Rotated(upper.WorldRadianAngle);
            lower.startPosition = upper.endPosition;
            Vector2D end = upper.startPosition + toTarget.Normalized * dist;
            Vector2D lowerDir = end - lower.startPosition;
            lower.WorldRadianAngle = lowerDir.MagnitudeSq > 0 ? lowerDir.Angle : upper.WorldRadianAngle;
            lower.endPosition = lower.startPosition + new Vector2D(l2, 0).Rotated(lower.WorldRadianAngle);
        }
    }

    /// <summary>A body part of a ragdoll: a physics rectangle of its bone's size.</summary>
    public class SkeletonRagdollPart : Physicalized
    {
        internal readonly string BoneName;

        internal SkeletonRagdollPart(Bone bone, PhysicsCollisionGroup group)
            : base(BoneCenter(bone), 30f, bone.Length, 1f, group, false)
        {
            BoneName = bone.Name;
            PhysicsBody.Angle = bone.ZAngle;
            ZAngle = bone.ZAngle;
            Alpha = bone.Alpha;
        }

        static Vector3D BoneCenter(Bone bone)
        {
            Vector2D dir = new Vector2D(0, -bone.Length * 0.5f).Rotated(Matf.ToRadians(bone.CurrentWorldAngle));
            return bone.CurrentWorldPos + dir;
        }

        public bool ReverseGravity
        {
            get { return PhysicsBody != null && PhysicsBody.ReverseGravity; }
            set { if (PhysicsBody != null) PhysicsBody.ReverseGravity = value; }
        }
    }

    /// <summary>
    /// The dead body: one physics part per bone of the skeleton it was made from, taking over the pose. Parts are not
    /// jointed (the stand-in physics has no joints solver). FadeOutAndRemove fades and removes the parts unless NeverFade.
    /// </summary>
    public class SkeletonRagdoll : Entity
    {
        const float FadeSpeed = 1f;
        readonly List<SkeletonRagdollPart> parts = new List<SkeletonRagdollPart>();
        readonly List<SkeletonRagdollPart> boots = new List<SkeletonRagdollPart>();
        readonly List<Func<Vector2D, IPhysicsBody, IPhysicsBody, bool>> handlers = new List<Func<Vector2D, IPhysicsBody, IPhysicsBody, bool>>();
        readonly SkeletonRagdollPart head;
        bool fading, reverseGravity;
        Action onRemoved;

        public SkeletonRagdollPart RootBody { get; private set; }
        public IFadeable BodyFx { get; set; }
        public bool NeverFade { get; set; }
        /// <summary>1 facing right, -1 facing left.</summary>
        public int Face { get; private set; }

        public SkeletonRagdoll(Skeleton skeleton, PhysicsCharacterManager characterManager, PhysicsCollisionGroup group,
            Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> onCollision)
        {
            isUpdatedAlways = true;
            Face = skeleton.FacingDirection == FacingDirection.Left ? -1 : 1;
            foreach (Bone bone in skeleton.GetBones())
            {
                var part = new SkeletonRagdollPart(bone, group);
                parts.Add(part);
                if (bone.Name == "body") RootBody = part;
                if (bone.Name == "head") head = part;
                if (bone.Name == "legleftdown" || bone.Name == "legrightdown") boots.Add(part);
            }
            if (RootBody == null && parts.Count > 0) RootBody = parts[0];
            if (head == null) head = RootBody;
            Position = BodyPosition;
            if (onCollision != null) AddOnCollisionEvent(onCollision);
        }

        public Vector3D BodyPosition { get { return RootBody != null ? RootBody.Position : Position; } }
        public Vector3D HeadPosition { get { return head != null ? head.Position : Position; } }
        public float HeadAngle { get { return head != null ? head.ZAngle : 0f; } }
        public Vector2D Velocity { get { return RootBody != null && RootBody.PhysicsBody != null ? RootBody.PhysicsBody.Velocity : Vector2D.Zero; } }

        public bool ReverseGravity
        {
            get { return reverseGravity; }
            set { reverseGravity = value; foreach (var p in parts) p.ReverseGravity = value; }
        }

        /// <summary>Gives every part the velocity; the boots get it too only when includeFeet is set.</summary>
        public void SetVelocity(Vector2D velocity, bool includeFeet)
        {
            foreach (var p in parts)
                if (p.PhysicsBody != null && (includeFeet || !boots.Contains(p))) p.PhysicsBody.Velocity = velocity;
        }

        public void SetAudioMaterial(PhysicsMaterial material) { foreach (var p in parts) p.SetAudioMaterial(material); }

        public void AddOnCollisionEvent(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> handler)
        {
            if (handler == null || handlers.Contains(handler)) return;
            handlers.Add(handler);
            foreach (var p in parts) if (!boots.Contains(p) && p.PhysicsBody != null) p.PhysicsBody.AddOnCollisionEvent(handler);
            foreach (var b in boots) SetBootHandler(b, handler);
        }

        /// <summary>Replaces the collision handler of the boots (lower legs).</summary>
        public void AddOnCollisionEventToBoots(Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> handler)
        {
            foreach (var b in boots) SetBootHandler(b, handler);
        }

        static void SetBootHandler(SkeletonRagdollPart boot, Func<Vector2D, IPhysicsBody, IPhysicsBody, bool> handler)
        {
            if (boot.PhysicsBody == null) return;
            boot.PhysicsBody.ClearOnCollisionEvent();
            if (handler != null) boot.PhysicsBody.AddOnCollisionEvent(handler);
        }

        /// <summary>Fades the parts out and removes them, then calls onRemoved. With NeverFade the body stays and onRemoved is called at once.</summary>
        public void FadeOutAndRemove(Action onRemoved)
        {
            if (NeverFade)
            {
                if (onRemoved != null) onRemoved();
                return;
            }
            this.onRemoved = onRemoved;
            fading = true;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            Position = BodyPosition;
            if (fading)
            {
                Alpha = Math.Max(0f, Alpha - deltaTime * FadeSpeed);
                foreach (var p in parts) p.Alpha = Alpha;
                if (Alpha <= 0f) Remove();
            }
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Remove()
        {
            if (IsRemoved) return;
            foreach (var p in parts) if (!p.IsRemoved) p.Remove();
            base.Remove();
            Action callback = onRemoved;
            onRemoved = null;
            if (callback != null) callback();
        }
    }
}
