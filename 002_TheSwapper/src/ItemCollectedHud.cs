/*
 * Shows a translated item-collected message centred on screen, which slides down and fades through
 * a chain of interpolators before the entity removes itself. The constructor starts a 0.8 second
 * cosine phase. Its completion starts a 2.5 second fade from 1 to 0.6, and that fade's completion
 * starts a 1 second fade to 0 that calls Remove. Draw skips while the message is invisible or
 * recording mode is on, and otherwise renders a background and the text with an alpha scaled by
 * the game controller's fade value.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class ItemCollectedHud : Entity
    {
        readonly GameControllerSingleplayer gameController;

        readonly ITextStyle font = Program.Assets.fontDefault;
        readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        readonly string strText;
        readonly SineWaveGenerator sine = new SineWaveGenerator();
        readonly FadeState fadeState = FadeState.FadingIn;
        AdvanceMath.Vector2D textOffset;
        readonly float offsetY = 100;
        readonly float offset2Y = 100;
        float masterAlpha = 1f;

        public ItemCollectedHud(GameControllerBaseImpl gameController, string textKey)
        {
            strText = TranslationManager.Get(textKey);
            ZPosition = float.MinValue;
            isRenderedAlways = true;
            isUpdatedAlways = true;
            RenderMoment = RenderMoment.AfterFullScreenProcessingBegin;

            // The cast throws if the controller passed in is not a singleplayer controller; the
            // field has that type because Draw reads FadeValue through it.
            this.gameController = (GameControllerSingleplayer)gameController;

            sine.Speed = 6;
            Alpha = 0;

            SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 0.8f, false, i =>
            {
                // Alpha reaches 1 halfway through the phase. At value 0.25, Alpha is 0.5 and the
                // text offset is 100 + 100 × 0.25 = 125.
                Alpha = System.Math.Min(1, i.Value * 2);
                textOffset.Y = offsetY + offset2Y * i.Value;
            }, i =>
            {
                // Sets the offset to exactly 200 when the phase completes, whatever value the last
                // tick produced.
                textOffset.Y = offsetY + offset2Y;
                SceneManager.CurrentScene.InterpolatorManager.Create(1, 0.6f, 2.5f, false, i2 =>
                {
                    Alpha = i2.Value;
                }, i2 =>
                {
                    SceneManager.CurrentScene.InterpolatorManager.Create(0.6f, 0f, 1f, false, i3 =>
                    {
                        Alpha = i3.Value;
                    }, i3 =>
                    {
                        Alpha = 0;
                        Remove();
                    }, InterpolatorScales.Cosine);
                });
            }, InterpolatorScales.Cosine);
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (fadeState == FadeState.FadingOut)
            {
                masterAlpha -= deltaTime * 5;
                if (masterAlpha < 0)
                {
                    // Finished
                    Remove();
                }
            }

            sine.AddToSeed(realDeltaTime);
        }

        public override void Draw()
        {
            if (Alpha*masterAlpha <= 0 || ProfileManager.CurrentProfile.RecordingModeEnabled)
            {
                return;
            }

            var color = ColorF.White;
            // The text alpha is 0.4 of the combined alphas, and the same alpha is passed to the
            // background helper so the background and the text fade together.
            color.A = masterAlpha * Alpha * 0.4f * gameController.FadeValue;
            float scale = 0.6f;

            var textPos = new Vector3D(
                (float)Globals.RenderWindow.ProjectionSize.X * 0.5f + textOffset.X,
                (float)Globals.RenderWindow.ProjectionSize.Y * 0.5f + textOffset.Y, 0);

            // draw fake background
            font.SetCorrection(false);
            TextBgRenderHelper.RenderBgForText(font, strText, TextAlignment.Center, textPos, new Vector2D(scale, scale), 0, color.A);
            font.DrawString(strText, textPos.X, textPos.Y, 0, color, scale, scale, 0, TextAlignment.Center);
        }
    }
}
