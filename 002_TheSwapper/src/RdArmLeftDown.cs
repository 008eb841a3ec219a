/*
 * Physics part for the lower left arm with slight bounce and friction 0.6, passing 22 and 90 to
 * the base part and tagging its body with SpecialId 10.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class RdArmLeftDown : RdPart
    {

        public RdArmLeftDown(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 22, 90, density, cgroup)
        {
            PhysicsBody.Restitution = 0.1f;
            PhysicsBody.Friction = 0.6f;
            PhysicsBody.SpecialId = 10;
        }

    }
}
