/*
 * Draws the clone visualizer in world space: a character marker plus upper and lower rays. All
 * positions, angles and alphas come from fields on the game controller. Update eases a face value
 * toward the controller's target and decays a visibility penalty. SetZeroVisiblityForNextFewFrames
 * raises that penalty to hide the rays briefly. The entity is updated and rendered always.
 */
using System;
using System.Linq;
using TE;

namespace TheSwapper
{
    public class WorldSpaceHud : TE.Entity
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WorldSpaceHud(GameControllerBaseImpl gameController)
        {
            this.gameController = gameController;

            this.RenderMoment = TE.RenderMoment.Unkown;

            isRenderedAlways = true;
            isUpdatedAlways = true;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // When the marker is almost invisible, face jumps straight to the target, so no flip
            // animation plays while it is hidden.
            if (gameController.finalHudCharacterAlpha < 0.01f)
            {
                face = gameController.hudCharacterFace;
            }

            // Each step moves face by 9 times the remaining gap times the frame time. From 1
            // toward -1 at 0.016 s, face moves 0.288 to 0.712, so it slows as it nears the target.
            // Face becomes the marker's X scale, so sign changes mirror it.
            if (face > gameController.hudCharacterFace)
            {
                face -= realDeltaTime * 9 * Math.Abs(face - gameController.hudCharacterFace);
            }
            else
            {
                face += realDeltaTime * 9 * Math.Abs(gameController.hudCharacterFace - face);
            }

            // The first update after a reset skips the decay, so the full penalty holds for at
            // least one frame.
            if (visiblitySubstractionFrame < 1)
            {
                visiblitySubstractionFrame += 1;
                return;
            }
            visiblitySubstraction = TE.Matf.InterpolateTowardsZero(visiblitySubstraction, realDeltaTime, 4);
        }

        public override void Draw()
        {
            // The ray alpha is the square of the controller's line alpha, minus the penalty, with
            // a floor of 0.
            TE.ColorF col = new TE.ColorF(1, 1, 1, Math.Min(1, (float)Math.Pow(gameController.finalHudCharacterLineAlpha, 2)));
            col.A -= visiblitySubstraction;
            col.A = TE.Matf.ClampAboveOrToZero(col.A);

            float z = -35;

            if (col.A > 0.005f)
            {
                AdvanceMath.Vector2D pos = (gameController.hudCharacterUpperLineStart + gameController.hudCharacterUpperLineEnd) * 0.5f;
                AdvanceMath.Vector2D diff = gameController.hudCharacterUpperLineEnd - gameController.hudCharacterUpperLineStart;
                // Dividing the line length by the texture width stretches the ray from start to
                // end around their midpoint, rotated to the line's angle.
                float x = diff.Magnitude / texCharacterIndicatorRay.Size.X;
                float angle = -TE.Matf.ToDegrees(diff.Angle);
                texCharacterIndicatorRay.Draw(pos.X, pos.Y, z, angle, x, 1, col, TE.BlendingMode.Normal);

                pos = (gameController.hudCharacterLowerLineStart + gameController.hudCharacterLowerLineEnd) * 0.5f;
                diff = gameController.hudCharacterLowerLineEnd - gameController.hudCharacterLowerLineStart;
                x = diff.Magnitude / texCharacterIndicatorRay.Size.X;
                angle = -TE.Matf.ToDegrees(diff.Angle);
                texCharacterIndicatorRay.Draw(pos.X, pos.Y, z, angle, x, 1, col, TE.BlendingMode.Normal);
            }

            // The marker alpha is the square of its own final alpha, and the penalty does not
            // affect it.
            col.A = (float)Math.Pow(gameController.finalHudCharacterAlpha, 2);

            if (col.A > 0.01f)
            {
                texCharacterIndicator.Draw(gameController.hudCharacterPos.X, gameController.hudCharacterPos.Y, z, gameController.hudCharacterAngle, 1.25f * face, 1.25f, col, TE.BlendingMode.Normal);
            }

            base.Draw();
        }

        /// <summary>
        /// Fully hides the rays. Update then waits one frame before letting them fade back in at
        /// rate 4.
        /// </summary>
        public void SetZeroVisiblityForNextFewFrames()
        {
            visiblitySubstraction = 1.0f;
            visiblitySubstractionFrame = 0;
        }

        private readonly GameControllerBaseImpl gameController;
        private readonly TE.ITexture texCharacterIndicator = TE.GraphicsManager.GetTexture("clone_visualizer_world");
        private readonly TE.ITexture texCharacterIndicatorRay = TE.GraphicsManager.GetTexture("clone_visualizer_ray");
        private float face;
        private float visiblitySubstraction;
        private float visiblitySubstractionFrame;
    }
}
