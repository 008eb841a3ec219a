/*
 * Glowing particle drawn with the "particle_dodgerblueglow" texture at size 3 by 3. Each Update
 * copies the particle's Position and Alpha into its first textured draw item and does not call the
 * base Update.
 */
namespace TheSwapper
{
    using AdvanceMath;

    using TE;

    public class ParticleVortexIlluminating : SelfIlluminatingParticle
    {
        public ParticleVortexIlluminating(Vector3D position)
            : base(GraphicsManager.GetTexture("particle_dodgerblueglow"), position, new Vector2D(3, 3), 0)
        {
            Position = position;
            this.BoundingShape = new Sphere3D(Vector3D.Zero, 5);
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            this.TexturedDrawList.Items[0].Position = this.Position;
            this.TexturedDrawList.Items[0].BlendColor = new ColorF(1, 1, 1, this.Alpha);
        }
    }
}
