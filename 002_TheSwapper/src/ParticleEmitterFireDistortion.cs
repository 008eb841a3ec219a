/*
 * Emits fire-distortion particles in steps of EmissionInterval game time. Each particle is aimed
 * at EmissionDirection plus a random offset of up to EmissionDirectionVariation either way.
 */
using System;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [EditableAttribute("ParticleEmitterFireDistortion", Group = "Fx")]
    public class ParticleEmitterFireDistortion : ParticleEmitter
    {
        float passedTime = 0f;
        /// <summary>
        /// Caps emissions per frame. The leftover time is kept, so after a long frame the backlog
        /// spills into later frames.
        /// </summary>
        private readonly byte maxEmits = 6;

        public ParticleEmitterFireDistortion()
        {
            BoundingShape = new Sphere3D(Position, 250f);
            ParticleFadeSpeed = 0.15f;
        }

        [EditableAttribute("ParticleFadeSpeed")]
        public float ParticleFadeSpeed
        {
            get;
            set;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            byte emits = 0;
            passedTime += deltaTime;
            // With interval 0.05 and 0.12 s accumulated, two particles are emitted and 0.02 s
            // carries over.
            while (passedTime > EmissionInterval)
            {
                emits++;
                Emit();
                passedTime -= EmissionInterval;
                if (emits == maxEmits)
                {
                    break;
                }
            }

            if (passedTime < 0) passedTime = 0;
        }

        private void Emit()
        {
            float angle = EmissionDirection + Matf.Random.Float(-EmissionDirectionVariation, EmissionDirectionVariation);
            new ParticleFireDistortion(Position, angle, ParticleFadeSpeed);
        }
    }
}
