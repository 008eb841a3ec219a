using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// What a particle system shows and where; ParticleSystemSettingsFactory builds the presets,
    /// and the scene's particle system manager runs a system from them.
    /// </summary>
    public class ParticleSystemSettings
    {
        /// <summary>
        /// Number of particles the system keeps alive.
        /// </summary>
        public int particleCount;

        /// <summary>
        /// Emitter position; entities owning a system set it every update.
        /// </summary>
        public Vector3D originPosition;

        public ParticleRenderMoment renderMoment;

        public ITexture texture;

        /// <summary>
        /// Blurred variant of the texture, used for particles out of focus.
        /// </summary>
        public ITexture textureBlurred;
    }
}
