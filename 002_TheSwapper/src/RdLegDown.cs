/*
 * RdPart that passes 40 and 80 to its base and gives its body restitution 0.1, friction 0.6 and
 * SpecialId 10.
 */
using TE.Graphics;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    public class RdLegDown : RdPart
    {
        public RdLegDown(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 40, 80, density, cgroup)
        {
            PhysicsBody.Restitution = 0.1f;
            PhysicsBody.Friction = 0.6f;

            PhysicsBody.SpecialId = 10;
        }
    }
}
