// Engine stand-in (not the real engine): Math. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class Matf { }
    public struct ColorF { }
    public class OBRect2D : IBoundingShape { }
    public class Polygon2D { }
    public class SineWaveGenerator { }
    public enum FacingDirection { }
    public class AnimationJoint { }
    public class Skeleton { }
    public class PolygonMath { }
    public class AnimationManager { }
    public class IKBone { }
    public class SkeletonAnimation { }
    public class ValueFader { }
    public class Bounds { }
    public class SkeletonRagdoll { }
    public struct Vector2i { }
    public class Animation { }
    public class Sphere3D : OBRect2D { }
    public class AABCube3D { }
    public class IKSolver { }
    public class AnimationTrack { }
    public class Bone : Entity { }
    public class ValueAdditionCombiner { }
    public class ValueMultiplyCombiner { }
    public class AverageAngleCounter { }
    public class AverageCounter { }
    public class SkeletonRagdollPart : Entity { }
    public class DebugTimer { }
    public interface IBoundingShape { }
    public class AnimationInterpolation { }
    public interface IBoneProvider { }
}
