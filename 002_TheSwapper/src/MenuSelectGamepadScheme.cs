/*
 * Lets the player choose the x360 or ps gamepad scheme for the current profile, or switch the
 * gamepad off. Each button handler records its choice, sets gotoState and then starts FadeOut.
 * OnMenuEnd reads gotoState to decide which menu to build next.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class MenuSelectGamepadScheme : MenuBase
	{
		protected enum MenuGotoState
		{
			MainMenu,
			ProfileManager,
			Options,
		}
		
		protected MenuGotoState gotoState = MenuGotoState.MainMenu;
		private readonly ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");
		private readonly float buttonSpacingY = GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 0.8f;

		public MenuSelectGamepadScheme()
			: base(false)
		{
			// Set on entry; only the disable button turns it back off.
			PrivateConfig.GamePadEnabled = true;

			Vector3D pos = new Vector3D(240f, 150f, 0);
			new GuiTitle("selectgamepadscheme", pos, null);
			// Button Y is the title's 150 plus an offset starting at 100. For line height h the
			// rows sit at 250, 250+h and 250+2h, at X 260 after the shift below.
			float currentButtonY = 100;
			pos.X += 20;
			float yStride = GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 1;

			{
				AddButton("gamepadscheme_x360", pos + new Vector3D(0, currentButtonY, 0), x360Button_OnClick, true);
				currentButtonY += yStride;
			}
			{
				AddButton("gamepadscheme_ps", pos + new Vector3D(0, currentButtonY, 0), psButton_OnClick, true);
				currentButtonY += yStride;
			}
			{
				AddButton("gamepadscheme_disable", pos + new Vector3D(0, currentButtonY, 0), disableButton_OnClick, true);
				currentButtonY += yStride;
			}

			GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");

			StartPostFxBlurDOF = 200;
			StartPostFxBlurFocalPoint = 0;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// Volumes move using real time, so they keep moving even when game time is slowed or
			// stopped.
			SoundManager.InterpolateAudioGroupVolumesTowardsValuesInProfile(ProfileManager.CurrentProfile, 5.0f, realDeltaTime);

			base.Update(deltaTime, realDeltaTime);
		}

		public override void Draw()
		{
			if (GraphicsManager.RenderingMode == RenderMode.RenderingMap)
				texDofMask.Draw(400, 400, 0f, 0f, 20f, 20f, ColorF.White);

		}

		protected void x360Button_OnClick(GuiWidget button)
		{
			ProfileManager.CurrentProfile.Pad_Scheme = GamepadScheme.x360;
			gotoState = MenuGotoState.MainMenu;
			FadeOut();
		}

		
		protected void psButton_OnClick(GuiWidget button)
		{
			ProfileManager.CurrentProfile.Pad_Scheme = GamepadScheme.ps3;
			gotoState = MenuGotoState.MainMenu;
			FadeOut();
		}

		protected void disableButton_OnClick(GuiWidget button)
		{
			PrivateConfig.GamePadEnabled = false;
			gotoState = MenuGotoState.MainMenu;
			FadeOut();
		}

		protected override void OnMenuEnd()
		{
			// The handlers here only ever set MainMenu; the other branches are reached only if
			// gotoState is set elsewhere.
			switch (gotoState)
			{
			case MenuGotoState.MainMenu:
				BeforeMenuChange();
				new MenuMain(false, MenuMain.MenuFromState.None);
				break;
			case MenuGotoState.ProfileManager:
				BeforeMenuChange();
				new MenuProfiles(false);
				break;
			case MenuGotoState.Options:
				BeforeMenuChange();
				new MenuOptionsGameStart();
				break;
			default:
				break;
			}
		}
	}
}
