/*
 * HUD layer that draws an optional film-look texture over the scene and forwards fade control to a
 * FaderHud it owns. The three alpha properties and FadeIn/FadeOut pass straight through to that
 * fader. Draw itself handles only the film-look texture, and it renders after the fade effect.
 */
using TE;

namespace TheSwapper
{
    public class VignetteHud : HudEntity
    {
        private readonly FaderHud faderHud;
        private readonly ITexture texFilmlook = GraphicsManager.GetTexture("filmlook");

        public VignetteHud(float fadeAlpha, ColorF fadeColor)
        {
            // A very low Z value sets this HUD's draw order relative to other HUD entities.
            this.ZPosition = -9999995;

            faderHud = new FaderHud(fadeAlpha, fadeColor);
            RenderMoment = RenderMoment.AfterFadeEffect;
        }

        public float FadeAlpha
        {
            get { return faderHud.FadeAlpha; }
            set { faderHud.FadeAlpha = value; }
        }

        public float FadeAlphaAddition {
            get { return faderHud.FadeAlphaAddition; }
            set { faderHud.FadeAlphaAddition = value; }
        }

        public float FadeAlphaAddition2 {
            get { return faderHud.FadeAlphaAddition2; }
            set { faderHud.FadeAlphaAddition2 = value; }
        }

        public override void Draw()
        {
            if (ProfileManager.CurrentProfile.IsFilmlookEnabled) {
                // Drawn only when the current profile enables it, at half alpha with multiply
                // blending, so it darkens the scene rather than covering it.
                texFilmlook.Draw(0, 0, 0, 0, 1, 1, 1, 1, 1, .5f, BlendingMode.Multiply);
            }
        }

        public void FadeIn(float fadeTimeInSeconds, ColorF targetFadeColor)
        {
            faderHud.FadeIn(fadeTimeInSeconds, targetFadeColor);
        }

        public void FadeOut(float fadeTimeInSeconds, ColorF targetFadeColor)
        {
            faderHud.FadeOut(fadeTimeInSeconds, targetFadeColor);
        }
    }
}
