/*
 * Stages a spaceship for a cutscene: a ship sprite, a lens flare, an optional fire-distortion
 * emitter and a point light, all repositioned from this object's Position and ZAngle on every
 * Update. When either scale is 0.4 or less, no particles are created and the flare is shrunk to
 * zero.
 */
using System;
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    public class SpaceshipCutscene : AlwaysUpdatedRendered
    {
        private readonly Spaceship ship;
        private readonly ParticleEmitterFireDistortion particles;
        private readonly LensFlareAnamorphicReal lensFlare;
        private readonly LightPoint light;

        public SpaceshipCutscene(float scale, float lightScale)
        {
            ship = new Spaceship();
            ship.Scale = new Vector2D(scale, scale);
            ship.IsAnimated = true;

            lensFlare = new LensFlareAnamorphicReal();
            if (scale > 0.4f && lightScale > 0.4f)
            {
                particles = new ParticleEmitterFireDistortion();
                particles.ParticleFadeSpeed = 0.051f;
                particles.EmissionDirection += 180;
            }
            else
            {
                lensFlare.Scale = new Vector2D(0, 0);
            }

            light = new LightPoint(new Vector3D(), 2000, new ColorF(0.8f, 0.9f, 1f, 1f), 2f);
            // Overrides the radius passed above; e.g. lightScale 0.5 gives 1000.
            light.Radius = 2000 * lightScale;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            this.ship.Position = this.Position;
            // Offset of 230 units per unit of ship scale, rotated by the negative ZAngle so flare,
            // light and particles stay at the same point on the turning ship.
            Vector3D rotation = new Vector3D(0, 230 * ship.Scale.X, 0);
            rotation.RotateZ((-this.ZAngle));
            this.lensFlare.Position = this.Position + rotation;
            this.light.Position = this.Position + rotation;
            this.light.ZPosition -= 300;
            this.ship.ZAngle = this.ZAngle;
            if (particles != null)
            {
                this.particles.Position = this.Position + rotation;
                this.particles.ZAngle = this.ZAngle + 280;
            }
            // Redrawn every frame from a random factor bounded by 0.9 and 1.5, so the intensity
            // flickers around 1.8 to 3.0.
            light.Intensity = 2f * Matf.Random.Float(0.9f, 1.5f);
        }
    }
}
