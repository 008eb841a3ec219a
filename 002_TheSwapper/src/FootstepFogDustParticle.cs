using AdvanceMath;
using TE;

namespace TheSwapper
{
	/// <summary>
	/// A small puff of dust left where a foot lands; it spreads sideways, grows and fades away.
	/// </summary>
	public class FootstepFogDustParticle : FogParticle
	{
		private Vector2D velocity;
		private readonly float rotSpeed = Matf.Random.Float(5f, 10f) * Matf.Random.Sign();

		public FootstepFogDustParticle(Vector3D position) : base(GraphicsManager.GetTexture("fogdust_smallparticles"), Matf.Random.DegreeAngle())
		{
			velocity = new Vector2D(Matf.Random.Float(-60f, 60f), 0f);

			Scale = Matf.Random.Vector2DSameXY(0.05f, 0.1f);
			Position = position;
			isUpdatedAlways = false;
			Update(0.0f, 0.0f);
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			ZAngle += rotSpeed * deltaTime * 0.3f;

			// Scale eases toward 0.4 at a rate of 1.5 per second.
			XScale += 1.5f * (0.4f - XScale) * deltaTime;
			YScale += 1.5f * (0.4f - YScale) * deltaTime;

			Position += velocity * deltaTime;
			velocity -= velocity * deltaTime * 3f;

			// Alpha drops at 1.5 per second, so a puff lives about 0.67 s; it is drawn at a
			// third of it.
			Alpha -= deltaTime * 1.5f;

			if (Alpha < 0)
			{
				Remove();
			}

			TexturedDrawList.Items[0].Position = Position;
			TexturedDrawList.Items[0].Scale = Scale;
			TexturedDrawList.Items[0].Angle = ZAngle;
			TexturedDrawList.Items[0].BlendColor.A = Alpha / 3f;
		}
	}
}
