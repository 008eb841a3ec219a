/*
 * Runs a menu screen where the player types a name for a new profile. The text field's change
 * handler copies the text into name. Each frame, Update enables the OK button and maps Enter and
 * Escape to it. OK checks the name, adds the profile and, when other profiles exist, asks whether
 * to make it the default. Choosing sets the current profile, records Options as the next menu and
 * fades out. OnMenuEnd then builds the menu stored in gotoState.
 */
using AdvanceMath;
using TE;
using TE.Graphics;

namespace TheSwapper
{
// ------------------------------------------------------------------------------------------------------
	
	public class MenuNewProfileGameStart : MenuBase
	{
        private readonly GuiTextfield textfieldWidget;
        private readonly GuiButton okButtonWidget;
		private readonly float buttonSpacingY = GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 0.6f;
		
		protected bool isGameStart = false;
		
		protected enum MenuGotoState
		{
			MainMenu,
			ProfileManager,
			Options
		}
		/// <summary>
		/// Set before FadeOut so OnMenuEnd knows which menu to open; if never assigned it holds
		/// MainMenu, the enum's zero value.
		/// </summary>
		protected MenuGotoState gotoState;
		
		protected string name = "";
		
		private readonly ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");
	
		
		// -----------------------
		
		public MenuNewProfileGameStart(bool isGameStart=false)
			: base(false)
		{
			this.isGameStart = isGameStart;
			
			Vector3D position = new Vector3D(440, 220, 0);
			
			textfieldWidget = AddTextfield("typeyourname", position, 250, ProfileManager.MaxProfileNameLength, nameTextfield_ValueChanged);
			
			// Places the OK button 50 units below the text field, at (440, 270, 0).
			position += new Vector3D(00, 50, 0);
			
			okButtonWidget = AddButton("ok", position, okButton_OnClick, true);
			
			GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");
			
			StartPostFxBlurDOF = 200;
			StartPostFxBlurFocalPoint = 0;
		}
		
		// -----------------------
		
		public override void Update(float deltaTime, float realDeltaTime)
		{
			// OK is usable only when the field holds text and IsSteamDaisyWheelVisible is false;
			// otherwise it is drawn half visible.
			okButtonWidget.IsWidgetEnabled = (textfieldWidget.Text.Length > 0) && !textfieldWidget.IsSteamDaisyWheelVisible;
			okButtonWidget.DrawHalfVisible = !okButtonWidget.IsWidgetEnabled;
			
			// Enter confirms and Escape triggers escape, while no message box's button has the focus.
			bool isBoxClosed = GuiManager.FocusedWidget == null || GuiManager.FocusedWidget.Parent == null;
			if (isBoxClosed && okButtonWidget.IsWidgetEnabled && keyboard.IsJustPressed(Key.Enter))
				okButton_OnClick(null);
			
			if (isBoxClosed && keyboard.IsJustPressed(Key.Escape))
			{
				onEscape();
			}
			
			SoundManager.InterpolateAudioGroupVolumesTowardsValuesInProfile(ProfileManager.CurrentProfile, 5, realDeltaTime);
			
			base.Update(deltaTime, realDeltaTime);
		}
		
		public override void Draw()
		{
			if (GraphicsManager.RenderingMode == RenderMode.GUI)
			{
				texDofMask.Draw(400, 400, 0, 0, 20, 20, ColorF.White, BlendingMode.None);
			}
		}
		
		/// <summary>
		/// Does nothing here; subclasses override it to react to Escape.
		/// </summary>
		protected virtual void onEscape()
	    {
	        
	    }
		
		protected void okButton_OnClick(GuiWidget button)
		{
			// Create new profile
			if (name.Length < 3)
			{
				new GuiMessagebox("profiletooshorttitle", "profiletooshorttext");
				return;
			}
			
			// The name must also pass PathSanitizer.IsAllowedFilename before a profile is created.
			if (PathSanitizer.IsAllowedFilename(name) == false)
			{
				new GuiMessagebox("notallowedtitle", "isnotanallowednamewindowstext");
				return;
			}
			
			if (ProfileManager.IsProfileNameAvailable(name))
			{
				ProfileManager.AddProfile(name);
				// When the new profile is the only one, it becomes the default without asking.
				if (ProfileManager.NumberOfProfiles > 1)
					new GuiQuestionbox("profilesetasdefaulttitle", "profilesetasdefaulttext", setasdefaultQuestion_Clicked);
				else
					setasdefaultQuestion_Clicked(true);
			}
			else
			{
				new GuiMessagebox("profilenotavailabletitle", "profilenotavailabletext");
			}
		}

		protected virtual void setasdefaultQuestion_Clicked(bool set)
		{
			if (set)
				ProfileManager.SetAsDefaultProfile(name);
			// Whatever the answer, the new profile becomes the current one before the fade to the
			// options menu.
			ProfileManager.SetCurrentProfile(name);

			gotoState = MenuGotoState.Options;
			FadeOut();
		}
		
		private void nameTextfield_ValueChanged(GuiTextfield field)
		{
			name = field.Text;
		}
		
		protected override void OnMenuEnd ()
		{
			switch (gotoState)
			{
				case MenuGotoState.MainMenu:
					BeforeMenuChange();
					new MenuMain(false);
					break;

				case MenuGotoState.ProfileManager:
					BeforeMenuChange();
					// Hands isGameStart on to the profiles menu.
					new MenuProfiles(isGameStart);
					break;

				case MenuGotoState.Options:
					BeforeMenuChange();
					new MenuOptionsGameStart();
					break;
			}
		}
	}
	
// ------------------------------------------------------------------------------------------------------
}
