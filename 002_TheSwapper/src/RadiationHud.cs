/*
 * A radiation-damage overlay that draws translated text in the top-right corner and a pulsing
 * radiation symbol at the screen centre, both faded in and out by a ValueFader. The caller sets
 * EffectVisiblity. Each Update feeds it to a blurriness source registered with the controller and
 * uses it to drive the symbol's pulse speed and brightness.
 */
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.Graphics.CustomDrawables;
using TE.Input;
using TE.Audio;


namespace TheSwapper
{
	public class RadiationHud : LogicEntity
	{
		static readonly ITexture texRadiationSymbol = GraphicsManager.GetTexture( "radiation_mask" );

        readonly KeyboardState keyboard = InputManager.GetInput( 0 ).KeyboardState;
		readonly MouseState mouse = InputManager.GetInput( 0 ).MouseState;

		readonly ValueFader fader = new ValueFader();

		readonly ValueSource blurriness = new ValueSource();

		readonly GameControllerSingleplayer gameController;

		static readonly ITextStyle font = Program.Assets.fontDefault;

		readonly string secondsRemainingStr = "";
        readonly string origText;

        readonly float masterAlpha = 1;

        readonly float secondsLeft;

		readonly SineWaveGenerator radiationSymbolAlphaSineWave = new SineWaveGenerator();
		float radiationSymbolAlpha = 0;



		public RadiationHud( GameControllerBaseImpl gameController )
		{
            origText = TranslationManager.Get( "radiation_damage" );
            secondsRemainingStr = origText;

            // The cast requires a singleplayer controller; any other type throws
            // InvalidCastException.
            this.gameController = (GameControllerSingleplayer)gameController;

			ZPosition = float.MinValue;

			isUpdatedAlways = true;

			fader.FadeSpeedMultiplier = 4;
			fader.FadeState = FadeState.Visible;

			// Registered once here; Update only changes its value.
			gameController.ExtraBlurriness.AddSource( blurriness );

			IsDisplayed = false;
		}

		public bool IsDisplayed
		{
			get
			{
				return IsVisible;
			}
			set
			{
				IsVisible = value;
				// IsVisible switches at once, while the fader ramps at four times its base speed.
				fader.FadeState = value ? FadeState.FadingToVisible : FadeState.FadingToInvisible;
			}
		}

		public float EffectVisiblity { get; set; }

		public override void Update( float deltaTime, float realDeltaTime )
		{
			blurriness.SetValue( EffectVisiblity );
			fader.UpdateFade( realDeltaTime );

			const float persistentHighlevel = 0.6f;

			radiationSymbolAlphaSineWave.AddToSeed( realDeltaTime );
			// The pulse speeds up as the effect grows and stops when EffectVisiblity is 0.
			radiationSymbolAlphaSineWave.Speed = EffectVisiblity * 15;
			// The steady part is EffectVisiblity * 0.6, plus the pulse term (Value + 1) * 0.5 +
			// 0.2 weighted by 0.4. Example: EffectVisiblity 1 and Value 0 give 0.6 + 0.7 * 0.4 =
			// 0.88, which becomes 0.264 after the 0.3 factor when the fader and HUD alpha are 1.
			radiationSymbolAlpha = EffectVisiblity * persistentHighlevel +
				( ( radiationSymbolAlphaSineWave.Value + 1 ) * 0.5f + 0.2f ) * ( 1 - persistentHighlevel );
			radiationSymbolAlpha *= 0.3f * fader.Value * gameController.GameplayHudAlpha;
		}

		public override void Draw()
		{
			ColorF col = ColorF.White;
			// Text alpha multiplies the controller fade, this fader and the HUD alpha, so any of
			// them at 0 hides the text.
			col.A = gameController.FadeValue * fader.Value * gameController.GameplayHudAlpha;
			if ( col.A > 0 )
			{
				font.SetCorrection( false );

				var textPadding = new Vector2D( 55f, 55f );
				float textScale = 0.6f;

				font.DrawString( secondsRemainingStr,
					Globals.RenderWindow.ProjectionSize.X - textPadding.X,
					textPadding.Y, 0, col,
					textScale, textScale, 0, TextAlignment.Right );
			}

			if ( radiationSymbolAlpha > 0 )
			{
				const float small = 0.5f;
				// The symbol is drawn centred at half scale with additive blending.
				texRadiationSymbol.Draw( Globals.RenderWindow.ProjectionSize.X / 2,
					Globals.RenderWindow.ProjectionSize.Y / 2, 0, 0, small, small,
					new ColorF( 1f, 1f, 1f, radiationSymbolAlpha ), BlendingMode.Additive );
			}
		}
	}
}
