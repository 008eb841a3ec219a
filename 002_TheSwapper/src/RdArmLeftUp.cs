/*
 * A physics body part of 25 by 85, built on RdPart, with low bounce, moderate friction and special
 * id 10.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class RdArmLeftUp : RdPart
    {
        public RdArmLeftUp(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 25, 85, density, cgroup)
        {
            PhysicsBody.Restitution = 0.1f;
            PhysicsBody.Friction = 0.6f;
            PhysicsBody.SpecialId = 10;
        }
    }
}
