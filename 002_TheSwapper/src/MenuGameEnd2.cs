/*
 * End-of-game screen that shows a translated closing paragraph over a starry sky box, with a
 * single ok button. Pressing the button only starts the fade-out. When the base menu reports that
 * it has ended, OnMenuEnd switches to the main menu.
 */
#region Using Directives

using AdvanceMath;
using TE;

#endregion

namespace TheSwapper
{
	public class MenuGameEnd2 : MenuBase
	{
		#region Fields

		readonly private ITextStyle font = Program.Assets.fontDefault;
		readonly private ITexture texture = GraphicsManager.GetTexture( "facepalmlogo" );
		readonly private ITexture	texDofMask = GraphicsManager.GetTexture( "menudofmask" );
		private readonly string paragraph = TranslationManager.Get( "end_paragraph" );
		#endregion

		public MenuGameEnd2()
			: base( true, 2, 0.5f, true, ColorF.Black )
		{
			isRenderedAlways = true;
			isUpdatedAlways = true;

			AddButton( "ok", new Vector3D( 420, 430, 0 ), returnButton_OnClick, true );

			GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture( "sky_stars2" );
		}
		
		
		public override void Draw()
		{
			if(TE.GraphicsManager.RenderingMode == RenderMode.RenderToOriginalResolution)
				texDofMask.Draw( 400, 400, 0, 0, 20, 20, ColorF.White );
			float paragraphScale = 0.45f;

			float posY = 250;

			font.SetCorrection( false );
			// The paragraph is centred at x 460 and drawn at 0.45 scale, and it rotates with the
			// menu's ZAngle.
			font.DrawString( paragraph, 460, posY, 0, ColorF.White, paragraphScale, paragraphScale, ZAngle, TextAlignment.Center );
		}

		/// <summary>
		/// Called if screen has ended rendering gui and should switch to another screen
		/// </summary>
		protected override void OnMenuEnd()
		{
			BeforeMenuChange();
			// Constructing the main menu is what brings it up; this screen does not keep a
			// reference to it.
			new MenuMain( false, MenuMain.MenuFromState.None );
		}

		private void returnButton_OnClick( GuiWidget button )
		{
			// The switch to the main menu is left to OnMenuEnd rather than done here.
			FadeOut();
		}
	}

}
