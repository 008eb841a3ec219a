/*
 * Static rock-textured physics body whose size argument is 43 times scale, e.g. 86 at scale 2. It
 * casts shadows, has restitution and friction set to 1, and uses the given angle and a uniform
 * scale.
 */
namespace TheSwapper
{
    using AdvanceMath;

    using TE;

    public class StaticAsteroidPhys : PhysicalizedTextured
    {
        public StaticAsteroidPhys(Vector3D pos, float angle, float scale)
            : base(GraphicsManager.GetShaderTexture("rock"), pos, 43 * scale, 6, PhysicsCollisionGroup.Character, false)
        {
            IsShadowCaster = true;
            PhysicsBody.Restitution = 1f;
            PhysicsBody.Friction = 1f;
            ZAngle = angle;
            XScale = YScale = scale;
        }
    }
}
