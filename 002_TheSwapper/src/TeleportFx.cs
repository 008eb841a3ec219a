/*
 * Rotating distortion sprite used as a teleport effect, in a big or small size. Its alpha starts
 * at zero and eases each frame toward a target that SetIntensity scales down by 0.05. Meanwhile
 * the sprite spins at a fixed rate.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class TeleportFx : Distorter
    {
        private static readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion");
        private float intensity = 1f;
        private float intensityTarget = 1f;

        public TeleportFx(bool isBig)
        {
            this.Position = position;
            BoundingShape = OBRect2D.FromTexture(texture, position, this.ZAngle);
            this.ZAngle = Matf.Random.Next(0, 360);
            this.Scale = Vector2D.XYAxis * (isBig ? 15 : 7);
            TexturedDrawList.Items[0].Texture = texture;
            TexturedDrawList.Items[0].Position = position;
            TexturedDrawList.Items[0].Scale = Scale;
            // Starts invisible and eases toward 0.25 alpha in Update.
            intensity = 0;
            intensityTarget = .25f;
        }

        public void SetIntensity(float value)
        {
            // A value of 5 gives a target alpha of 0.25, the same target the constructor sets.
            intensityTarget = value * 0.05f;
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // Eases the current alpha toward the target at rate 10, then spins the sprite by 90
            // degrees per second of deltaTime.
            intensity = Matf.InterpolateTowardsValue(intensity, intensityTarget, deltaTime, 10f);
            TexturedDrawList.Items[0].Position = position + new Vector2D(-25f, 25f);
            TexturedDrawList.Items[0].BlendColor.A = intensity;
            TexturedDrawList.Items[0].Angle += deltaTime * 90;
        }
    }
}
