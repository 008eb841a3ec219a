/*
 * Draws a hold-to-restart prompt and restarts the level when T is held for one second of real time
 * while the player is alive and the game can be paused. Update counts the hold time down, fades
 * the text in or out, and rebuilds the message by filling {key} and {count} in the translated
 * template. Draw renders the message near the top right, scaled by both its own fade and the
 * controller's fade.
 */
using System;
using TE;
using System.Globalization;
using AdvanceMath;

namespace TheSwapper
{
    public class SuicideHud : Entity
    {
        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        private readonly MouseState mouse = InputManager.GetInput(0).MouseState;
        private static readonly ITextStyle font = Program.Assets.fontDefault;
        private readonly GameControllerSingleplayer gameController;
        private readonly ValueFader fader = new ValueFader();
        private string secondsRemainingStr = "";
        private readonly string origText;
        private readonly float masterAlpha = 1f;

        private float secondsLeftToHoldDown;
        private readonly float initialSecondsToHoldDown = 1f;
        private readonly Key suicideKey = Key.T;

        private bool visible;
      

        public SuicideHud(GameControllerBaseImpl gameController)
        {
            origText = TranslationManager.Get("holdkeytosuicide");

            // The cast makes construction fail for controllers that are not single-player.
            this.gameController = (GameControllerSingleplayer)gameController;

            ZPosition = float.MinValue;

            isRenderedAlways = true;
            isUpdatedAlways = true;
            RenderMoment = RenderMoment.BeforeFade;

            fader.FadeSpeedMultiplier = 4f;
            fader.FadeState = FadeState.FadedIn;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (gameController.playerCharacter != null && gameController.playerCharacter.IsAlive && gameController.canBePaused)
            {
                if (keyboard.IsDown(suicideKey))
                {
                    // The countdown restarts on the first frame of each press, so releasing and
                    // pressing again begins from one second.
                    if (!visible) secondsLeftToHoldDown = initialSecondsToHoldDown;

                    visible = true;
                    // Uses real time, so slowed or paused game time does not stretch the hold.
                    secondsLeftToHoldDown -= realDeltaTime;
                    if (secondsLeftToHoldDown < 0)
                    {
                        // Before restarting, physics subscriptions, sounds and progress keys not
                        // yet saved are cleared.
                        PhysicsManager.Core.ClearAllEventSubscriptions();
                        SoundManager.RemoveNonStreamedSoundPlayers(true, false, true, true);
                        SoundManager.Core.RemoveStreamedSoundPlayers(true);
                        ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
                        gameController.Restart();
                    }
                }
                else
                {
                    visible = false;
                }
            }
            else
            {
                // When the player is dead or missing, or pausing is disabled, the timer resets but
                // visible keeps its last value.
                secondsLeftToHoldDown = initialSecondsToHoldDown;
            }

            if (visible)
            {
                fader.FadeState = FadeState.FadingIn;
            }
            else
            {
                fader.FadeState = FadeState.FadingOut;
            }

            fader.UpdateFade(realDeltaTime);

            if (fader.Value > 0f)
            {
                // Formatted with the invariant culture and cut to two decimals. The text is
                // rebuilt only while the fader is above zero, and the value can be negative on the
                // restart frame.
                string secondsleft = StringHelper.TruncateDecimals(secondsLeftToHoldDown.ToString(CultureInfo.InvariantCulture), 2);
                secondsRemainingStr = origText.Replace("{key}", InputManager.ConvertInputToString(suicideKey)).Replace("{count}", secondsleft);
            }
        }

        public override void Draw()
        {
            ColorF drawcolor = ColorF.White;           
            // Alpha multiplies the controller fade by the HUD fade, so 0.5 × 0.8 gives 0.4.
            // Drawing is skipped at zero.
            drawcolor.A = gameController.FadeValue * fader.Value;

            if (drawcolor.A > 0f)
            {
                font.SetCorrection(false);                
                Vector2D textPos = new Vector2D(100f, 100f);
                float scale = 0.6f;
                // Right-aligned 100 units in from the right edge of the projection at Y 100, drawn
                // at 0.6 scale.
                font.DrawString(secondsRemainingStr, Globals.RenderWindow.ProjectionSize.X - textPos.X, textPos.Y, 0f, drawcolor, scale, scale, 0f, TextAlignment.Right);
            }

        }
    }
}
