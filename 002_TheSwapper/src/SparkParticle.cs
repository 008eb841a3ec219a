/*
 * Draws a glowing spark that drifts on a wobbling path, fades out and then removes itself, with an
 * optional point light that follows it. The constructor picks a random heading, speed, height
 * drift and size, then calls Update with zero time so the spark is placed before its first frame.
 * Each Update moves the spark, changes its alpha, sets the light's brightness from that alpha, and
 * removes both the spark and the light once alpha drops below zero.
 */
using TE;
using TE.Content;
using AdvanceMath;

namespace TheSwapper
{
	public class SparkParticle : SelfIlluminatingParticle
	{
		private static readonly ITexture texture = GraphicsManager.GetTexture("particle_dodgerblueglow");

		private float direction;
		/// <summary>
		/// This value grows by 10 per real second, and its sine steers the heading, so the spark
		/// swings from side to side instead of turning in a circle.
		/// </summary>
		private float directionChange;
		readonly Vector2D velocity;
		readonly float zVelocity;
		private Vector2D rotatedVelocity;
		readonly Light light;
		readonly bool hasLight;
		private float zPos;
		private float timeAlive;

		public SparkParticle(Vector3D position) : this(position, true)
		{
			
		}
		
		public SparkParticle(Vector3D position, bool hasLight)
			: base(texture, position, new Vector2D(1.0f, 1.0f), 0.0f)
		{
			this.direction = Matf.Random.RadianAngle();

			float velLimit = 34.0f;
			velocity = Matf.Random.Vector2D(-velLimit, velLimit);
			zVelocity = Matf.Random.Float(-1.0f, 1.0f);

			this.Position = position;
			
			this.XScale = Matf.Random.Float(0.4f, 2.0f);
			this.YScale = XScale;
			this.Alpha = 1.6f;

			this.TexturedDrawList.Items[0].UseDepthTesting = false;

			this.isRenderedAlways = true;
			this.RenderMoment = RenderMoment.AfterParticles;
			this.ZPosition = -9999991f;

			this.hasLight = hasLight;
			if (hasLight)
				this.light = new LightPointDodgerBlue();

			this.Update(0f, 0f);
		}

		public bool FadesIn { get; set; }

		public override void Update(float deltaTime, float realDeltaTime)
		{
			timeAlive += deltaTime;

			// The size follows the camera's height: at a camera Z of 1280 the scale is 1.5.
			float scaleFactor = 1.5f * GraphicsManager.Camera.Position.Z / 1280f;
			this.Scale = new Vector2D(scaleFactor, scaleFactor);

			this.directionChange += realDeltaTime * 10;
			this.direction += Matf.Sin(this.directionChange) * 2.0f * realDeltaTime;

			this.rotatedVelocity = this.velocity;
			this.rotatedVelocity.Rotate(this.direction);

			this.Position += this.rotatedVelocity * deltaTime;
			this.zPos += this.zVelocity*deltaTime;

			// Starting from alpha 1.6, a spark that does not fade in loses 1 alpha per real
			// second, so it lasts about 1.6 seconds.
			if( FadesIn && timeAlive < 1 )
				this.Alpha = Matf.InterpolateTowardsValue(this.Alpha, 1.4f, realDeltaTime, 2.0f);
			else
				this.Alpha -= realDeltaTime;

			if (hasLight)
			{
				this.light.Position = this.Position;
				this.light.ZPosition = this.zPos;

				float aplha50PointZ = 1.4f;
				// Between alpha 1.6 and 1.4 the input rises from 0 to 1, so the light brightens.
				// Below 1.4 the input falls with alpha, for example to 0.5 at alpha 0.7.
				if (this.Alpha > aplha50PointZ)
					this.light.Intensity = Matf.CosineSmooth((1.6f - this.Alpha) * 5);
				else
					this.light.Intensity = Matf.CosineSmooth(1 / aplha50PointZ * this.Alpha);
			}


			if( this.Alpha < 0 )
			{
				if (hasLight)
					this.light.Remove();
				this.Remove();
				return;
			}
			else
				base.Update(deltaTime, realDeltaTime);

			this.TexturedDrawList.Items[0].Position.Z = zPos;
		}
	}
}
