/*
 * Positions a glowing particle as the aiming cursor each frame and keeps the aim in the public
 * mouseDist and mouseDir fields. With a camera-controllable player, the mouse's place in the
 * window becomes a direction and a distance capped at maxDist, and the particle sits at that
 * offset from the player's ArmStartPos. Without a player the particle simply follows the mouse
 * world position.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class Cursor : SelfIlluminatingParticle
	{
		protected GameControllerBaseImpl gameController;
		public bool playerExists;
		/// <summary>
		/// Upper bound, in world units, for both the scaled mouse offset and the cursor's distance
		/// from the arm.
		/// </summary>
		public float maxDist = 1200.0f;
		public float minDist;
		public float mouseDist;
		public float mouseDirRad;
		public float mouseDirDeg;
		public bool Emits = true;
		
		protected Vector2D posVec;
		protected float dist;
		protected MouseState mouseState;
		protected Vector2D mousePos;
		protected Vector2D mouseVec;
		protected Vector2D playerPos;
		
		/// <summary>
		/// Reads input 0's mouse state once and keeps it. Renders among highlighting effects, and
		/// is updated and rendered every frame.
		/// </summary>
		public Cursor( GameControllerBaseImpl controller ) : base( GraphicsManager.GetTexture( "particle_dodgerblueglow" ), default( Vector3D ), new Vector2D( 1.5f, 1.5f ), 0f )
		{
			gameController = controller;
			mouseState = InputManager.GetInput( 0 ).MouseState;
			
			RenderMoment = RenderMoment.HighlightingEffects;
			isUpdatedAlways = true;
			isRenderedAlways = true;
		}
		
		public override void Update( float deltaTime, float realDeltatime )
		{
			base.Update( deltaTime, realDeltatime );
			
			if ( gameController.playerCharacter != null )
			{
				if ( gameController.playerCharacter.IsCameraControllable )
				{
					this.mousePos = this.mouseState.WorldPosition;
					this.playerPos = gameController.playerCharacter.ArmStartPos;
					Vector2D relativeWindowCoordinates = TE.InputHelper.MousePosInWindowCoordinatesToRelativeWindowCoordinates( TE.Matf.ToVector2i( mouseState.Position ) );
					// Taking the relative coordinates as 0..1 fractions of the window, this
					// centres them so the window middle is zero. The aspect multiply gives X and Y
					// the same unit, and maxDist turns them into world units. On a 16:9 viewport
					// with the mouse at the right edge mid-height, (1, 0.5) becomes (0.5, 0), then
					// X becomes 0.889, which scales to about 1067.
					relativeWindowCoordinates -= new Vector2D( 0.5f, 0.5f );
					relativeWindowCoordinates.X *= Globals.RenderWindow.ViewportAspectratio.X / Globals.RenderWindow.ViewportAspectratio.Y;
					relativeWindowCoordinates *= maxDist;
					// Undoes the camera's Z rotation so the direction matches world space.
					relativeWindowCoordinates.Rotate( -TE.Matf.ToRadians( GraphicsManager.Camera.Angle.Z ) );
					
					this.mouseDist = relativeWindowCoordinates.Magnitude;
					this.mouseDirRad = relativeWindowCoordinates.Angle;
					this.mouseDirDeg = TE.Matf.ToDegrees( this.mouseDirRad );
					
					
					
					this.dist = ( this.Position - this.playerPos ).Magnitude;
					// Caps the distance. In the example above 1067 is kept, while the top-right
					// corner gives (1067, 600), about 1224, which is cut to 1200.
					if ( this.mouseDist >= this.maxDist )
					{
						this.dist = maxDist;
					}
					else
					{
						this.dist = this.mouseDist;
					}
					
					this.posVec = new Vector2D( this.dist * 1.6f / 1.6f, 0.0f );
					this.posVec.Rotate( this.mouseDirRad );
					this.posVec += this.playerPos;
					this.XPosition = this.posVec.X;
					this.YPosition = this.posVec.Y;
				}
				else
				{
					// Uses the stored mouseVec instead of the live mouse, and places the cursor at
					// dist / 1.6 along its angle from the arm.
					this.mouseDist = this.mouseVec.Magnitude;
					this.mouseDirRad = this.mouseVec.Angle;
					this.mouseDirDeg = TE.Matf.ToDegrees( this.mouseDirRad );
					
	
					this.dist = ( this.Position - this.playerPos ).Magnitude;
					if ( this.mouseDist >= this.maxDist )
					{
						this.dist = maxDist;
					}
					else
					{
						this.dist = this.mouseDist;
					}
	
					this.posVec = new Vector2D( this.dist / 1.6f, 0.0f );
					this.posVec.Rotate( mouseDirRad );
					Vector2D v = gameController.playerCharacter.ArmStartPos + this.posVec;
					this.XPosition = v.X;
					this.YPosition = v.Y;
				}
			}
			else
			{
				// No player: the cursor sits on the mouse world position at Z 0.
				this.mousePos = this.mouseState.WorldPosition;
				this.Position = this.mousePos.ToVector3D(0.0f);
			}
		}
	}
}
