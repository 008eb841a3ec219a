/*
 * Creates an RdPart passing 22 and 90 to the base, then sets restitution 0.1, friction 0.6 and
 * special id 10.
 */
using TE;
using TE.Graphics;

using AdvanceMath;

namespace TheSwapper {
	public class RdArmRightDown : RdPart {
        public RdArmRightDown(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 22,90,density, cgroup) {

            PhysicsBody.Restitution = 0.1f;
            PhysicsBody.Friction = 0.6f;
            PhysicsBody.SpecialId = 10;
        }
    }
}
