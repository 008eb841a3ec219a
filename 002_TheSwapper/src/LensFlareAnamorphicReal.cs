/*
 * Draws an additive flare texture whose visibility follows an occlusion query. Update eases a
 * visibility value toward the query result times AlphaMultiplier. Draw then uses that value for
 * both the colour alpha and the drawn size, and applies colour correction when a game controller
 * is attached.
 */
using System.Reflection;
using TheSwapper;
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;

namespace TheSwapper
{
	[Editable("LensFlareAnamorphicReal", EditorImageName = "lensflare_anamorphic1", Group = "Fx")]
	[Obfuscation(Feature = "properties renaming")]
	public class LensFlareAnamorphicReal : LensFlareEntityOld
	{
		private float flareVisiblityFinal = 0;
		private readonly ITexture texture;

		public GameControllerBase gameController = null;

		public LensFlareAnamorphicReal()
			: this(GraphicsManager.GetTexture("lensflare_anamorphic1"))
		{
		}

		public LensFlareAnamorphicReal(ITexture texture)
		{
			this.texture = texture;
			base.RenderMoment = RenderMoment.BehindFadeOverlay;
			base.isRenderedAlways = true;
			base.UseOcclusionQueries = true;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			base.Update(deltaTime, realDeltaTime);
			// Eased at rate 16 using real elapsed time, so the flare fades instead of popping when
			// it becomes occluded.
			this.flareVisiblityFinal = Matf.AdjustTowardsValue(this.flareVisiblityFinal, this.queryVisiblity * this.AlphaMultiplier, realDeltaTime, 16);
		}

		public override void Draw()
		{
			this.renderXScale = this.XScale;

			float alphaFinal = this.Alpha * this.flareVisiblityFinal;

			ColorF c = this.renderColor;
			c.A = this.flareVisiblityFinal;
			if (gameController != null)
			{
				c.ColorCorrect(gameController);
			}

			// alphaFinal, which also includes Alpha, only decides whether to draw at all. The
			// colour alpha uses visibility alone.
			if (alphaFinal > 0)
			{
				// The drawn size is 8 times the scale times visibility. A half-visible flare at
				// scale 1 is drawn at size 4.
				texture.Draw(XPosition, YPosition, ZPosition, ZAngle, this.flareVisiblityFinal * this.renderXScale * 8, this.flareVisiblityFinal * this.YScale * 8, c, BlendingMode.Additive);
			}
		}
	}
}
