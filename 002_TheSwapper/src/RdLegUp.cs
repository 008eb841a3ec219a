/*
 * Builds an RdPart from texture, position, density, group and 40, 70; sets restitution 0.1,
 * friction 0.6, SpecialId 10.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class RdLegUp : RdPart
    {
        public RdLegUp(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density) : base(texture, position, 40, 70, density, cgroup)
        {
            PhysicsBody.Restitution = .1f;
            PhysicsBody.Friction = 0.6f;
			PhysicsBody.SpecialId = 10;
        }
    }
}
