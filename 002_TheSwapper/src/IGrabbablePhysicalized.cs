using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Marks an object which can be grabbed.
    /// </summary>
    public interface IGrabbablePhysicalized
    {
        /// <summary>
        /// Gets a value indicating whether this can be grabbed.
        /// </summary>
        /// <value><c>true</c> if this instance can be grabbed; otherwise, <c>false</c>.</value>
        bool CanBeGrabbed { get; }

        /// <summary>
        /// OnGrab and OnRelease are paired callbacks; IsGrabbed reports the state between them.
        /// </summary>
        void OnGrab();

        void OnRelease();

        bool IsGrabbed { get; }

        IPhysicsBody PhysicsBody { get; }

        /// <summary>
        /// An array of 2D positions, so one object can offer several places to hold it.
        /// </summary>
        Vector2D[] GrabPositions { get; } 
    }
}
