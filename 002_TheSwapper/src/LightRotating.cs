/*
 * Defines a spot light that spins around Z. Each Update adds RotationSpeed × deltaTime to the
 * angle before the base update, so at the default speed of 10, half a second adds 5. Init sets the
 * angle to StartingAngle before the base Init runs. The blue variant fixes the color to Blue and
 * the intensity to 4.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class LightSpotRotating: LightSpot, IInitializable
    {
        [EditableAttribute("RotationSpeed")]
        public float RotationSpeed { get; set; }

        [EditableAttribute("StartingAngle")]
        public float StartingAngle { get; set; }

        public LightSpotRotating(ColorF color, float intensity)
            : base(Vector3D.Zero, 1000f, new Vector3D(90f, 0f, 0f), 35f, 45f, color, intensity)
        {
            blinkingSound = Program.Assets.sndElectricLightBlink;
            RotationSpeed = 10f;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            ZAngle += RotationSpeed * deltaTime;

            base.Update(deltaTime, realDeltaTime);
        }

        public new void Init(GameControllerBase gameControllerThatInitializes)
        {
            ZAngle = StartingAngle;
            base.Init(gameControllerThatInitializes);
        }
    }


    [EditableAttribute("LightSpotRotatingBlue", EditorImageName = "spotlightblue_editoricon",
        Group = "Lights:Rotating")]
    public class LightSpotRotatingBlue : LightSpotRotating
    {
        public LightSpotRotatingBlue()
            : base(ColorF.Blue, 4f)
        {
        }
    }
}
