/*
 * Creates a spacesuit-textured animated ragdoll at a point, in the zero-g character collision
 * group. It is flipped when facing left, updated at all times and starts invisible.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    public class RagdollSpacesuit : RagdollAnimated
    {
        public RagdollSpacesuit(float x, float y, FacingDirection face, bool hasHeadLight)
            : base()
        {
            ZPosition = -100000000;// I think this makes it draw behind the other ragdolls
            this.hasHeadLight = hasHeadLight;

            SetPartTexturesFromName("spacesuit");

            Init( new Vector3D( x , y, 0 ), PhysicsCollisionGroup.CharacterZeroG );

            if( face == FacingDirection.Left)
            {
                Flip();
            }

            isUpdatedAlways = true;

            IsVisible = false;
        }

        /// <summary>
        /// Makes the base Flip public by hiding it with new rather than overriding it.
        /// </summary>
        public new void Flip()
        {
            base.Flip();
        }
    }
}
