/*
 * Makes a point light swing on a wire. Init treats the placed position as the light end, finds the
 * wire's anchor by subtracting the offset rotated by ZAngle, and records the starting angle. At
 * runtime Update advances a sine generator, sets ZAngle to the start angle plus the sine value
 * times the amplitude, and places the light at the anchor plus the rotated offset, so it arcs
 * around the anchor. An optional flare light and fog particle made in Init follow the light. In
 * the editor nothing swings; only the wire sprite is placed.
 */
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.Editor;
using System.Reflection;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("LightPointHanging", EditorImageName = "pointlight_editoricon", Group = "Lights:Moving")]
    public class LightPointHanging : LightPointImpl, IInitializable
    {
        static readonly ITexture tex = GraphicsManager.GetTexture("lighthanging_wire");

        private Vector2D lightOffset;
        private Vector3D wireStartPos;
        private float startZAngle;

        // flare stuff
        private LightPoint flareLight;
        private FogDustParticle flareFogParticle;

        private readonly SineWaveGenerator sineGenerator = new SineWaveGenerator();

        public LightPointHanging()
            : base(new Vector3D(), 1000, ColorF.White, 2)
        {
            // The wire sprite has to be added before LightOffsetY is set below, because that
            // setter resizes Items[0].
            TexturedDrawList.Add(TextureRenderData.Create(tex));
            // Widens the wire sprite five times on X.
            TexturedDrawList.Items[0].Scale.X = 5;

            WireWavingAmplitude = 20;
            WireWavingSpeed = 1;
            LightOffsetY = 500;

            RenderMoment=RenderMoment.Last;
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            wireStartPos = Position;
            // Rotating by an extra pi negates the offset, so the wire is drawn at Position minus
            // the rotated offset, the same anchor that Init computes.
            TexturedDrawList.Items[0].Position = wireStartPos + lightOffset.Rotated(-Matf.Pi - Matf.ToRadians(ZAngle));
            TexturedDrawList.Items[0].Angle = ZAngle;

            base.EditorUpdate(deltaTime, realDeltaTime);
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Swinging runs only outside the editor; the call resolves to the private overload by
            // its single parameter.
            if (Globals.inEditor==false)
            {
                Update(deltaTime);
            }
        }

        private void Update(float deltaTime)
        {
            sineGenerator.AddToSeed(deltaTime);
            // Angles are in degrees, since they pass through ToRadians. For example, a sine value
            // of 0.5 with amplitude 20 tilts the light 10 degrees from its start angle.
            ZAngle = startZAngle + sineGenerator.Value*WireWavingAmplitude;
            Position = wireStartPos + lightOffset.Rotated(-Matf.ToRadians(ZAngle));

            // Update optional flare
            if (flareLight != null)
            {
                flareLight.Position = Position;
                flareFogParticle.Position = Position;
                // The fog particle takes the camera's Z angle, so it turns with the view.
                flareFogParticle.ZAngle = GraphicsManager.Camera.Angle.Z;
            }

            TexturedDrawList.Items[0].Angle = ZAngle;
        }

        #region Properties

        [Editable("LightOffsetY")]
        public float LightOffsetY
        {
            get { return lightOffset.Y; }
            set {
                lightOffset.Y = value;
                // Stretches the wire sprite so its height spans the offset length; for example, an
                // offset of 500 on a texture 250 units tall gives a Y scale of 2.
                TexturedDrawList.Items[0].Scale.Y = lightOffset.Magnitude / tex.Size.Y;
            }
        }

        [Editable("WireWavingAmplitudeMultiplier", DefaultValue = 1)]
        public float WireWavingAmplitude { get; set; }

        [Editable("WireWavingSpeedMultiplier", DefaultValue = 1)]
        public float WireWavingSpeed
        {
            get { return sineGenerator.Speed; }
            set { sineGenerator.Speed = value; }
        }

        #endregion

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The current position is the light end, so subtracting the rotated offset gives the
            // anchor the light swings around.
            Vector2D offset = lightOffset.Rotated(-Matf.ToRadians(ZAngle));

            wireStartPos = Position - offset;
            startZAngle = ZAngle;
            TexturedDrawList.Items[0].Position = wireStartPos;

            flareLight = new LightPoint(new Vector3D(), 80, new ColorF(219f/255, 178f/255, 255f/255), 2);
            flareLight.IlluminatesNormalMaps = false;
            // The flare copies this light's waving and blinking settings.
            flareLight.WavingAmplitude = WavingAmplitude;
            flareLight.WavingSpeed = WavingSpeed;
            flareLight.IsBlinking = IsBlinking;
            flareLight.BlinkingPropability = BlinkingPropability;
            flareFogParticle = new FogDustParticle();
            flareFogParticle.Scale = new Vector2D(0.5f, 0.5f);

            // One update places the light, wire and flare before the first frame; outside the
            // editor this already applies the sine value with zero elapsed time.
            Update(0f, 0f);
        }
    }
}
