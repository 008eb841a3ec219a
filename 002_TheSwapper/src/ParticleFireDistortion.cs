/*
 * Short-lived distortion sprite. It starts at half alpha and moves in the given direction at a
 * random speed from Matf.Random.Next(100, 300). Each frame it grows, spins, drifts and fades by
 * fadeSpeed per second, copies its transform into draw item 0, and removes itself once alpha falls
 * below zero.
 */
using System;
using TE;
using AdvanceMath;
using TE.Graphics;

namespace TheSwapper
{
// ------------------------------------------------------------------------------------------------------

	public class ParticleFireDistortion : Distorter
	{
        private static readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion");

        private float alpha;
        private readonly float velocity;
        private readonly float fadeSpeed;

        private readonly Vector2D directionVec;
		
		public ParticleFireDistortion(Vector3D position, float degreeDirection, float fadeSpeed)
		{
			Position = position;
			
			alpha = 0.50f;
			
			BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
			
			XScale = 0.3f;
			YScale = 0.3f;
			
			velocity = Matf.Random.Next(100, 300);
			
			// The velocity starts along +X and is rotated by degreeDirection converted to radians.
			directionVec = new Vector2D(velocity, 0);
			directionVec.Rotate(Matf.ToRadians(degreeDirection));
			
			this.fadeSpeed = fadeSpeed;
			
			TexturedDrawList.Items[0].Texture = texture;
		}
		
		public override void Update (float deltaTime, float realDeltatime)
		{
			// Scale grows by 1.16 per second from 0.3. With fadeSpeed 1 the particle lasts about
			// 0.5 s and reaches a scale of about 0.88.
			XScale += 1.16f * deltaTime;
			YScale += 1.16f * deltaTime;
			ZAngle += 10 * deltaTime;

            alpha -= fadeSpeed * deltaTime;

			Position += directionVec * deltaTime;
			
			TexturedDrawList.Items[0].Angle = ZAngle;
			TexturedDrawList.Items[0].Position = position;
			TexturedDrawList.Items[0].Scale = Scale;
			TexturedDrawList.Items[0].BlendColor.A = alpha;

            // The particle is only ever removed if fadeSpeed is positive.
            if (alpha < 0)
            {
                Remove();
            }
		}
	}
	
// ------------------------------------------------------------------------------------------------------
}
