/*
 * A HUD entity that wraps a Vignette: the fade properties and FadeIn/FadeOut pass straight through
 * to that instance. Its own Draw only adds the teal vignette texture at half alpha, and only when
 * the current profile has film look enabled.
 */
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Graphics;

namespace ValraVel.TheSwapper
{
	public class VignetteHud : HudEntity
	{
		readonly ITexture blackVignetteTexture = GraphicsManager.GetTexture("Vignette_Teal");
		readonly Vignette vignette;

		public VignetteHud(float fadeAlpha, ColorF fadeColor)
		{
			// Places the HUD at an extremely large negative depth.
			ZPosition = -3.0759945e+38f;
			
			this.vignette = new Vignette(fadeAlpha, fadeColor);
			// Drawn before the post-process pass, unlike WorldSpaceHud, which draws after it.
			RenderMoment = RenderMoment.BeforePostProcess;
		}

		public float FadeAlpha { get { return vignette.FadeAlpha; } set { vignette.FadeAlpha = value; } }

		public float FadeAlphaAddition
		{
			get { return vignette.FadeAlphaAddition; }
			set { vignette.FadeAlphaAddition = value; }
		}

		public float FadeAlphaAddition2
		{
			get { return vignette.FadeAlphaAddition2; }
			set { vignette.FadeAlphaAddition2 = value; }
		}

		public override void Draw()
		{
			if(ProfileManager.CurrentProfile.IsFilmlookEnabled)
				blackVignetteTexture.Draw(0.0f, 0.0f, 0.0f, 0.0f, 1, 1, 1.0f, 1.0f, 1.0f, 0.5f, BlendingMode.Alpha);
		}

		public void FadeIn(float fadeTimeInSeconds, ColorF targetFadeColor)
		{
			vignette.FadeIn(fadeTimeInSeconds, targetFadeColor);
		}

		public void FadeOut(float fadeTimeInSeconds, ColorF targetFadeColor)
		{
			vignette.FadeOut(fadeTimeInSeconds, targetFadeColor);
		}
	}
}
