/*
 * A prop that sways by rotating around a resting angle during play. Init records that angle and
 * turns swaying on. Update advances a phase and sets ZAngle from its sine. EditorUpdate turns
 * swaying off and takes the angle again, so changes made in the editor become the new resting
 * pose.
 */
using System;
using TE;
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    public class WavingPlant : Prop, IInitializable
    {
        float waveSineSeed = 0;
        float startZAngle;
        bool dontUpdate = true;

        public WavingPlant(ITexture texture) : base(texture)
        {
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            if (!dontUpdate && WavingSpeed != 0)
            {
                waveSineSeed += deltaTime * WavingSpeed;
                // The phase wraps by 2π to stay small, and the sine is unchanged by the wrap.
                if (waveSineSeed > Matf.TwoPi)
                    waveSineSeed -= Matf.TwoPi;
                // The angle swings up to 4 times WavingAmplitude either side of startZAngle; for
                // example, amplitude 1.5 at phase π/2 gives startZAngle + 6.
                ZAngle = startZAngle + (float)System.Math.Sin(waveSineSeed) * 4 * WavingAmplitude;
            }
            base.Update(deltaTime, realDeltatime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            waveSineSeed = 0;
            startZAngle = ZAngle;
            dontUpdate = true;
            base.EditorUpdate(deltaTime, realDeltaTime);
        }

        [Editable("WavingAmplitudeMultiplier", DefaultValue = 1)]
        public float WavingAmplitude { get; set; }

        [Editable("WavingSpeedMultiplier", DefaultValue = 1)]
        public float WavingSpeed { get; set; }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            startZAngle = ZAngle;
            dontUpdate = false;
        }
    }
}
