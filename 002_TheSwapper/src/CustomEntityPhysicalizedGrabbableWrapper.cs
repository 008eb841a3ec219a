namespace TheSwapper
{
    using System.ComponentModel;

    using AdvanceMath;

    using TE;

    /// <summary>
    /// Grab support for custom physical props; grab state is a counter, so overlapping grabs need
    /// matching releases.
    /// </summary>
    public class CustomEntityPhysicalizedGrabbableWrapper : Physicalized, IGrabbablePhysicalized
    {
        private int isGrabbed;
        protected OBRect2D grabCollisionRect;

        #region Implementation of IGrabbablePhysicalized

        /// <summary>
        /// Gets a value indicating whether grab entity can be grabbed.
        /// </summary>
        public bool CanBeGrabbed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Called after grab entity is succesfully grabbed.
        /// </summary>
        public void OnGrab()
        {
            this.isGrabbed++;
        }

        /// <summary>
        /// Called after grab entity is succesfully released.
        /// </summary>
        public void OnRelease()
        {
            // No lower bound: an unmatched release drives the counter negative, and later grabs
            // then need extra calls before IsGrabbed turns true.
            this.isGrabbed--;
        }

        /// <summary>
        /// Gets a value indicating whether entity is grabbed by <c>GrabberEntity</c> Entity.
        /// </summary>
        public bool IsGrabbed
        {
            get
            {
                return this.isGrabbed > 0;
            }
        }

        public IPhysicsBody PhysicsBody
        {
            get { return base.PhysicsBody; }
        }

        [Browsable(false)]
        public Vector2D[] GrabPositions
        {
            get
            {
                // Null unless a grab rectangle was created at init.
                if (grabCollisionRect != null)
                {
                    return grabCollisionRect.GetCornerArray();
                }

                return null;
            }
        }

        #endregion
    }
}
