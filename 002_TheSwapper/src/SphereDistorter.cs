/*
 * A short-lived distortion effect drawn with the distortion texture. Each second both scales grow
 * by 1.16 and alpha drops by 0.15 from its start of 1. The effect removes itself once alpha falls
 * below zero, about 6.7 seconds after creation.
 */
using TE;
using TE.Graphics;
using TE.MathsHelpers;
using TE.Serialization;
using AdvanceMath;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    public class SphereDistorter : Distorter
    {
        private float alpha;
        private readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion");

        public SphereDistorter(float xpos, float ypos, float zpos, float xScale, float yScale, float degreeAngle)
        {
            this.Position = new Vector3D(xpos, ypos, zpos);
            alpha = 1.0f;
            // The bounding shape is built from the texture before the scales and angle are
            // assigned below.
            BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
            XScale = xScale;
            YScale = yScale;
            ZAngle = degreeAngle;
            this.isRenderedAlways = true;
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            XScale += 1.16f * deltaTime;
            YScale += 1.16f * deltaTime;
            alpha -= 0.15f * deltaTime;

            if (alpha < 0)
            {
                Remove();
            }
        }

        public override void Draw()
        {
            // The colour channels are fixed at 1, so only the alpha changes over the effect's
            // life.
            texture.Draw(XPosition, YPosition, ZPosition, ZAngle, XScale, YScale, 1, 1, 1, alpha, BlendingMode.None);
        }
    }
}
