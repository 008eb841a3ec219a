/*
 * On-screen prompt text showing a translated message with the interact key binding and an optional
 * count, centred near the bottom of the screen. Alpha eases towards a target set by FadeIn or
 * FadeOutAndRemove. The drawn alpha is further scaled by the game controller's HUD factors. The
 * text is rebuilt whenever input bindings change, through an event subscription taken in the
 * constructor and released in Remove.
 */
using System;
using System.Collections.Generic;

using TE;
using TE.Graphics;
using TE.SceneGraph;
using TE.MathsHelpers;
using AdvanceMath;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    public class UseIndicator : HudEntity
    {
        readonly GameControllerBaseImpl gameController;

        string textKey;
        int numberToPutInText;
        readonly ITextStyle font = Program.Assets.fontDefault;
        string text;
        ColorF textColor = Color.White;
        float targetAlpha;
        readonly float textColorMaxA = 0.6f;
        readonly float fadeTime = 0.2f;
        FadeState fadeState = FadeState.FadedOut;
        float finalAlpha;

        #region Constructors

        /// <summary>
        /// Chains with count 0, so any {count} placeholder shows 0.
        /// </summary>
        public UseIndicator(GameControllerBaseImpl gameController, string textKey)
            : this(gameController, textKey, 0)
        {
            this.textColorMaxA = 0.6f;
            this.gameController = gameController;
        }

        public UseIndicator(GameControllerBaseImpl gameController, string textKey, int count)
        {
            TE.InputManager.OnInputBindingsChanged_event +=
                this.OnInputBindingsChanged;

            // Starts faint at 0.1 and fades in towards textColorMaxA, 0.6.
            Alpha = 0.1f;
            FadeIn();
            SetText(textKey, count);
            this.gameController = gameController;
        }
        #endregion

        public override void Update(float deltaTime, float realDeltaTime)
        {
            Alpha = Matf.InterpolateTowardsValue(Alpha,
                targetAlpha, realDeltaTime, 5);
            // For example, Alpha 0.6, oneMinusPdaAlpha 0.5 and GameplayHudAlpha 1 give finalAlpha
            // 0.3.
            this.finalAlpha = Alpha * gameController.oneMinusPdaAlpha * 
                gameController.GameplayHudAlpha;

            // Removal only happens while fading out. A faded-in indicator stays until
            // FadeOutAndRemove is called.
            if (fadeState == FadeState.FadingOut &&
                Alpha <= 0)
            {
                Remove();
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public void SetText(string textKey, int numberToPutInText)
        {
            this.textKey = textKey;
            this.numberToPutInText = numberToPutInText;
            // The text is rebuilt immediately with the new key and count.
            OnInputBindingsChanged();
        }

        public void FadeIn()
        {
            this.targetAlpha = this.textColorMaxA;
            this.fadeState = FadeState.FadingIn;
        }
        public void FadeOutAndRemove()
        {
            this.targetAlpha = 0;
            this.fadeState = FadeState.FadingOut;
        }

        public override void Draw()
        {
            // Nothing is drawn in recording mode, but Update still runs and fades continue.
            if (ProfileManager.CurrentProfile.RecordingModeEnabled)
            {
                return;
            }

            // The smoothed alpha is used for both the text and its background.
            this.textColor.A = Matf.CosineSmooth(finalAlpha);
            font.SetCorrection(false);
            // The height is measured with correction off. The text is then placed horizontally
            // centred and raised from the bottom edge by that height.
            float height = font.GetHeight(text);
            float scale = 0.6f;
            font.SetCorrection(true);
            Vector2D v2 = new Vector2D(
                Globals.RenderWindow.ProjectionSize.X * 0.5f,
                Globals.RenderWindow.ProjectionSize.Y - height);
            TextBgRenderHelper.RenderBgForText(font, text,
                TextAlignment.Center, v2.ToVector3D(0), new Vector2D(scale, scale), 0,
                textColor.A);
            font.DrawString(text, v2.X,
                v2.Y, 0, textColor,
                scale, scale, 0, TextAlignment.Center);
            font.SetCorrection(true);

            base.Draw();
        }

        public override void Remove()
        {
            TE.InputManager.OnInputBindingsChanged_event -=
                this.OnInputBindingsChanged;

            base.Remove();
        }

        private void OnInputBindingsChanged()
        {
            // Without a gamepad the keyboard binding is wrapped in quotes; for example, a binding
            // shown as E becomes 'E'.
            string keyBindAsString = TE.InputManager.ConvertBindedInputToString(
                (TE.KeyOrButton)Program.Assets.KeyInteract);
            if (!TE.GamepadInputManager.IsAnyGamepadConnected)
            {
                keyBindAsString = "'" + keyBindAsString + "'";
            }

            // {key} and {count} are replaced in the translated text, with the count formatted
            // using invariant culture.
            this.text = TranslationManager.Get(textKey).Replace(
                "{key}", keyBindAsString).Replace("{count}", 
                ValueTypeStringConverter.ToStringInvariant(this.numberToPutInText));
        }
    }
}
