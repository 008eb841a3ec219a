/*
 * Shows a one-shot glow over a rectangle. The texture is scaled to cover four times the given
 * width and height and placed 5 units lower in Z. It is drawn before entities and always rendered,
 * and its alpha fades to nothing.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class PlatformFloatingWordFlash : Entity
    {
        private readonly ITexture texture = GraphicsManager.GetTexture("wall_glow");
        private ColorF colorAlpha = ColorF.White;

        public PlatformFloatingWordFlash(Vector3D position, float w, float h, float angle)
        {
            this.Position = position;
            this.ZPosition -= 5f;
            // For example, w = 100 with a 256-wide texture gives XScale 400/256 = 1.5625.
            this.Scale = new Vector2D(4f * w / this.texture.Size.X, 4f * h / this.texture.Size.Y);
            this.ZAngle = angle;
            this.isRenderedAlways = true;
            this.RenderMoment = RenderMoment.BeforeDrawingEntities;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Alpha starts at 1 from White and loses 4 per second, so the flash disappears after
            // about 0.25 s of game time.
            this.colorAlpha.A -= deltaTime * 4f;

            if (this.colorAlpha.A < 0f)
            {
                this.Remove();
            }
        }

        public override void Draw()
        {
            this.texture.Draw(this.XPosition, this.YPosition, this.ZPosition, this.ZAngle, this.XScale, this.YScale, this.colorAlpha, BlendingMode.NonPremultiplied);
        }
    }
}
