/*
 * Credits screen that lays out each credits entry as a larger heading line followed by smaller
 * detail lines. Escape starts the menu's fade-out, and OnMenuEnd hands over to a new main menu
 * marked as coming from the credits.
 */
using System;
using TE;
using TE.Menu;

namespace TheSwapper
{
	public class MenuCredits : MenuBase
	{
		private readonly ITextStyle font;
		private readonly ITexture texture;
        private readonly ITexture texDofMask;
		private readonly string[] credits;

		// Nothing creates this menu (the credits button runs the ending_credits level); its base needs a constructor.
		public MenuCredits() : base(true) { }

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (keyboard.IsJustPressed(Key.Escape))
			{
                returnButton_OnClick(null);
			}

			base.Update(deltaTime, realDeltaTime);
		}

		public override void Draw()
		{
            if (GraphicsManager.RenderingMode == RenderMode.NormalizedDepth)
            {
                texDofMask.Draw(400, 400, 0, 0, 10, 10, ColorF.White);
            }

			int nuki = credits.Length;
			float xPos = 470;
			float startY = 45;
			float middleSmallTextSize = 0.34f;
			float middleTextSize = middleSmallTextSize * 1.58333333f;
            var jujuj = new ColorF(1.0f, 1.0f, 1.0f, 0.8f);
			var jojo = new ColorF(1.0f, 1.0f, 1.0f, 0.7f);
			for (int i = 0; i < nuki; i++)
			{
				// Each entry is split on newlines. The first line is drawn at 0.34 × 1.58333333 ≈
				// 0.54 and moves down 21, each further line is drawn at 0.34 and moves down 18,
				// and 15 separates entries, so a three-line entry takes 72.
				var kuka = credits[i].Split('\n');
				int kukaCount = kuka.Length;
				font.SetCorrection(false);
				font.DrawString(kuka[0], xPos, startY, 0f, jujuj, middleTextSize, middleTextSize, ZAngle, TextAlignment.Middle);

				startY += 21;
				font.SetCorrection(true);
				for (int íí = 1; íí < kukaCount; íí++)
				{
					font.DrawString(kuka[íí], xPos, startY, 0f, jojo, middleSmallTextSize, middleSmallTextSize, ZAngle, TextAlignment.Middle);

					startY += 18;
				}

				startY += 15;
			}
		}

		protected override void OnMenuEnd()
		{
			BeforeMenuChange();
			new MenuMain(false, MenuMain.MenuFromState.Credits);
		}

        private void returnButton_OnClick(GuiWidget button)
        {
            FadeOut();
        }
	}
}
