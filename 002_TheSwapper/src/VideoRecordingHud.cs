/*
 * HUD entity that blinks a translated recording label in red at the top right. Update advances a
 * sine wave and Draw shows the label only while the wave is positive; in game, Init must store the
 * single-player controller before Draw runs.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [EditorIcon("action_editoricon")]
    [Editable("VideoRecordingHud", Group = "Game", EditorImageName = "action_editoricon")]
    public class VideoRecordingHud : Entity, IInitializable
    {
        public VideoRecordingHud()
        {
            // Only the Z position depends on this check; the lines below run in the editor too.
            if (!TE.Globals.inEditor)
            ZPosition = -9999987;
            isRenderedAlways = true;
            isUpdatedAlways = true;
            RenderMoment = RenderMoment.PostFx;

        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            sine.AddToSeed(realDeltaTime * 4);        
        }

        public override void Draw()
        {
            // Nothing is drawn in the editor, when recording mode is on, or when the noise blend
            // is exactly 1; the editor check comes first, so the controller is not read there.
            if (TE.Globals.inEditor || ProfileManager.CurrentProfile.RecordingModeEnabled || gameController.PostFxNoiseFinalBlendAmount == 1)
                return;

            if (sine.Value > 0)
            {
                const float scale = 1.0f;
                // Alpha is 70% of the gameplay HUD alpha, e.g. 0.7 at full HUD alpha.
                ColorF colorBlend = new ColorF(1, 0, 0, gameController.GameplayHudAlpha * 0.7f);

                // Right-aligned 50 units in from the projection width, at Y 50.
                font.DrawString(strText.Text, TE.Globals.RenderWindow.ProjectionWidth-50.0f, 50.0f, 0, colorBlend, scale, scale, 0, TextAlignment.Right);
            }
        }

        private GameControllerSingleplayer gameController;

        #region IInitializable Members
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
        }
        #endregion

        readonly TE.ITextStyle font = Program.Assets.fontDefault;
        static readonly TE.TranslatedString strText = TranslationManager.GetWrapped("hud_rec");

        readonly SineWaveGenerator sine = new SineWaveGenerator();
    }
}
