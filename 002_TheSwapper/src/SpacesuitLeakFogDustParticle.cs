/*
 * A short-lived dust puff that is launched in a given direction at a random speed of 700 to 760,
 * spins slowly, grows and fades until it removes itself. Each Update moves the particle and copies
 * its position, scale, angle and half its alpha into the first draw item; the constructor calls
 * Update(0, 0) so that draw item is filled before the first frame.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class SpacesuitLeakFogDustParticle : FogParticle
	{
		private Vector2D velocity;
		private readonly float rotSpeed = Matf.Random.Float(5f, 10f);

		public SpacesuitLeakFogDustParticle(Vector3D position, float degreeDirection) : base(GraphicsManager.GetTexture("fogdust_smallparticles"), Matf.Random.DegreeAngle())
		{
			var minVel = 700.0f;
			var maxVel = 760.0f;

			velocity = (new Vector2D(Matf.Random.Float(minVel, maxVel), 0f)).Rotated(-degreeDirection * Matf.Radians);

			Scale = Matf.Random.Vector2DSameXY(0.1f, 0.2f);
			Position = position;
			isUpdatedAlways = false;
			Update(0.0f, 0.0f);
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			ZAngle += rotSpeed * deltaTime * 0.3f;

			var scaleInterpolationAcceleration = 0.8f;
			var scaleInterpolationVelocity = 1.3f;

			XScale += scaleInterpolationAcceleration * (scaleInterpolationVelocity - XScale) * deltaTime;
			YScale += scaleInterpolationAcceleration * (scaleInterpolationVelocity - YScale) * deltaTime;

			// Movement runs before damping; the damping takes 2 × deltaTime of the velocity each
			// step, so at deltaTime 0.016 the particle keeps 96.8% of its speed.
			Position += velocity * deltaTime;

			velocity -= velocity * deltaTime * 2f;

			// At 0.75 per second, an alpha of 1 passes below zero after about 1.33 seconds.
			Alpha -= deltaTime * 0.75f;

			if (Alpha < 0)
			{
				Remove();
			}

			TexturedDrawList.Items[0].Position = Position;
			TexturedDrawList.Items[0].Scale = Scale;
			TexturedDrawList.Items[0].Angle = ZAngle;
			TexturedDrawList.Items[0].BlendColor.A = Alpha * 0.5f;
		}
	}
}
