/*
 * Builds the options menu, whose sliders and checkboxes start from the current profile and the
 * common settings profile and write edits straight back to them. Leaving through the return button
 * compares resolution, refresh rate and fullscreen with the values saved when the menu opened. If
 * any of them differ, a message box leads to ChangeResolution, which switches the window and asks
 * for confirmation. Confirming saves both profiles, and declining restores the saved values and
 * reopens the options. OnMenuEnd then picks the next scene from gotoState. A resolution change
 * marks the refresh-rate slider for rebuilding, and Update rebuilds it once the resolution slider
 * has settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TE;
using TE.Graphics;

using AdvanceMath;
using AdvanceMath.Geometry2D;
using AdvanceMath.Geometry3D;

namespace TheSwapper {
    /// <summary>
    /// Options screen; MenuOptionsGameStart below reuses it with a different exit button and exit
    /// target.
    /// </summary>
    public class MenuOptions : MenuBase {
        /// <summary>
        /// Target chosen by the click handlers and read by OnMenuEnd once the menu ends.
        /// </summary>
        protected enum MenuGotoState {
            None,
            MainMenu,
            PauseMenu,
            CheatMenu,
            KeyBindingMenu,
            OptionsMenu
        }

        /// <summary>
        /// Layout cursor: each row is placed here and Y then moves down one row, including inside
        /// CreateResolutionsSlider.
        /// </summary>
        private Vector3D buttonPos = new Vector3D(450, 75, 0);
        private readonly float buttonSpacingY;

        /// <summary>
        /// Mouse speed and slider value convert as slider = speed * 40 - 5 and speed = (slider + 5)
        /// / 40, so speed 1.0 shows as 35 and slider 0..100 spans 0.125..2.625.
        /// </summary>
        private const float MOUSE_SLIDER_MULTIPLIER = 40.0f;
        private const float MOUSE_SLIDER_OFFSET = 5.0f;

        /// <summary>
        /// Same mapping for the thumbstick, but its handler raises anything below 0.2 to 0.2.
        /// </summary>
        private const float GAMEPAD_SLIDER_MULTIPLIER = 40.0f;
        private const float GAMEPAD_SLIDER_OFFSET = 5.0f;

        /// <summary>
        /// Kept so the blur handler can lock or unlock bloom.
        /// </summary>
        private readonly GuiCheckbox bloomCheckBox;

        /// <summary>
        /// The return button overwrites this with PauseMenu, and the other handlers set their own
        /// targets.
        /// </summary>
        protected MenuGotoState gotoState = MenuGotoState.MainMenu;
        /// <summary>
        /// Set by MenuOptionsGameStart while the base constructor runs; it selects the game-start
        /// exits in OnMenuEnd.
        /// </summary>
        protected bool isGameStart = false;

        /// <summary>
        /// One entry per distinct width and height, in the same order as the resolution slider's
        /// indices.
        /// </summary>
        private List<DisplayConfig> resolutions;
        /// <summary>
        /// Same order as the refresh-rate slider's indices.
        /// </summary>
        private List<float> refreshRates;
        /// <summary>
        /// Snapshot taken on entry. Not readonly because RestoreDefaultResolution may clamp it to
        /// the desktop size.
        /// </summary>
        private int xResWhenEnteredMenu, yResWhenEnteredMenu;
        private readonly float refreshRateWhenEnteredMenu;
        private readonly bool wasFullscreenWhenEnteredMenu;

        /// <summary>
        /// Pending fullscreen choice; it reaches the profile only in ChangeResolution.
        /// </summary>
        private bool isFullScreen;
        private GuiSliderHorizontal resolutionSlider;
        private GuiSliderHorizontal refreshRateSlider;
        /// <summary>
        /// Set by the resolution handler and cleared by Update after it rebuilds the refresh-rate
        /// slider.
        /// </summary>
        private bool needsToRecreateRefreshrateSlider = false;
        /// <summary>
        /// Fixed row position, so a rebuilt refresh-rate slider lands where the first one was.
        /// </summary>
        private readonly Vector2D refreshRateSliderPos;
        /// <summary>
        /// Last handled resolution value, used to ignore change events that don't move the slider.
        /// </summary>
        private float resolutionPrevValue;

        private readonly ITexture texDofMask;

        protected Scene previousScene;
        protected MenuPause menuPause;

        public MenuOptions()
            : base(true) {

            magnetHelper.StrictlyStraigthAngles = false;
            magnetHelper.MaxSnapDistance = 1200;

            TranslationManager.Get(@"low");
            TranslationManager.Get(@"medium");
            TranslationManager.Get(@"best");

            TranslationManager.Get(@"off");
            TranslationManager.Get(@"medium");
            TranslationManager.Get(@"best");

            TranslationManager.Get(@"medium");
            TranslationManager.Get(@"best");
            TranslationManager.Get(@"off");

            TranslationManager.Get(@"on");

            buttonSpacingY = GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 0.6f;

            // Rows are 35 units apart, starting at x 500, y 40.
            float ysep = 35;
            buttonPos.X += 50;
            buttonPos.Y = 40;

            GuiSliderHorizontal slider = AddSliderHorizontal(@"volume", 0, 100, null, buttonPos, 300, volumeeffectSlider_OnValueChanged);
            buttonPos.Y += ysep;
            // Profile volume 0..1 shown as 0..100, e.g. 0.8 becomes 80.
            slider.Value = (int)(ProfileManager.CurrentProfile.AudioEffectVolume * 100);

            // The mouse row exists only on Windows; elsewhere the gamepad row moves up into its
            // place.
            if (OperatingSystemInfo.CurrentOS == TE.OperatingSystem.Windows) {
                slider = AddSliderHorizontal(@"mousesensitivity", 0, 100, null, buttonPos, 300, mousespeedSlider_OnValueChanged);
                buttonPos.Y += ysep;
                slider.Value = (int)((ProfileManager.CurrentProfile.MouseSpeed * MOUSE_SLIDER_MULTIPLIER) - MOUSE_SLIDER_OFFSET);

                // The row is still laid out but cannot be changed.
                if (ProfileManager.CommonSettingsProfile.DisableCustomMouseSensitivity)
                    slider.IsWidgetEnabled = false;
            }
            slider = AddSliderHorizontal(@"gamepadsensitivity", 0, 100, null, buttonPos, 300, gamepadspeedSlider_OnValueChanged);
            buttonPos.Y += ysep;
            // E.g. sensitivity 0.5 gives 0.5 * 40 - 5 = 15.
            slider.Value = (int)((ProfileManager.CurrentProfile.Pad_ThumbstickSensitivity * GAMEPAD_SLIDER_MULTIPLIER) - GAMEPAD_SLIDER_OFFSET);

            GuiCheckbox checkbox = AddCheckbox(@"subtitles", buttonPos, subtitlesCheckbox_OnCheckedChanged);
            buttonPos.Y += ysep;
            checkbox.IsChecked = ProfileManager.CurrentProfile.SubtitlesEnabled;

            checkbox = AddCheckbox(@"fullscreen", buttonPos, fullscreenCheckbox_OnCheckedChanged);
            buttonPos.Y += ysep;
            checkbox.IsChecked = ProfileManager.CommonSettingsProfile.IsFullscreen;
            // Entry fullscreen state, compared on return and restored if the new mode is declined.
            wasFullscreenWhenEnteredMenu = checkbox.IsChecked;

            checkbox = AddCheckbox(@"vsync", buttonPos, vsyncCheckbox_OnCheckedChanged);
            buttonPos.Y += ysep;
            checkbox.IsChecked = ProfileManager.CommonSettingsProfile.IsVsyncEnabled;

            xResWhenEnteredMenu = ProfileManager.CommonSettingsProfile.XResolution;
            yResWhenEnteredMenu = ProfileManager.CommonSettingsProfile.YResolution;
            refreshRateWhenEnteredMenu = ProfileManager.CommonSettingsProfile.ScreenRefreshRate;

            // The helper advances buttonPos by ysep itself, even if building the slider fails.
            CreateResolutionsSlider(ysep, slider);

            // The refresh-rate row sits directly under the resolution row.
            refreshRateSliderPos = buttonPos.ToVector2D();

            CreateRefreshRateSlider();

            buttonPos.Y += ysep;

            // Update rebuilds the refresh-rate slider whenever this flag is set, so clearing it
            // keeps the one just built.
            needsToRecreateRefreshrateSlider = false;

            checkbox = AddCheckbox(@"fpscap", buttonPos, fpscapCheckbox_OnCheckedChanged);
            checkbox.IsChecked = ProfileManager.CommonSettingsProfile.ScreenRefreshRateCapEnabled;

            var pos = new Vector3D(buttonPos.X + 40, buttonPos.Y, buttonPos.Z);
            // Slider 0..30 maps to a cap of 30..60 frames, e.g. a stored cap of 60 shows as 30.
            slider = AddSliderHorizontal(@"empty", 0, 30, 30, pos, 200, fpscapSlider_OnValueChanged);
            slider.Value = (int)ProfileManager.CommonSettingsProfile.ScreenRefreshRateCap - 30;

            buttonPos.Y += ysep;

            GuiCheckbox blurCheckbox = AddCheckbox(@"blur", buttonPos, blurCheckbox_OnCheckedChanged);
            buttonPos.Y += ysep;
            checkbox = AddCheckbox(@"bloom", buttonPos, bloomCheckbox_OnCheckedChanged);
            buttonPos.Y += ysep;			

            // bloomCheckBox is assigned before blur's state is set, because the blur handler reads
            // it.
            checkbox.IsChecked = ProfileManager.CurrentProfile.PostFxBloomQuality != GfxSetting.Off;
            bloomCheckBox = checkbox;
            blurCheckbox.IsChecked = ProfileManager.CurrentProfile.PostFxBlurQuality != GfxSetting.Off;

            AddButton(@"keybindings", new Vector3D(420, 450, 0), keyBindingMenuButton_OnClick, true, 0.3f, 1.6f);

            // Virtual, so the game-start subclass can swap this button.
            AddReturnToMainmenuButton();

            GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture(@"sky_stars2");

            StartPostFxBlurDOF = 200;
            StartPostFxBlurFocalPoint = 0;

            texDofMask = GraphicsManager.GetTexture(@"menudofmask");

            // Polled in Update for Escape.
            keyboard = InputManager.GetMenuInput().KeyboardState;
        }

        #region MenuBase Members

        /// <summary>
        /// Escape acts like the return button only when no widget has focus or the focused one has
        /// no parent. The refresh-rate slider is rebuilt only after the resolution slider has gone
        /// unchanged for more than 0.25 seconds and no fade is running, so dragging through several
        /// resolutions rebuilds it once.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime) {
            base.Update(deltaTime, realDeltaTime);

            if (keyboard.IsJustPressed(Key.Escape)) {
                if ((GuiManager.FocusedWidget == null) || (GuiManager.FocusedWidget.Parent == null)) {
                    returnButton_OnClick(null);
                }
            }

            if (needsToRecreateRefreshrateSlider && resolutionSlider.TimeValueHasNotBeenChanged > 0.25f && !IsFading) {
                CreateRefreshRateSlider();
                needsToRecreateRefreshrateSlider = false;
            }
        }

        /// <summary>
        /// Draws the depth-of-field mask texture, 20 by 20 at 400,400, only while rendering to a
        /// texture.
        /// </summary>
        public override void Draw() {
            if (GraphicsManager.RenderingMode == RenderMode.RenderToTexture) {
                texDofMask.Draw(400, 400, 0, 0, 20, 20, ColorF.White, BlendingMode.None);
            }
        }

        #endregion

        protected virtual void AddReturnToMainmenuButton() {
            AddButton(@"return", new Vector3D(50, 450, 0), returnButton_OnClick, true, 0, 2);
        }

        /// <summary>
        /// Only records the target and fades; OnMenuEnd opens the key binding menu.
        /// </summary>
        protected void keyBindingMenuButton_OnClick(GuiWidget button) {
            gotoState = MenuGotoState.KeyBindingMenu;
            FadeOut();
        }

        /// <summary>
        /// E.g. entering at 1280x720 and picking 1920x1080 shows the message box, while changing
        /// only the volume saves at once and fades out. In both cases a successful exit goes to
        /// PauseMenu.
        /// </summary>
        protected void returnButton_OnClick(GuiWidget button) {
            gotoState = MenuGotoState.PauseMenu;

            //If resolution has changed ask player if change is ok after change
            if (ProfileManager.CommonSettingsProfile.XResolution != xResWhenEnteredMenu ||
                ProfileManager.CommonSettingsProfile.YResolution != yResWhenEnteredMenu ||
                ProfileManager.CommonSettingsProfile.ScreenRefreshRate != refreshRateWhenEnteredMenu ||
                isFullScreen != wasFullscreenWhenEnteredMenu) {

                // Nothing is saved or faded here; ChangeResolution is the callback passed to the
                // box.
                new GuiMessagebox(@"changerestitle", @"changerestext", ChangeResolution, null);
            } else {
                ApplyChanges();
            }
        }

		/// <summary>
		/// Lists the display modes, keeps the first mode of each width and height, and labels them
		/// "WxH". It selects the index matching the profile resolution, or 0 if none matches. A
		/// slider is made only for two or more entries, so resolutionSlider may stay null. Any
		/// exception is logged as a warning and no slider is added.
		/// </summary>
		void CreateResolutionsSlider(float buttonPosSep, GuiSliderHorizontal slider) {
            try {
                resolutions = DisplayHelper.GetDisplayModes();
                resolutions = resolutions.GroupBy( res => new Vector2D( res.Width, res.Height ) ).Select( grp => grp.First() ).ToList(); //Allows us to only get each resolution once and removes all refreshrates

                // With scaled fullscreen, modes larger than the desktop are dropped.
                if ( PrivateConfig.FBOScaledFullscreen ) {
                    Vector2i maxRes = DisplayHelper.GetDesktopResolution( false );
                    resolutions = resolutions.Where( res => res.Width <= maxRes.X && res.Height <= maxRes.Y ).ToList();
                }

                int count = resolutions.Count;
                var resolutionList = new string[ count ];
                int currentResIndex = 0;
                for ( int x = 0; x < count; ++x ) {
                    DisplayConfig res = resolutions[ x ];
                    resolutionList[ x ] = res.Width + @"x" + res.Height;
                    if ( res.Width == ProfileManager.CommonSettingsProfile.XResolution && res.Height == ProfileManager.CommonSettingsProfile.YResolution )
						currentResIndex = x;
                }

                if ( count > 1 ) {
                    slider = AddSliderHorizontal( @"resolution", 0, count - 1, resolutionList, buttonPos, 300, resolutionSlider_OnValueChanged );
                    slider.Value = currentResIndex;
                    slider.CanSnapLeftAndRight = false;
                    resolutionSlider = slider;
                }
            } catch ( Exception e ) {
                Log.Write( "Something went wront while creating the resolutions slider.", e, DebugLevel.Warning );
            }

            buttonPos.Y += buttonPosSep;
        }

        /// <summary>
        /// Replaces the refresh-rate slider with one listing every mode at the profile's current
        /// resolution. It selects the rate that matches the entry rate, or index 0. E.g. with an
        /// entry rate of 60, a list of 50, 60 and 75 selects 60, and a list of 50 and 75 selects
        /// 50. With fewer than two rates, no slider is made and the profile rate is left as it was.
        /// </summary>
        void CreateRefreshRateSlider() {
            try {
                refreshRateSlider.RemoveIfIsNotNull();
                refreshRateSlider = null;

                string hzString = TranslationManager.Get( @"hz" );

                refreshRates = new List<float>();
                List<DisplayConfig> sameResModes = DisplayHelper.GetDisplayModesAllWithSameRes(
                        ProfileManager.CommonSettingsProfile.XResolution,
                        ProfileManager.CommonSettingsProfile.YResolution );
                int count = sameResModes.Count;
                var refreshList = new string[ count ];
                int currentRateIndex = 0;
                for ( int x = 0; x < count; ++x ) {
                    DisplayConfig res = sameResModes[ x ];
                    // Rates are formatted culture-invariantly and followed by the translated unit.
                    refreshList[ x ] = res.RefreshRate.ToStringInvariant() + hzString;
                    refreshRates.Add( res.RefreshRate );
                    if ( res.RefreshRate == refreshRateWhenEnteredMenu )
                        currentRateIndex = x;
                }

                if ( refreshRates.Count > 1 ) {
                    // Keeps the profile rate matching the selected entry, which after a resolution
                    // change may differ from the old rate.
                    ProfileManager.CommonSettingsProfile.ScreenRefreshRate = refreshRates[ currentRateIndex ];

                    refreshRateSlider = AddSliderHorizontal( @"refreshrate", 0, count - 1, refreshList, refreshRateSliderPos.ToVector3D( 0 ), 300, refreshrateSlider_OnValueChanged, 1.08f );
                    refreshRateSlider.Value = currentRateIndex;
                    refreshRateSlider.CanSnapLeftAndRight = false;
                }
            } catch (Exception e) {
                Log.Write("Something went wront while creating the refresh rate slider.", e, DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Slider 0..100 becomes 0..1 and goes to every effect, menu and music group. The profile
        /// keeps the effect and atmosphere volume at that value and the music volume at 0.75 of it,
        /// e.g. slider 80 gives 0.8, 0.8 and 0.6.
        /// </summary>
        void volumeeffectSlider_OnValueChanged(GuiSliderHorizontal slider) {
            float value = slider.Value * 0.01f;

            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Effects, value);
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Battle, value);
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Dialog, value);
			SoundManager.Core.SetGroupVolume(SoundPlayerGroup.SfxIngame, value);
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.SfxPlayer, value);
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.SfxPlayerPerception, value);
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Atmosphere, value);

			SoundManager.Core.SetGroupVolume(SoundPlayerGroup.SfxMenu, value);
			
            ProfileManager.CurrentProfile.AudioEffectVolume = value;

            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Music, value);
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.MusicMenu, value);

            ProfileManager.CurrentProfile.AudioMusicVolume = value * 0.75F;

            ProfileManager.CurrentProfile.AudioAtmosphereVolume = value;
        }

		void mousespeedSlider_OnValueChanged(GuiSliderHorizontal slider) {
			var value = (slider.Value + MOUSE_SLIDER_OFFSET) / MOUSE_SLIDER_MULTIPLIER;
			ProfileManager.CurrentProfile.MouseSpeed = value;
		}

        void gamepadspeedSlider_OnValueChanged(GuiSliderHorizontal slider) {
            // The floor only affects slider values 0..2, e.g. slider 0 gives 0.125 and becomes
            // 0.2. Slider 3 gives exactly 0.2.
            float value = Math.Max(0.2f, (slider.Value + GAMEPAD_SLIDER_OFFSET) / GAMEPAD_SLIDER_MULTIPLIER);
            ProfileManager.CurrentProfile.Pad_ThumbstickSensitivity = value;
        }

        void fullscreenCheckbox_OnCheckedChanged(GuiCheckbox box) {
            isFullScreen = box.IsChecked;
        }

        /// <summary>
        /// Writes the chosen width and height into the profile at once, but the window changes only
        /// in ChangeResolution. The refresh-rate slider is removed now, because its rates belong to
        /// the old resolution, and Update rebuilds it later.
        /// </summary>
        void resolutionSlider_OnValueChanged(GuiSliderHorizontal slider) {
            if (slider.Value != resolutionPrevValue) {
				int index = slider.Value;
                resolutionPrevValue = slider.AbsoluteValue;
                ProfileManager.CommonSettingsProfile.XResolution = resolutions[index].Width;
                ProfileManager.CommonSettingsProfile.YResolution = resolutions[index].Height;

                refreshRateSlider.RemoveIfIsNotNull();
                refreshRateSlider = null;
                needsToRecreateRefreshrateSlider = true;
            }
        }

        void refreshrateSlider_OnValueChanged(GuiSliderHorizontal slider) {
            int index = slider.Value;
            // The index matches refreshRates because both lists were filled in the same loop.
            ProfileManager.CommonSettingsProfile.ScreenRefreshRate = refreshRates[index];
        }

        void vsyncCheckbox_OnCheckedChanged(GuiCheckbox box) {
            ProfileManager.CommonSettingsProfile.IsVsyncEnabled = box.IsChecked;
        }

        /// <summary>
        /// Blur uses Medium or Off, and bloom can only be toggled while blur is on. Bloom's own
        /// setting is not changed here.
        /// </summary>
        void blurCheckbox_OnCheckedChanged(GuiCheckbox box) {
            ProfileManager.CurrentProfile.PostFxBlurQuality = box.IsChecked ? GfxSetting.Medium : GfxSetting.Off;
            bloomCheckBox.ValueChangeable = box.IsChecked;
        }

        void bloomCheckbox_OnCheckedChanged(GuiCheckbox box) {
            ProfileManager.CurrentProfile.PostFxBloomQuality = box.IsChecked ? GfxSetting.Best : GfxSetting.Off;
        }

        void subtitlesCheckbox_OnCheckedChanged(GuiCheckbox box)
        {
            ProfileManager.CurrentProfile.SubtitlesEnabled = box.IsChecked;
        }

        void fpscapCheckbox_OnCheckedChanged(GuiCheckbox box) {
            ProfileManager.CommonSettingsProfile.ScreenRefreshRateCapEnabled = box.IsChecked;
        }

        void fpscapSlider_OnValueChanged(GuiSliderHorizontal slider) {
            // Inverse of the constructor mapping: 0..30 becomes 30..60.
            ProfileManager.CommonSettingsProfile.ScreenRefreshRateCap = slider.Value + 30;
        }

        #region Scene Handling

        /// <summary>
        /// Dispatches on gotoState. MainMenu opens the main menu, and OptionsMenu reopens this menu
        /// as the same kind, carrying over the pause links. PauseMenu without a pause menu opens
        /// the game-start chooser or the main menu. With a pause menu, PauseMenu removes this
        /// scene, restores previousScene and restarts the pause menu. KeyBindingMenu opens the
        /// binding menu in a fresh scene.
        /// </summary>
        protected override void OnMenuEnd() {
            switch (gotoState) {
                case MenuGotoState.MainMenu:
                    BeforeMenuChange();
                    new MenuMain(false, MenuMain.MenuFromState.Options);
                    break;

                case MenuGotoState.OptionsMenu:
                    BeforeMenuChange();
                    // isGameStart decides the subclass, so a reopened game-start menu keeps its
                    // continue button.
                    MenuOptions reopenedMenu = isGameStart ? new MenuOptionsGameStart() : new MenuOptions();
                    reopenedMenu.previousScene = previousScene;
                    reopenedMenu.menuPause = menuPause;
                    break;

                case MenuGotoState.PauseMenu:
                    if (menuPause == null) {
                        BeforeMenuChange();
                        if (isGameStart) {
                            new StartMenuChooserGamepadSelect();
                        }
                        else {
                            new MenuMain(false, MenuMain.MenuFromState.Options);
                        }
                    }
                    else {
                        // Stops the current frame's update before the current scene is removed.
                        GameStateController.StopCurrentFrameUpdate();
                        SceneManager.RemoveScene(SceneManager.CurrentScene);
                        //Go back to Pause Menu
                        SceneManager.CurrentScene = previousScene;
                        menuPause.Restart();
                    }
                    break;

                case MenuGotoState.KeyBindingMenu:
                    {
                        GameStateController.StopCurrentFrameUpdate();
                        Scene newScene = new Scene(new CullingSystemBruteForce());
                        // Captured before switching scenes, so MenuInputBindings gets the scene
                        // and menu to come back to.
                        Scene oldScene = SceneManager.CurrentScene;

                        SceneManager.AddScene(newScene);
                        SceneManager.CurrentScene = newScene;

                        new MenuInputBindings(oldScene, this);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Saves both profiles, then fades out; the fade leads to OnMenuEnd with whatever gotoState
        /// holds.
        /// </summary>
        void ApplyChanges() {
            ProfileManager.CurrentProfile.SaveSettings();
            ProfileManager.CommonSettingsProfile.SaveSettings();

            FadeOut();
        }

        /// <summary>
        /// Opens the timed confirmation first, then applies the new mode. With scaled fullscreen or
        /// a windowed target, a size larger than the desktop is replaced by the full desktop size.
        /// E.g. 2560x1440 on a 1920x1080 desktop becomes 1920x1080, and both dimensions are
        /// replaced even if only one is too large.
        /// </summary>
        void ChangeResolution() {
            new GuiQuestionboxTimed(@"changedresoktitle", @"changedresoktext", ResolutionQuestionAnswer_Click, RestoreDefaultResolution, 20, null);


			if (PrivateConfig.FBOScaledFullscreen || !ProfileManager.CommonSettingsProfile.IsFullscreen) {
                Vector2i maxRes = DisplayHelper.GetDesktopResolution( false );
                if (ProfileManager.CommonSettingsProfile.XResolution > maxRes.X || ProfileManager.CommonSettingsProfile.YResolution > maxRes.Y) {
                    ProfileManager.CommonSettingsProfile.XResolution = maxRes.X;
                    ProfileManager.CommonSettingsProfile.YResolution = maxRes.Y;
                }
            }

            ProfileManager.CommonSettingsProfile.IsFullscreen = isFullScreen;

			if (ProfileManager.CommonSettingsProfile.IsFullscreen) {
				// A stored rate of 0 is passed on as -1.
				Globals.RenderWindow.GoFullscreenWithSetRes(ProfileManager.CommonSettingsProfile.XResolution, ProfileManager.CommonSettingsProfile.YResolution, 32, ProfileManager.CommonSettingsProfile.ScreenRefreshRate == 0 ? -1 : ProfileManager.CommonSettingsProfile.ScreenRefreshRate);
			} else {
				Globals.RenderWindow.GoWindowed(ProfileManager.CommonSettingsProfile.XResolution, ProfileManager.CommonSettingsProfile.YResolution, 0, 0);
			}
        }

        /// <summary>
        /// Yes saves and leaves with the PauseMenu target, and no restores the entry mode.
        /// </summary>
        void ResolutionQuestionAnswer_Click(bool yes) {
            if (yes) {
                ApplyChanges();
                return;
            }

            RestoreDefaultResolution();
        }

        /// <summary>
        /// Also the second callback of the timed question box. It clamps the entry size the same
        /// way ChangeResolution does, using the entry fullscreen state, and writes every entry
        /// value back. It switches the window, then saves and fades with the OptionsMenu target, so
        /// the options menu reopens.
        /// </summary>
        void RestoreDefaultResolution()
        {
			if (PrivateConfig.FBOScaledFullscreen || !wasFullscreenWhenEnteredMenu) {
                Vector2i maxRes = DisplayHelper.GetDesktopResolution( false );
                if (xResWhenEnteredMenu > maxRes.X || yResWhenEnteredMenu > maxRes.Y) {
                    xResWhenEnteredMenu = maxRes.X;
                    yResWhenEnteredMenu = maxRes.Y;
                }
            }

            ProfileManager.CommonSettingsProfile.IsFullscreen = wasFullscreenWhenEnteredMenu;
            ProfileManager.CommonSettingsProfile.XResolution = xResWhenEnteredMenu;
            ProfileManager.CommonSettingsProfile.YResolution = yResWhenEnteredMenu;
            ProfileManager.CommonSettingsProfile.ScreenRefreshRate = refreshRateWhenEnteredMenu;

			if (ProfileManager.CommonSettingsProfile.IsFullscreen) {
				Globals.RenderWindow.GoFullscreenWithSetRes(ProfileManager.CommonSettingsProfile.XResolution, ProfileManager.CommonSettingsProfile.YResolution, 32, ProfileManager.CommonSettingsProfile.ScreenRefreshRate == 0 ? -1 : ProfileManager.CommonSettingsProfile.ScreenRefreshRate);
			} else {
				Globals.RenderWindow.GoWindowed(ProfileManager.CommonSettingsProfile.XResolution, ProfileManager.CommonSettingsProfile.YResolution, 0, 0);
			}

            gotoState = MenuGotoState.OptionsMenu;

            ApplyChanges();
        }
    }

    /// <summary>
    /// Game-start variant: its exit reads "continue", and with no pause menu it leads to the start
    /// chooser.
    /// </summary>
    public class MenuOptionsGameStart : MenuOptions {
        /// <summary>
        /// Runs from the base constructor, so isGameStart is already true before OnMenuEnd can run.
        /// </summary>
        protected override void AddReturnToMainmenuButton() {
            isGameStart = true;
            AddButton(@"continue_notcaps", new Vector3D(50, 450, 0), returnButton_OnClick, true);
        }
    }
}
