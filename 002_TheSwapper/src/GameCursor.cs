/*
 * Draws the mouse pointer sprite over the scene. It is shown only while the player can aim and is
 * hidden in recording mode. Just before each render the mouse is polled again and the sprite is
 * moved to its world position, so the drawn spot follows the newest mouse position whatever
 * base.Update set.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class GameCursor : Cursor
	{
		readonly IInputStream input;
		readonly MouseState mouse;
		public GameCursor( GameControllerBaseImpl controller )
			: base( controller )
		{
			TexturedDrawList.Items[ 0 ].UseDepthTesting = false;
			TexturedDrawList.Items[ 0 ].Scale = new Vector2D( 3f, 3f );
			
			input = InputManager.GetInput( 0 );
			mouse = input.MouseState;
			
			TexturedDrawList.Items[ 0 ].BeforeRenderCallback = UpdateBeforeRendering;
		}
		
		public override void Update( float deltaTime, float realDeltaTime )
		{
			if ( ProfileManager.CurrentProfile.RecordingModeEnabled )
			{
				XScale = 0;
				YScale = 0;
			}
			else
			{
				Position = mouse.WorldPosition.ToVector3D( 0f );
				
				if ( gameController.playerCharacter != null && gameController.playerCharacter.IsCameraControllable )
				{
					XScale = 2;
					YScale = 2;
				}
				else
				{
					XScale = 0f;
					YScale = 0f;
				}
			}
			
			base.Update( deltaTime, realDeltaTime );
			float pdaFadeMult = gameController.GameplayHudAlpha * gameController.FadeValue * gameController.oneMinusPdaAlpha;
			// Fourth power of the combined HUD, fade and PDA factors: 0.5 gives 0.0625, so the
			// pointer drops off quickly as any factor falls.
			TexturedDrawList.Items[ 0 ].BlendColor.A = pdaFadeMult * pdaFadeMult * pdaFadeMult * pdaFadeMult;
		}
		
		private void UpdateBeforeRendering( ref TextureRenderData data )
		{
			input.UpdateMousePos();
			data.Position = mouse.WorldPosition.ToVector3D( 0f );
		}
	}
}
