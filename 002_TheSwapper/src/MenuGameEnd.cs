/*
 * End screen shown after the game is finished. It records FINISHED as a level-progress key on the
 * profile, builds a deaths line and a clone-creation line from profile counters, and fades out any
 * playing sound whose asset is named noise.brown. Each frame it draws three text lines. The return
 * button starts the fade-out, and OnMenuEnd then replaces the scene and opens MenuGameEnd2.
 */
using System.Linq;
using AdvanceMath;
using TE;
using TE.Graphics;

namespace TheSwapper
{
// ------------------------------------------------------------------------------------------------------

	/// <summary>
	/// The end.
	/// </summary>
	public class MenuGameEnd : MenuBase
	{
        private readonly ITextStyle font = Program.Assets.fontDefault;
        private readonly ITexture texture = GraphicsManager.GetTexture("facepalmlogo");
		
        private readonly ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");
		
		private readonly string deaths;
        private readonly string births;
        private readonly string lastline = TranslationManager.Get("end_lastline");
		
		/// <summary>
		/// Uses a 2 s fade-in and a 0.5 s fade-out instead of the defaults.
		/// </summary>
		public MenuGameEnd()
			: base(true, 2.0f, 0.5f, true, ColorF.Black)
		{
			ProfileManager.CurrentProfile.AddLevelProgressKey("FINISHED");
			
			isRenderedAlways = true;
			isUpdatedAlways = true;

			AddButton("end_gotomenu", new Vector3D(420, 430, 0), returnButton_OnClick, true);

			// The death count is clone murders plus the player's own deaths, placed between two
			// translated text pieces.
			deaths =
				TranslationManager.Get("end_idied") +
				(ProfileManager.CurrentProfile.CloneMurders + ProfileManager.CurrentProfile.OwnDeaths) +
				TranslationManager.Get("end_times");
			
			births =
				TranslationManager.Get("end_igave")  +
				ProfileManager.CurrentProfile.ClonesCreated +
				TranslationManager.Get("end_times");

			GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");
			
			// Stop the listening sound if it is for all of the endings
			ISoundPlayer sound = SoundManager.Core.SoundPlayers.FirstOrDefault(item => item.Sound.AudioAssetName == "noise.brown");
			if (sound != null)
				sound.FadeOutAndRemove(2);
		}
		
		public override void Draw()
		{
			if (GraphicsManager.RenderingMode == RenderMode.GUI)
			{
				texDofMask.Draw(400, 400, 0, 0, 20, 20, ColorF.White, BlendingMode.None);
			}

			// Three right-aligned lines that end at x = 460, starting at y = 200 and spaced 50
			// units apart.
			const float SCALE = 0.45f;
			float y = 200;

			font.SetCorrection(false);

			font.DrawString(deaths, 460, y, 0, ColorF.White, SCALE, SCALE, ZAngle, TextAlignment.Right);
			y += 50;
			font.DrawString(births, 460, y, 0, ColorF.White, SCALE, SCALE, ZAngle, TextAlignment.Right);
			y += 50;

			font.DrawString(lastline, 460, y, 0, ColorF.White, SCALE, SCALE, ZAngle, TextAlignment.Right);
		}
		
		/// <summary>
		/// Clears the scene first, then constructs the next menu.
		/// </summary>
		protected override void OnMenuEnd ()
		{
            BeforeMenuChange();
			new MenuGameEnd2();
		}
		
		private void returnButton_OnClick(GuiWidget button)
		{
			FadeOut();
		}
	}
	
// ------------------------------------------------------------------------------------------------------
}
