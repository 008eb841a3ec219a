/*
 * Draws a full-screen colour overlay and drives the renderer's fade-to-black value. FadeIn and
 * FadeOut set a direction and a rate. Update moves FadeAlpha toward 0 or 1 in real (unscaled)
 * time, takes the largest of it and the two addition alphas, and squares the result. Draw then
 * paints a 1280×800 quad in the target colour with that alpha. The constructor runs Update once,
 * so the renderer matches the starting alpha at once.
 */
using System;
using System.Linq;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class FaderHud : HudEntity
    {
        readonly ColorF fadeColor;

        ColorF targetFadeColor;
        FadeState fadeState;
        float fadeStepTime;
        float fadeCalculatedAlphaFinal;

        #region Constructor.

        /// <summary>
        /// fadeAlpha is the starting overlay strength, from 0 (clear) to 1 (opaque).
        /// </summary>
        public FaderHud(float fadeAlpha, ColorF fadeColor)
        {
            this.ZPosition = -9999992f;
            this.FadeAlpha = fadeAlpha;
            this.fadeColor = fadeColor;
            this.targetFadeColor = fadeColor;
            this.RenderMoment = RenderMoment.AfterEverything;

            this.Update(0, 0);
        }

        #endregion
        #region Methods: FadeIn & FadeOut.

        public void FadeIn(float fadeTimeInSeconds, ColorF targetFadeColor)
        {
            this.fadeState = FadeState.FadingIn;
            // The rate is in alpha per second. For example, 0.5 s gives 2 per second, so a full
            // 0-to-1 fade takes 0.5 s.
            this.fadeStepTime = 1 / fadeTimeInSeconds;
            this.targetFadeColor = targetFadeColor;
        }

        public void FadeOut(float fadeTimeInSeconds, ColorF targetFadeColor)
        {
            this.fadeState = FadeState.FadingOut;
            this.fadeStepTime = 1 / fadeTimeInSeconds;
            this.targetFadeColor = targetFadeColor;
        }

        #endregion
        #region Hud: FadeAlpha.

        public float FadeAlpha { get; set; }

        public float FadeAlphaAddition { get; set; }

        public float FadeAlphaAddition2 { get; set; }

        #endregion
        #region Update & Draw.

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (this.fadeState == FadeState.FadingIn)
            {
                // A step may overshoot past 0 for one frame. The next Update clamps it to 0 and
                // stops fading; FadeOut below works the same way at 1.
                if (this.FadeAlpha > 0.0f)
                    this.FadeAlpha -= realDeltaTime * this.fadeStepTime;
                else
                {
                    this.FadeAlpha = 0.0f;
                    this.fadeState = FadeState.NotFading;
                }
            }
            else if (this.fadeState == FadeState.FadingOut)
            {
                if (this.FadeAlpha < 1.0f)
                    this.FadeAlpha += realDeltaTime * this.fadeStepTime;
                else
                {
                    this.FadeAlpha = 1.0f;
                    this.fadeState = FadeState.NotFading;
                }
            }

            // The two addition alphas can hold the overlay up while FadeAlpha falls. The largest
            // of the three wins, capped at 1.
            this.fadeCalculatedAlphaFinal = Math.Min(1, Math.Max(Math.Max(FadeAlpha, FadeAlphaAddition), FadeAlphaAddition2));

            // Squaring makes the fade start gently; for example, 0.5 becomes 0.25.
            this.fadeCalculatedAlphaFinal *= this.fadeCalculatedAlphaFinal;
            GraphicsManager.Renderer.FadeToBlackValue = this.fadeCalculatedAlphaFinal;

            // Full blackout is enabled only once the squared alpha reaches 1.
            if (this.fadeCalculatedAlphaFinal >= 1)
                GraphicsManager.Renderer.BlackOutEnabled = true;
            else
                GraphicsManager.Renderer.BlackOutEnabled = false;

        }

        public override void Draw()
        {
            if (this.fadeCalculatedAlphaFinal > 0)
            {
                ColorF c = this.targetFadeColor;
                c.A = this.fadeCalculatedAlphaFinal;

                // The quad spans fixed 1280×800 coordinates in the target colour.
                GraphicsManager.Core.DrawQuad(
                    0f, 0f,
                    1280f, 0f,
                    1280f, 800f,
                    0f, 800f,
                    c);
            }
        }

        #endregion
    }
}
