/*
 * Cutscene logo that appears after a short delay and fades with camera distance. Update counts
 * frames up to 15 and recomputes alpha; Draw renders only at that count with positive alpha.
 */
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("TheSwappperLogo", EditorImageName = "theswapperlogo", Group = "Cutscenes")]
    public class TheSwappperLogo : Entity
    {
        private readonly ITexture texture = GraphicsManager.GetTexture("theswapperlogo");
        private int frame;
        private ColorF colorBlend = new ColorF(1, 1, 1, 1);

        public TheSwappperLogo()
        {
            this.RenderMoment = RenderMoment.BeforeAll;
            BoundingShape = OBRect2D.FromTexture(texture, new Vector3D(), 0);
            isRenderedAlways = true;
            isUpdatedAlways = true;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (frame < 15)
            {
                frame++;
            }

            // Alpha falls linearly from 1 at the camera to 0 at VisibleDistance; e.g.
            // VisibleDistance 1000 and distance 250 give 0.75. Beyond it alpha goes negative, and
            // with VisibleDistance 0 it becomes negative infinity or NaN, so Draw skips it.
            colorBlend.A = (VisibleDistance - (Position.ToVector2D() - GraphicsManager.Camera.Position.ToVector2D()).Magnitude) / VisibleDistance;
        }

        public override void Draw()
        {
            if (frame == 15)
            {
                if (colorBlend.A > 0)
                {
                    texture.Draw(640, 600 - 140, 0, 0, XScale, YScale, colorBlend, BlendingMode.Combine);
                }
            }
        }
        [Editable("VisibleDistance")]
        public float VisibleDistance { get; set; }
    }
}
