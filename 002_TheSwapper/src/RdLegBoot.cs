/*
 * Physics part for the boot, passing 40 and 10 to the base part, with no bounce and friction 0.35.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class RdLegBoot : RdPart
    {

        public RdLegBoot(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 40, 10, density, cgroup)
        {
            PhysicsBody.Restitution = 0;
            PhysicsBody.Friction = 0.35f;
        }

    }
}
