/*
 * Short-lived distortion sprite spawned at a position and direction. It starts with a random width
 * scale, possibly mirrored, and a random height scale. It then grows and fades each frame and is
 * removed once its alpha falls below zero.
 */
using System;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [EditableAttribute("SwapperBulletDistorter", IsNotSerialized = true, UserAddable = false)]
    public class SwapperBulletDistorter : Distorter
    {
        [FieldStaticInitAttribute("fx_distortion")]
        private readonly static ITexture texture;

        private float alpha;

        public SwapperBulletDistorter(Vector3D position, float direction)
        {
            ZAngle = direction;
            Position = position;
            alpha = 1f;

            //setting bounding shape, so that this entity is not culled with FrustrumCullingLimitedToNegativeOneToOne option
            BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);

            XScale = Matf.Random.Float(3.5f, 5.3f) * Matf.Random.Sign();
            YScale = Matf.Random.Float(0.1f, 1.2f);

            TexturedDrawList.Items[0].Position = position;
            TexturedDrawList.Items[0].Texture = texture;
            TexturedDrawList.Items[0].Angle = ZAngle;
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // When game time has almost stopped, it runs at a quarter of real time so the effect
            // still finishes.
            if (deltaTime < 0.0001f) deltaTime = realDeltatime * 0.25f;

            XScale += 1.3f * deltaTime;
            YScale += 1.3f * deltaTime;

            // At 3.5 alpha per second, the sprite lasts about 0.29 s of game time.
            alpha -= 3.5f * deltaTime;
            TexturedDrawList.Items[0].Scale = Scale;
            TexturedDrawList.Items[0].BlendColor.A = alpha;
            if (alpha < 0f)
            {
                Remove();
            }
        }
    }
}
