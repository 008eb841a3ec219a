/*
 * Draws two rail-line rectangles and a glow overlay after post-processing, using values read from
 * the game controller on every call. Update eases the overlay's horizontal stretch toward the
 * controller's glitch value and decays blackTimer. Draw subtracts blackTimer from the rectangles'
 * alpha, so SetZeroVisiblityForNextFewFrames hides them and lets them fade back in.
 */
using System;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Graphics;
using ValraVel.TrueEngine.Mathematics;
using AdvanceMath;

namespace ValraVel.TheSwapper
{
	public class WorldSpaceHud : Entity
	{
		readonly GameControllerBaseImpl gameController;
		readonly ITexture hudOverlay = GraphicsManager.GetTexture("hud_recall_gloweffect");
		readonly ITexture hudRectangle = GraphicsManager.GetTexture("hud_recall_rectangle");

		private float scanHorizontalDisplacement = 0;
		private float blackTimer = 0;
		private float framesSinceLastBlackTimer = 0;

		public WorldSpaceHud(GameControllerBaseImpl gameController)
		{
			this.gameController = gameController;
			RenderMoment = RenderMoment.AfterPostProcess;
			isRenderedAlways = true;
			isUpdatedAlways = true;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// While the head light is near zero and the overlay is not drawn, the value snaps to
			// the glitch value, so the overlay reappears already aligned.
			if (gameController.HeadLight < 0.01f)
				scanHorizontalDisplacement = gameController.ShortCircuitGlitchValue;

			// Both branches move toward the glitch value by 9 × realDeltaTime × distance; for
			// example, a distance of 1 at 0.016 s moves 0.144, so it eases in exponentially.
			if (scanHorizontalDisplacement > gameController.ShortCircuitGlitchValue)
			{
				scanHorizontalDisplacement -= realDeltaTime * 9 * Math.Abs(scanHorizontalDisplacement - gameController.ShortCircuitGlitchValue);
			}
			else
			{
				scanHorizontalDisplacement += realDeltaTime * 9 * Math.Abs(gameController.ShortCircuitGlitchValue - scanHorizontalDisplacement);
			}

			// After a reset, blackTimer stays at 1 for one Update and only then starts decaying
			// toward zero.
			if (framesSinceLastBlackTimer < 1)
				framesSinceLastBlackTimer++;
			else
				blackTimer = MathTools.InterpolateTowardsZero(blackTimer, realDeltaTime, 4);
		}

		public override void Draw()
		{
			// The rectangle alpha is the glitch opacity squared, capped at 1, minus blackTimer and
			// clamped at zero; for example, an opacity of 0.8 gives 0.64, and a blackTimer of 1
			// hides the rectangles.
			ColorF color = new ColorF(1, 1, 1, Math.Min(1, (float)Math.Pow(gameController.ShortCircuitGlitchValueOpacity, 2)));
			color.A = color.A - blackTimer;
			color.A = MathTools.ClampAboveOrToZero(color.A);
			float depth = -35;
			if (color.A > 0.005f)
			{
				Vector2D pos;
				Vector2D target;
				float scale;

				float angle;

				// Each rectangle is centred on its segment's midpoint and stretched by segment
				// length over texture width; a 200-long segment with a 100-wide texture gives a
				// scale of 2.
				pos = (gameController.RailLineStartPointFirstUpper + gameController.RailLineEndPointFirstUpper) * 0.5f;
				target = gameController.RailLineEndPointFirstUpper - gameController.RailLineStartPointFirstUpper;
				scale = target.Magnitude/hudRectangle.Size.X;
				angle = -MathTools.ToDegrees(target.Angle);
				hudRectangle.Draw(pos.X, pos.Y, depth, angle, scale, 1, color, BlendingMode.AlphaAdditive);
				pos = (gameController.RailLineStartPointSecondLower + gameController.RailLineEndPointSecondLower) * 0.5f;
				target = gameController.RailLineEndPointSecondLower - gameController.RailLineStartPointSecondLower;
				scale = target.Magnitude/hudRectangle.Size.X;
				angle = -MathTools.ToDegrees(target.Angle);
				hudRectangle.Draw(pos.X, pos.Y, depth, angle, scale, 1, color, BlendingMode.AlphaAdditive);
			}

			// The overlay alpha is replaced with the head light squared and is not affected by
			// blackTimer; its horizontal scale follows scanHorizontalDisplacement.
			color.A = (float)Math.Pow(gameController.HeadLight, 2);
			if (color.A > 0.01f)
			{
				hudOverlay.Draw(gameController.ScanCirclePosition.X, gameController.ScanCirclePosition.Y, depth, gameController.TractorBeamScale,
					1.25f*scanHorizontalDisplacement, 1.25f,
					color, BlendingMode.AlphaAdditive);
			}
			base.Draw();
		}

		public void SetZeroVisiblityForNextFewFrames()
		{
			// Hides the rail rectangles at once.
			blackTimer = 1;
			framesSinceLastBlackTimer = 0;
		}
	}
}
