/*
 * Shows a short translated HUD message with the bound map show/hide key filled in, then removes
 * itself. A chain of three interpolators drives Alpha and slides the text down, and the last one
 * calls Remove. Separately, Update starts a fast fade through masterAlpha when that key is pressed
 * or the player is missing or dead, and removes the entity once masterAlpha drops below zero. Draw
 * multiplies both alphas.
 */
using AdvanceMath;
using System;
using TE;

namespace TheSwapper
{
	public class MapDeviceCollectedHud : Entity
	{
		readonly GameControllerSingleplayer gameController;
		
		private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
		private readonly MouseState mouse = InputManager.GetInput(0).MouseState;
		private readonly ITextStyle font = Program.Assets.fontDefault;
		private readonly SineWaveGenerator sine = new SineWaveGenerator();
		
		private string strShowTextLog;
		/// <summary>
		/// FadeIn means the message is still showing; nothing here sets it back once FadeOut is
		/// set.
		/// </summary>
		private FadeState fadeState = FadeState.FadeIn;
		Vector2D textOffset;
		readonly float offsetY = 100;
		readonly float offset2Y = 100;
		float masterAlpha = 1f;
		
		
		public MapDeviceCollectedHud( GameControllerBaseImpl gameController )
		{
			// Builds strShowTextLog before anything can draw it.
			OnInputBindingsChanged();
			
			ZPosition = float.MinValue;
			isRenderedAlways = true;
			isUpdatedAlways = true;
			RenderMoment = RenderMoment.HUD;
			
			
			// Direct cast: a controller that is not GameControllerSingleplayer throws
			// InvalidCastException here.
			this.gameController = (GameControllerSingleplayer)gameController;
			
			sine.Speed = 6;
			
			// Invisible until the first interpolator step.
			Alpha = 0;
			
			//Show, then fade away and remove itself
			SceneManager.CurrentScene.InterpolatorManager.Create( 0.0f, 1f, 1f, false, ( i ) =>
			                                                     {
			                                                     	// First stage, 1 s with cosine scaling: Alpha
			                                                     	// reaches full at the halfway value through
			                                                     	// Math.Min(1, 2v), while the text offset moves from
			                                                     	// 100 to 200 below screen centre.
			                                                     	Alpha = Math.Min( 1f, i.Value * 2f );
					textOffset.Y = offsetY + offset2Y * i.Value;
			                                                     }, ( i ) =>
			                                                     {
					// On completion the offset is pinned at its end value, then Alpha eases from 1
					// to 0.6 over 2.5 s.
					textOffset.Y = offsetY + offset2Y;
					SceneManager.CurrentScene.InterpolatorManager.Create( 1.0f, 0.6f, 2.5f, false, ( i2 ) =>
					                                                      {
			                                                     	Alpha = i2.Value;
					                                                      }, ( i2 ) =>
					                                                      {
					                                                      	// The last stage fades from 0.6 to 0 over 1 s and
					                                                      	// then removes the entity.
					                                                      	SceneManager.CurrentScene.InterpolatorManager.Create( 0.6f, 0.0f, 1f, false, ( i3 ) =>
			                                                     	{
			                                                     	Alpha = i3.Value;
			                                                     	}, ( i3 ) =>
			                                                     	{
			                                                     	Alpha = 0;
			                                                     	Remove();
			                                                     	}, InterpolatorScales.Cosine );
					                                                      }
					                                                     );
			                                                     }, InterpolatorScales.Cosine );
			
			// Paired with the unsubscribe in Remove so the message text tracks rebinding.
			InputManager.OnInputBindingsChanged_event += OnInputBindingsChanged;
		}
		
		public override void Update( float deltaTime, float realDeltaTime )
		{
			//Hide
			if ( gameController.playerCharacter != null && gameController.playerCharacter.IsAlive )
			{
				if ( fadeState == FadeState.FadeIn )
				{
					if ( keyboard.IsJustPressed( Program.Assets.keyQuickShowHideMap ) )
					{
						// With a living player, only a just-pressed map key starts the fade; a
						// missing or dead player starts it at once.
						fadeState = FadeState.FadeOut;
					}
				}
			}
			else
			{
				fadeState = FadeState.FadeOut;
			}
			
			if ( fadeState == FadeState.FadeOut )
			{
				// Game-time fade at 5 per second: from 1 it passes below 0 after just over 0.2 s,
				// and Remove follows.
				masterAlpha -= deltaTime * 5f;
				if ( masterAlpha < 0f )
				{
					Remove();
				}
			}
			
			sine.AddToSeed( realDeltaTime );
		}
		
		public override void Draw()
		{
			// Skips drawing when either alpha is zero or recording mode is on.
			if ( Alpha * masterAlpha <= 0 || ProfileManager.CurrentProfile.RecordingModeEnabled )
				return;
			
			ColorF c = ColorF.White;
			// Text opacity is 40% of the combined alphas, further scaled by the controller's
			// FadeValue.
			c.A = masterAlpha * Alpha * 0.4f * gameController.FadeValue;
			
			float scale = 0.6f;
			font.SetCorrection( false );
			font.DrawString( strShowTextLog, Globals.RenderWindow.ProjectionSize.X * 0.5f + textOffset.X, Globals.RenderWindow.ProjectionSize.Y * 0.5f + textOffset.Y, 0, c, scale, scale, 0.0f, TextAlignment.Center );
		}
		
		public override void Remove()
		{
			InputManager.OnInputBindingsChanged_event -= OnInputBindingsChanged;
			base.Remove();
		}
		
		private void OnInputBindingsChanged()
		{
			strShowTextLog = TranslationManager.Get( "item_acquired_mapdevice" ).Replace( "{key}", InputManager.ConvertBindedInputToString( Program.Assets.keyQuickShowHideMap ) );
		}
	}
}
