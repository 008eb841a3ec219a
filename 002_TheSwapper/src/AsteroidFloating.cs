/*
 * Defines a textured rock prop that drifts along X, spins, and wraps back to a spawn edge when it
 * passes a limit. Each rock rolls its own random spin, scale, angle and start point between the
 * spawn edge and the warp limit. When CollisionIsLethal is set, every update checks each living
 * character held by the controller and kills any inside half the rock's scaled width, pushing it
 * the way the rock travels.
 */
using System;
using AdvanceMath;
using TE;
using TE.Graphics.RenderTargets;
using TE.MathExtensions;

namespace TheSwapper
{
	public class AsteroidFloating : NormalMappedProp
	{
		private readonly float initialZ;
		private readonly float zRandomness;
		private readonly GameControllerSingleplayer gameController;

		public bool CollisionIsLethal = false;
		public float rotationSpeed;
		public float warpX;
		public float xVelocity;
		public Vector2D spawnUpper;
		public float spawnYRandomness;

		public AsteroidFloating( float rotationSpeedMin, float rotationSpeedMax, float scaleMin, float scaleMax, float warpX,
		                         Vector2D spawnUpper, float spawnYRandomness, float initialZ, float zRandomness,
		                         float xVelocity, GameControllerSingleplayer gameController )
			: base( GraphicsManager.GetShaderTexture( "rock" ), EntityGeometryPreBatchingType.Normalmapped )
		{
			this.spawnUpper = spawnUpper;
			// The speed is random within the range and its sign is random, so rocks spin either
			// way.
			rotationSpeed = Matf.Random.Float( rotationSpeedMin, rotationSpeedMax ) * Matf.Random.Sign();
			this.warpX = warpX;
			this.xVelocity = xVelocity;
			this.spawnYRandomness = spawnYRandomness;
			this.initialZ = initialZ;
			this.zRandomness = zRandomness;
			this.gameController = gameController;

			ZAngle += Matf.Random.DegreeAngle();
			XScale = Matf.Random.Float( scaleMin, scaleMax );
			// YScale varies up to ±50% of XScale, e.g. XScale 2 gives YScale in [1, 3].
			YScale = XScale + Matf.Random.Float( -0.5f * XScale, 0.5f * XScale );

			ShaderTextureObj.Scale = Scale;

			// The start X is spread over the whole path, e.g. spawn X -100 and warpX 300 give any
			// X in [-100, 300]. This way rocks do not all enter together.
			Position =
				new Vector3D( spawnUpper.X + Matf.Random.Float() * ( warpX - spawnUpper.X ),
				              spawnUpper.Y + Matf.Random.Float() * spawnYRandomness,
				              initialZ + Matf.Random.Float() * zRandomness );

			isUpdatedAlways = true;
		}

		public override void Update( float deltaTime, float realDeltaTime )
		{
			// Moves by xVelocity on every update; deltaTime is not applied.
			XPosition += xVelocity;
			ZAngle += deltaTime * rotationSpeed;

			// The sign of xVelocity picks which side of warpX counts as passed.
			if ( xVelocity > 0 ? XPosition > warpX : XPosition < warpX )
			{
				Warp();
			}

			if ( CollisionIsLethal )
			{
				float radius = Math.Abs( BoundingShape.ScaledWidth * 0.5f );

				// Walks the list backwards. Null entries and dead characters are skipped.
				for ( int i = gameController.CharacterEntities.Count - 1; i > -1; i-- )
				{
					ICharacterControllable character = gameController.CharacterEntities[i];

					if ( character == null || !( character.IsAlive ) )
					{
						continue;
					}

					Vector2D direction = ( position - character.Position ).ToVector2D();

					if ( direction.Magnitude < radius )
					{
						// The push has magnitude xVelocity × 20 (e.g. 2 gives 40). Its X part is
						// forced to match the rock's travel direction.
						Vector2D normal = direction;
						normal.Magnitude = xVelocity * 20;
						normal.X = Math.Abs(normal.X) * Math.Sign(xVelocity);
						character.DieOfImpact( normal );
					}
				}
			}

			ShaderTextureObj.Position = Position;
			ShaderTextureObj.Angle = ZAngle;
		}

		private void Warp()
		{
			// Only X resets to the spawn edge; Y and Z are re-rolled.
			Position =
				new Vector3D( spawnUpper.X, spawnUpper.Y + Matf.Random.Float() * spawnYRandomness,
				              initialZ + Matf.Random.Float() * zRandomness );
		}
	}
}
