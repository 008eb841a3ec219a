/*
 * Builds a rock-textured physics body in the no-collision group that casts no shadow, scales its
 * sprite and its 43-unit base size by the given factor, and starts at a random angle with reversed
 * gravity.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class AsteroidFront : PhysicalizedTextured
    {
        public AsteroidFront(Vector3D pos, float scale) :
            base(GraphicsManager.GetShaderTexture("rock"), pos, 43.0f * scale, 20, PhysicsCollisionGroup.NoCollision, true)
        {
            base.XScale = scale;
            base.YScale = scale;
            IsShadowCaster = false;

            this.PhysicsBody.Restitution = 0.0f;
            this.PhysicsBody.Friction = 3.0f;
            this.ZAngle = TE.Matf.Random.DegreeAngle();
            // The body angle copies the random sprite angle so both start aligned.
            this.PhysicsBody.Angle = this.ZAngle;
            this.PhysicsBody.ReverseGravity = true;

        }   
    }
}
