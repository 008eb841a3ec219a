/*
 * Creates a short-lived distortion sprite that flies from a start point toward a target with an
 * illuminating particle attached. Each update, the sprite grows, spins and fades, copying its
 * position and alpha to the light. When alpha drops below zero, the sprite removes both itself and
 * the light.
 */
using AdvanceMath;
using System.Collections.Generic;
using TE;
using Debug = System.Diagnostics.Debug;

namespace TheSwapper
{
	public class ParticleVortexDistortion : Distorter
	{
		private readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion");

		private float alpha;
		private readonly float velocity;
		private readonly Vector2D directionVec;
		private readonly ParticleVortexIlluminating light;

		public ParticleVortexDistortion(Vector3D position, Vector3D targetPosition)
		{
            this.light = new ParticleVortexIlluminating(position);
            this.Position = position;
			this.alpha = 1f;

			this.BoundingShape = OBRect2D.FromTexture(this.texture, this.Position, this.ZAngle);

			this.XScale = 0.1f;
			this.YScale = 0.1f;

			// The speed equals the start-to-target distance, so the sprite covers that distance
			// each second. For example, a target 200 units away gives 200 units/s.
			this.velocity = (targetPosition - position).Magnitude;
			this.directionVec = (targetPosition - position).ToVector2D().Normalized * this.velocity;
		}

		public override void Update(float deltaTime, float realDeltatime)
		{
			this.XScale += 1.16f * deltaTime;
			this.YScale += 1.16f * deltaTime;
			this.ZAngle += 10f * deltaTime;
			// Alpha falls at 0.4 per second, giving a life of about 2.5 s. Movement does not stop
			// at the target, and the scale grows from 0.1 to roughly 3.
			this.alpha -= 0.4f * deltaTime;
			this.Position += this.directionVec * deltaTime;
			this.light.Position = this.Position;
			this.light.Alpha = this.alpha;

            if (this.alpha < 0f)
			{
				this.light.Remove();
				this.Remove();
			}
		}

		public override void Draw()
		{
			this.texture.Draw(this.XPosition, this.YPosition, this.ZPosition, this.ZAngle, this.XScale, this.YScale, 1f, 1f, 1f, this.alpha, BlendingMode.Normal);
		}
	}
}
