/*
 * Defines a short-lived glowing spark with a small physics body. It is given a tiny random impulse
 * and a random size at creation. Each update copies the body's position and angle to the sprite
 * and lowers Alpha by deltaTime. When Alpha drops below zero, the spark removes its body and
 * itself.
 */
using System;
using AdvanceMath;
using TE;
using TE.Graphics.RenderTargets;
using TE.MathExtensions;

namespace TheSwapper
{
	public class RedSparkParticle : Physicalized, ISelfIlluminatingParticle
	{
		public RedSparkParticle( Vector3D position, GameControllerBase gameController )
			: base( position, 1.0f, 1.0f, PhysicsCollisionGroup.CharacterGroup2, true )
		{
			isUpdatedAlways = true;

			TexturedDrawList.Add( TextureRenderData.Create( GraphicsManager.GetTexture( "particle_redglow" ) ) );

			// Each component is random in [-0.0003, 0.0003].
			velocity = Matf.Random.Vector2D( -3 / 10000.0f, 3 / 10000.0f );
			PhysicsBody.ApplyLinearImpulse( ref velocity );
			zVelocity = Matf.Random.Float( -1, 1 );

			this.Position = position;

			// Uniform size, with X and Y equal, between 0.4 and 2.0.
			XScale = Matf.Random.Float( 0.4f, 2.0f );
			YScale = XScale;

			// Starting above 1 gives about 1.6 units of deltaTime before removal. The blend alpha
			// stays at 1 or above for the first 0.6 of those.
			Alpha = 1.6f;
		}

		private readonly Vector2D velocity;
		private readonly float zVelocity;
		private readonly Light light;
		private readonly bool hasLight;

		public override void Update( float deltaTime, float realDeltatime )
		{
			base.Update( deltaTime, realDeltatime );

			ZAngle = PhysicsBody.Angle;

			// The physics body moves only in 2D. The entity keeps its own Z.
			Position = PhysicsBody.Position.ToVector3D( ZPosition );

			TexturedDrawList.Items[0].Position = Position;
			TexturedDrawList.Items[0].Angle = ZAngle;
			TexturedDrawList.Items[0].BlendColor = new ColorF( 1, 1, 1, Alpha );

			Alpha -= deltaTime;

			if ( hasLight )
			{
				light.Position = Position;
				light.Intensity = Alpha;
			}

			if ( Alpha < 0 )
			{
				if ( hasLight )
				{
					light.Remove();
				}
				PhysicsBody.Remove();
				// The body is removed before the entity.
				Remove();
			}
		}
	}
}
