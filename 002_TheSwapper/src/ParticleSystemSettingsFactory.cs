using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Builds the particle system settings presets of the game.
    /// </summary>
    public static class ParticleSystemSettingsFactory
    {
        /// <summary>
        /// Sparks falling off a wall (ParticleSystemSparkWall); particles spawn inside the bounding
        /// shape.
        /// </summary>
        public class ParticleSystemSettings_TheseusLanding : ParticleSystemSettings
        {
            public class Data
            {
                public ParticleRenderMoment RenderMoment { get; set; }

                public float directionDegrees;

                /// <summary>
                /// New particles are emitted only while this is true.
                /// </summary>
                public bool emits = true;
            }

            public Data Datas = new Data();

            public OBRect2D bounds;

            public void SetBoundingShape(OBRect2D bounds)
            {
                this.bounds = bounds;
            }
        }

        public class ParticleSystemSettings_Sparks : ParticleSystemSettings
        {
            public class Data
            {
                public string CustomTextureKey { get; set; }
            }

            public Data Datas = new Data();
        }

        public class ParticleSystemSettings_SphereHologram : ParticleSystemSettings
        {
            public class Data
            {
                public string CustomTextureKey { get; set; }
            }

            public Data Datas = new Data();
        }

        /// <summary>
        /// Particles inside a gravity flipper polygon; they drift the flipped way while the
        /// gravity effect is on.
        /// </summary>
        public class ParticleSystemSettings_GravityFlipper : ParticleSystemSettings
        {
            public bool IsGravityEffectActivated;

            /// <summary>
            /// Particles per square unit of the polygon.
            /// </summary>
            public float particlesPerArea;

            public Vector2D[] poly;
        }

        /// <summary>
        /// Particles carried along a tractor beam's rectangle at the beam's speed.
        /// </summary>
        public class ParticleSystemSettings_TractorBeam : ParticleSystemSettings
        {
            /// <summary>
            /// Particles per square unit of the beam.
            /// </summary>
            public float particlesPerArea;

            public OBRect2D bounds;

            public float particleSize;

            public float speed;
        }

        public static ParticleSystemSettings TheseusLanding(ITexture texture, ITexture textureBlurred)
        {
            return new ParticleSystemSettings_TheseusLanding { texture = texture, textureBlurred = textureBlurred };
        }

        public static ParticleSystemSettings_Sparks Sparks(int particleCount, Vector3D originPosition, ParticleSystemSettings_Sparks.Data data)
        {
            return new ParticleSystemSettings_Sparks
            {
                particleCount = particleCount,
                originPosition = originPosition,
                Datas = data,
                texture = GraphicsManager.GetTexture(data.CustomTextureKey)
            };
        }

        public static ParticleSystemSettings_SphereHologram SphereHologram(int particleCount, Vector3D originPosition, ParticleSystemSettings_SphereHologram.Data data)
        {
            return new ParticleSystemSettings_SphereHologram
            {
                particleCount = particleCount,
                originPosition = originPosition,
                Datas = data,
                texture = GraphicsManager.GetTexture(data.CustomTextureKey)
            };
        }

        public static ParticleSystemSettings GravityFlipper(float particlesPerArea, Vector2D[] poly, ITexture texture, ITexture textureBlurred)
        {
            return new ParticleSystemSettings_GravityFlipper
            {
                particlesPerArea = particlesPerArea,
                poly = poly,
                texture = texture,
                textureBlurred = textureBlurred
            };
        }

        public static ParticleSystemSettings TractorBeam(float particlesPerArea, OBRect2D bounds, float particleSize, float speed, ITexture texture, ITexture textureBlurred)
        {
            return new ParticleSystemSettings_TractorBeam
            {
                particlesPerArea = particlesPerArea,
                bounds = bounds,
                particleSize = particleSize,
                speed = speed,
                texture = texture,
                textureBlurred = textureBlurred
            };
        }

        /// <summary>
        /// A single burst from one point, for trying particle systems out.
        /// </summary>
        public static ParticleSystemSettings ExplosionTest(int particleCount, Vector3D originPosition, ITexture texture)
        {
            return new ParticleSystemSettings
            {
                particleCount = particleCount,
                originPosition = originPosition,
                texture = texture
            };
        }
    }
}
