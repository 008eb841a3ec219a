/*
 * Creates a fast-expanding distortion burst at a point. It starts at scale 0.2 with a random
 * angle, then grows by 25.16 and loses 5 alpha per second while spinning. Each update copies these
 * values into the first TexturedDrawList item. The burst removes itself once alpha drops below
 * zero, about 0.2 s of game time.
 */
using AdvanceMath;
using System;
using System.Collections.Generic;
using TE;
using Debug = System.Diagnostics.Debug;

namespace TheSwapper
{
    public class SphereDistorterPowerful : Distorter
    {
        private static readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion");
        private float alpha;

        public SphereDistorterPowerful(Vector3D position)
        {
            this.Position = position;
            this.alpha = 1f;

            this.BoundingShape = OBRect2D.FromTexture(texture, this.Position, this.ZAngle);

            this.XScale = 0.2f;
            this.YScale = 0.2f;

            this.ZAngle = (float)Matf.Random.Next(0, 360);
            // Drawing depends on the draw list already holding an item at index 0.
            this.TexturedDrawList.Items[0].Texture = texture;
            this.TexturedDrawList.Items[0].Position = position;
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // When game time has nearly stopped, a tenth of real time is used instead, so the
            // burst still finishes. For example, a 0.016 s real frame becomes 0.0016, stretching
            // the burst to about 2 s.
            if (deltaTime < 0.0001f)
            {
                deltaTime = realDeltatime * 0.1f;
            }

            this.XScale += 25.16f * deltaTime;
            this.YScale += 25.16f * deltaTime;
            this.ZAngle += 10f * deltaTime;
            this.alpha -= 5f * deltaTime;

            this.TexturedDrawList.Items[0].Angle = this.ZAngle;
            this.TexturedDrawList.Items[0].Scale = this.Scale;
            this.TexturedDrawList.Items[0].BlendColor.A = this.alpha;

            if (this.alpha < 0f)
            {
                this.Remove();
            }
        }
    }
}
