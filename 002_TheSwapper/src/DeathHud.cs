/*
 * Shows a centred key prompt after death and turns an Enter press into a respawn request. The
 * constructor builds the translated text and starts two chained fades on Alpha. Update watches for
 * the key, then shrinks masterAlpha until the entity removes itself. Draw multiplies both alphas
 * with the controller's FadeValue.
 */
using System;
using TE;
using AdvanceMath;

namespace TheSwapper
{
	public class DeathHud : Entity
	{
        private readonly GameControllerSingleplayer gameController;
        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        private readonly MouseState mouse = InputManager.GetInput(0).MouseState;
        private readonly ITextStyle font = Program.Assets.fontDefault;
        private readonly string strText;
        private readonly SineWaveGenerator sine = new SineWaveGenerator();
        private readonly Key key = Key.Enter;

        private FadeState fadeState = FadeState.FadingIn;

		public DeathHud(GameControllerBaseImpl gameController)
		{
            // The translated string's {key} placeholder is replaced with the lower-cased display
            // name of Enter's binding, so the text is fixed once the entity is built.
            strText = TranslationManager.Get("pressanykey").Replace("{key}", InputManager.ConvertBindedInputToString((KeyOrButton)key).ToLowerInvariant());

            ZPosition = float.MinValue;
            isRenderedAlways = true;
            isUpdatedAlways = true;

            RenderMoment = RenderMoment.AfterTheUi;
            this.gameController = (GameControllerSingleplayer)gameController;

            sine.Speed = 6.0f;

            this.Alpha = 0.0f;
            SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 1f, false, (i) =>
            {
                // Doubling the eased value makes the prompt fully opaque halfway through the
                // one-second fade, e.g. value 0.5 gives Alpha 1. The completion callback then
                // eases Alpha down to 0.6 over 2.5 seconds.
                this.Alpha = Math.Min(1, i.Value * 2f);
            }, (i) =>
            {
                SceneManager.CurrentScene.InterpolatorManager.Create(1, 0.6f, 2.5f, false, (i2) =>
                {
                    this.Alpha = i2.Value;
                }, null);
            }, InterpolatorScales.Cosine);
        }

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (fadeState == FadeState.FadingIn)
			{
                if (keyboard.IsJustPressed(key))
				{
                    gameController.OnDeathRespawnRequested();
					// Leaving FadingIn means later presses are ignored, so the respawn request is
					// sent only once.
					fadeState = FadeState.FadingOutAndRemove;
				}
			}

            if (fadeState == FadeState.FadingOutAndRemove)
            {
                // At 5 per second, masterAlpha drops from 1 to below 0 after about 0.2 seconds,
                // and the check below removes the entity in that same frame.
                masterAlpha -= deltaTime * 5;

                if (masterAlpha < 0)
                {
                    Remove();
                }
            }

            sine.AddToSeed(realDeltaTime);
		}

        private float masterAlpha = 1;

		public override void Draw()
		{
            if (Alpha * masterAlpha <= 0 || ProfileManager.CurrentProfile.RecordingModeEnabled) return;

            var textColor = ColorF.White;
            textColor.A = masterAlpha * this.Alpha * 0.8f * gameController.FadeValue;
            
            float mainTextSize = 0.6f;
            Vector3D mainPos = new Vector3D(Globals.RenderWindow.ProjectionSize.X * 0.5f,
                Globals.RenderWindow.ProjectionSize.Y * 0.8f, 0);

            font.SetCorrection(false);

			TextBgRenderHelper.RenderBgForText(font, strText, TextAlignment.Middle, mainPos,
				new Vector2D(mainTextSize, mainTextSize), 0f, textColor.A * 1.2f);

            font.DrawString(strText, mainPos.X, mainPos.Y, 0, textColor, mainTextSize, mainTextSize, 0, TextAlignment.Middle);
		}
	}
}
