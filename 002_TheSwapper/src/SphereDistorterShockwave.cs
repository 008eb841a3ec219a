/*
 * A distortion effect that grows, spins and fades from a random starting angle, then removes
 * itself. Each Update adds 220 per second to both scales and 10 degrees per second to the angle,
 * subtracts 3 per second from alpha, and copies these values into the first draw item.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class SphereDistorterShockwave : Distorter
    {
        static readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion_shockwave");
        float alpha;

        public SphereDistorterShockwave(Vector3D position)
        {
            Position = position;
            alpha = 1;

            BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
            XScale = 0.2f;
            YScale = 0.2f;
            ZAngle = Matf.Random.Next(360);

            TexturedDrawList.Items[0].Texture = texture;
            TexturedDrawList.Items[0].Position = position;
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            float speed = 220;
            XScale += speed * deltaTime;
            YScale += speed * deltaTime;

            ZAngle += 10 * deltaTime;
            alpha -= 3*deltaTime;

            TexturedDrawList.Items[0].Angle = ZAngle;
            TexturedDrawList.Items[0].Scale = Scale;
            TexturedDrawList.Items[0].BlendColor.A = alpha;

            // Alpha starts at 1, so removal comes after about a third of a second. By then the
            // scale has grown from 0.2 to roughly 73.
            if (alpha < 0)
            {
                Remove();
            }
        }
    }
}
