/*
 * Provides a HUD entity that shows a translated oxygen message with the remaining percentage in
 * the top-right corner of the screen. IsDisplayed both shows or hides the entity and starts a
 * fade. Each Update advances the fade and rebuilds the text only while the fade is above zero.
 * Draw scales the text alpha by the controller's own fade value. The entity also registers a
 * blurriness source with the controller and feeds it EffectVisiblity on every update.
 */
using System;
using AdvanceMath;
using TE;
using TE.MathExtensions;

namespace TheSwapper
{
	public class OxygenNeededHud : LogicEntity
	{
		private const int OXYGEN_REMAINING_START = 20;

		private const float BLURRINESS_MULT = 0.5f;

		private readonly ValueFader fader = new ValueFader();

		private string percentRemaingStr = "";

		private static readonly ITextStyle font = Program.Assets.fontDefault;
		private readonly KeyboardState keyboard = InputManager.GetInput( 0 ).KeyboardState;
		private readonly MouseState mouse = InputManager.GetInput( 0 ).MouseState;
		private readonly GameControllerSingleplayer gameController;
		private readonly string origText;

		private readonly ValueSource blurriness = new ValueSource();
		private readonly float secondsLeft;

		public OxygenNeededHud( GameControllerBaseImpl gameController )
		{
			origText = TranslationManager.Get( "oxygen_damage" );

			// Casts to the singleplayer controller, so any other controller type throws here.
			this.gameController = ( GameControllerSingleplayer )gameController;
			// The lowest possible Z.
			ZPosition = float.MinValue;

			isUpdatedAlways = true;

			fader.FadeSpeedMultiplier = 4.0f;
			// Starts fully faded in. The IsDisplayed = false below then switches it to fading out
			// and hides the entity.
			fader.FadeState = FadeState.FadedIn;

			// Registered once here. Its value is set on every Update.
			gameController.ExtraBlurriness.AddSource( blurriness );

			IsDisplayed = false;

			secondsLeft = OXYGEN_REMAINING_START;
		}

		public float OxygenPercentRemaining { set; get; }

		public bool IsDisplayed
		{
			get { return IsVisible; }
			set
			{
				IsVisible = value;
				// Sets the fade direction only. The fade value moves in UpdateFade, at four times
				// the normal speed.
				fader.FadeState = value ? FadeState.FadingIn : FadeState.FadingOut;
			}
		}

		public float EffectVisiblity { set; get; }

		public override void Update( float deltaTime, float realDeltaTime )
		{
			blurriness.SetValue( EffectVisiblity );

			// Uses real time, so the fade keeps its pace when game time is slowed.
			fader.UpdateFade( realDeltaTime );

			if ( fader.Value > 0 )
			{
				// Replaces {count} with the percentage in invariant format, truncated to two
				// decimals, e.g. 12.3456 becomes 12.34.
				percentRemaingStr =
					origText.Replace( "{count}", StringHelper.TruncateDecimals( ValueTypeStringConverter.ToStringInvariant( OxygenPercentRemaining ), 2 ) );
			}
		}

		public override void Draw()
		{
			ColorF color = ColorF.White;
			// Text alpha is the product of the controller fade and this HUD's fade, so either one
			// at zero hides the text.
			color.A = gameController.FadeValue * fader.Value;

			if ( color.A > 0 )
			{
				font.SetCorrection( false );
				Vector2D padding = new Vector2D( 55, 55 );
				float scale = 0.6f;

				// Right-aligned 55 units from the right edge of the projection, at a height of 55.
				font.DrawString( percentRemaingStr, Globals.RenderWindow.ProjectionSize.X - padding.X, padding.Y, 0, color,
				                 scale, scale, 0.0f, TextAlignment.RightBaseline );
			}
		}
	}
}
