/*
 * Temporary overlay hint that tells the player which key opens the text logs. The constructor
 * chains three cosine interpolators. First, over 1 s, the text slides from offset 150 to 250 while
 * Alpha reaches 1 halfway through. Next, Alpha eases from 1 to 0.6 over 2.5 s. Finally, Alpha
 * drops to 0 over 1 s and the entity removes itself. Update cuts this short by draining
 * masterAlpha once the player character is missing or dead.
 */
#region Using Directives

using AdvanceMath;
using SteamManagedWrapper;
using System;
using TE;



#endregion

namespace TheSwapper
{
	public class PressToShowTextlogHud : Entity
	{
		#region Fields

		readonly private KeyboardState keyboard = InputManager.GetInput( 0 ).KeyboardState;
		readonly private MouseState mouse = InputManager.GetInput( 0 ).MouseState;
		readonly private ITextStyle font = Program.Assets.fontDefault;

		private GameControllerSingleplayer gameController;
		SineWaveGenerator sine = new SineWaveGenerator();

		private FadeState fadeState = FadeState.FadingIn;
		private readonly string strShowTextLog;
		private Vector2D textOffset;
		private float offsetY = 150;
		private float offset2Y = 100;
		private float masterAlpha = 1;

		private int textLogId;
		#endregion

		public PressToShowTextlogHud( GameControllerBaseImpl gameController, int textLogId )
		{
			// The {key} placeholder in the translated text is replaced with the display name of
			// the show-textlogs key binding.
			strShowTextLog = TranslationManager.Get( "item_acquired_textlog" ).Replace( "{key}", InputManager.ConvertInputToString( Program.Assets.keyShowTextlogs ) );

			ZPosition = float.MinValue;
			isRenderedAlways = true;
			isUpdatedAlways = true;
			RenderMoment = TE.RenderMoment.OverlayMenus;

			this.gameController = ( GameControllerSingleplayer )gameController;
			sine.Speed = 6;
			Alpha = 0;
			this.textLogId = textLogId;
			SceneManager.CurrentScene.InterpolatorManager.Create( 0f, 1f, 1f, false, delegate( Interpolator i )
			{
				// Alpha is i.Value * 2 capped at 1: at Value 0.25 it is 0.5, and from Value 0.5
				// onward it stays at 1.
				Alpha = Math.Min( 1f, i.Value * 2 );

				textOffset.Y = offsetY + ( offset2Y * i.Value );
			}, delegate( Interpolator i )
			{
				// Pins the offset to its final value in case the last tick stopped short of 1.
				textOffset.Y = offsetY + offset2Y;
				SceneManager.CurrentScene.InterpolatorManager.Create( 1, 0.6f, 2.5f, false, delegate( Interpolator i2 )
				{
					Alpha = i2.Value;
				}, delegate( Interpolator i2 )
				{
					SceneManager.CurrentScene.InterpolatorManager.Create( 0.6f, 0, 1f, false, delegate( Interpolator i3 )
					{
						Alpha = i3.Value;
					}, delegate( Interpolator i3 )
					{
						Alpha = 0;
						Remove();
					}, InterpolatorScales.Cosine );
				} );
			}, InterpolatorScales.Cosine );
		}

		#region Updating

		public override void Update( float deltaTime, float realDeltaTime )
		{
			if( gameController.playerCharacter == null || !gameController.playerCharacter.IsAlive )
				fadeState = FadeState.FadingOut;

			// fading out
			if( fadeState == FadeState.FadingOut )
			{
				// At 15 per second, masterAlpha falls from 1 to below 0 in about 0.07 s of game
				// time. If deltaTime is 0, it does not drain at all.
				masterAlpha -= deltaTime * 15;
				if( masterAlpha < 0 )
					Remove();
			}

			sine.AddToSeed( realDeltaTime );

		}
		#endregion


		public override void Draw()
		{
			if( Alpha * masterAlpha > 0 )
			{
				ColorF color = ColorF.White;
				// The final opacity is at most 0.4, further scaled by the controller's FadeValue
				// and by both alphas.
				color.A = masterAlpha * Alpha * 0.4f * gameController.FadeValue;

				float textScale = 0.6f;
				font.SetCorrection( false );
				font.DrawString( strShowTextLog, Globals.RenderWindow.ProjectionSize.X * 0.5f + textOffset.X, Globals.RenderWindow.ProjectionSize.Y * 0.5f + textOffset.Y, 0, color, textScale, textScale );
			}
		}
	}
}
