/*
 * Builds the title menu. The constructor lays out a column of big buttons, keeps or restarts the
 * menu theme, fades the audio groups back up, and puts the cursor magnet on the button that leads
 * back to the screen the player came from. Each button handler only records a destination in
 * gotoState and calls FadeOut; OnMenuEnd later reads that state and starts a level, opens another
 * menu or exits. Update tracks idle time for festival attract mode and eases the master low-pass
 * filter each frame. A nested entity draws the animated backdrop behind the buttons.
 */
using System;

using System.IO;

using TE;
using AdvanceMath;
using SteamManagedWrapper;

namespace TheSwapper
{
	public class MenuMain: MenuBase
	{
		/// <summary>
		/// Idle seconds before festival mode may switch to attract mode; the idle time is built up
		/// from realDeltaTime in Update.
		/// </summary>
		private const float timeWithoutInputToEnterAttractMode = 10; // Seconds
		/// <summary>
		/// This profile level key marks a started game: it decides whether Continue is offered and
		/// whether New Game asks for confirmation.
		/// </summary>
		private const string introStartedLevelKey = "intro";

		/// <summary>
		/// Destination chosen by a button or by the idle timeout; it is set before FadeOut and read
		/// in OnMenuEnd.
		/// </summary>
		private enum MenuGotoState
		{
			ContinueGame,
			NewGame,
			Options,
			SwitchUser,
			Credits,
			Exit,
			AttractMode,
		}
		/// <summary>
		/// Which screen opened this menu; only the constructor uses it, to choose the default
		/// magnet button.
		/// </summary>
		public enum MenuFromState
		{
			None,
			Options,
			Profiles,
			Credits,
		}

		private MenuMain.MenuGotoState	gotoState;
		private float			timeWithoutInput;
		
		private MenuMain.MenuFromState	_from;

		/// <summary>
		/// Static, so the beta notice appears once per process rather than each time the menu is
		/// rebuilt.
		/// </summary>
		private static bool hasBeenInMenuBefore;

		/// <summary>
		/// Layout cursor for AddButtonBig: X stays fixed while Y moves down by buttonSpacingY after
		/// each button, and Draw also places the logo at this X.
		/// </summary>
		private		AdvanceMath.Vector3D	buttonPos	=
			new AdvanceMath.Vector3D( 470, 280, 0 );
		/// <summary>
		/// Starts at 70% of the big button line height; the constructor scales it by a further 0.8,
		/// giving 56% overall.
		/// </summary>
		private readonly float		buttonSpacingY	= GuiManager.CurrentGuiStyle.buttonTextStyleBig.LineHeight * 0.7f;
		

		private readonly ITexture	texTheSwapperLogo	= GraphicsManager.GetTexture( "theswapperlogo" );
		private readonly ITextStyle	font	= Program.Assets.fontDefault;
		/// <summary>
		/// Logo tint whose alpha FadeOut animates down to zero.
		/// </summary>
		private ColorF colorSwapperlogo = ColorF.White;

		public MenuMain( bool centerCursor, MenuMain.MenuFromState from = MenuMain.MenuFromState.None ): base( true )
		{
			this._from	= from;

			// Puts the cursor at the horizontal center, slightly above the middle, in normalized
			// viewport coordinates.
			if ( centerCursor )
			{
				InputManager.Core.SetMousePositionOnNormalizedViewportCoordinates( new Vector2D( 0.5f, 0.45f ) );
			}
			
			// Replaces the field's initial Y of 280 before any button is placed.
			buttonPos.Y = 250;
			buttonSpacingY *= 0.8f;

			// Continue appears only for a profile that has started the intro but not reached
			// FINISHED. It sits 30 units higher and adds an extra gap after itself, so New Game
			// lands at 220 + 2 × spacing instead of 250.
			if ( ProfileManager.CurrentProfile.IsLevelReached( introStartedLevelKey ) &&
			     !ProfileManager.CurrentProfile.IsLevelReached( "FINISHED" ) )
			{
				buttonPos.Y -= 30;
				this.AddButtonBig( "continue", continueButton_OnClick );
				buttonPos.Y += buttonSpacingY;
			}

			this.AddButtonBig( "newgame", newgameButton_OnClick );
			// The Options, Switch User and Credits buttons are kept so their magnets can be handed
			// to magnetHelper below.
			GuiButtonCenteredText optionsButton	= this.AddButtonBig( "options", optionsButton_OnClick );
			GuiButtonCenteredText switchuserButton	= this.AddButtonBig( "switchuser", switchuserButton_OnClick );
			GuiButtonCenteredText creditsButton	= this.AddButtonBig( "credits", creditsButton_OnClick );
			this.AddButtonBig( "shutdown", exitButton_OnClick );

			// Add twitter link
			if ( PrivateConfig.ShowTwitterLinks )
			{
				new TwitterButton( new Vector2D( 35, 485f ) );
			}

			this.StartSunRadius = 0f;

			// Constructed without keeping a reference; its own Update and Draw produce the
			// backdrop.
			new MenuMainDofMask();

			if ( PrivateConfig.IsBeta &&
			     !hasBeenInMenuBefore )
			{
				new GuiMessagebox( "betatitle", "betatext" );
				hasBeenInMenuBefore = true;
			}
			
			SoundManager.Core.SetGroupIsPlaying(SoundPlayerGroup.Group_0, true);

			// The ambient stream is read before the fades so the checks below can tell which theme
			// was playing.
			ISoundPlayer music = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music0Ambience);
			float fadeTime = 1.5f;
			// Each listed channel fades over 1.5 s; only the ambient channel passes music0, and
			// the others pass null.
			SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Master, fadeTime);
			SoundManager.Core.FadeOutStreams(music0, SoundStreamChannel.Music0Ambience, fadeTime);
			SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music1, fadeTime);
			SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music2, fadeTime);
			SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music3, fadeTime);
			SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.GuiSound0, fadeTime);
			
			bool success;

			// If the second theme was already playing, it is started again on the ambient channel
			// with the 1.5 s fade. Otherwise the first theme starts with a 0.5 s fade, but only
			// when it was not already the current sound, and playback jumps to 7 s in.
			if ( music != null && ReferenceEquals( music.Sound, music1 ) )
			{
				SoundManager.PlayStream(music1, SoundStreamChannel.Music0Ambience, -1f, fadeTime, true, out success);
			}
			else
			{
				ISoundPlayer mainBarToneStream = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music0Ambience);
				if ( mainBarToneStream == null ||
				     !ReferenceEquals( mainBarToneStream, music1 )
				)
				{
					if ( music == null ||
					     !ReferenceEquals( music.Sound, music0 )
					)
					{
						var menuMusicPlayer = SoundManager.PlayStream(music0, SoundStreamChannel.Music0Ambience, -1f, 0.5f, true, out success);
						menuMusicPlayer.PlaybackPositionInSeconds = 7;
					}
				}
			}

			// Resets blur spread to zero and removes any skybox texture for the menu.
			GraphicsManager.Renderer.PostFxBlurSpread	= 0f;

			GraphicsManager.Renderer.SkyBoxTexture	= null;

			this.FadeInAudio();

			this.RenderMoment	= RenderMoment.MenusAndHUD;

			this.FixSteamAchievementsHax();

			// Coming back from Options or Profiles puts the default magnet on the button that led
			// there, but only when a MagnetHelper is current.
			if ( this._from == MenuFromState.Options &&
			     MagnetHelper.Current != null
			)
			{
				this.magnetHelper.SetDefault( optionsButton.Magnet );
			}
			if ( this._from == MenuFromState.Profiles &&
			     MagnetHelper.Current != null
			)
			{
				this.magnetHelper.SetDefault( switchuserButton.Magnet );
			}
			// Set by creditsButton_OnClick and cleared here, so the Credits default applies just
			// once.
			if ( Globals.FromCreditsToMainMenuHack )
			{
				this.magnetHelper.SetDefault( creditsButton.Magnet );
				Globals.FromCreditsToMainMenuHack = false;
			}
		}
		
		public override void Update( float deltaTime, float realDeltaTime )
		{
			// Idle time resets on any mouse movement or left click; other input does not reset it
			// here.
			timeWithoutInput += realDeltaTime;

			if ( mouse.PositionDelta.Magnitude > 0 || mouse.IsJustPressed( MouseButton.Left ) )
			{
				timeWithoutInput = 0;
			}

			// Attract mode needs festival mode, the idle limit exceeded and the attractmode0 level
			// file present on disk.
			if ( PrivateConfig.FestivalModeEnabled && timeWithoutInput > timeWithoutInputToEnterAttractMode )
			{
				var attractModeName = "attractmode0";
				if ( File.Exists( FileHandling.PathSpLevels + attractModeName + FileHandling.FileExtensionLevel ) )
				{
					gotoState = MenuGotoState.AttractMode;

					FadeOut();
				}
			}

			// With tonemapping and cinematic both false, the base targets are resonance 1 and
			// cutoff 22000 Hz, eased at rate 0.2.
			bool tonemapping = 
				false;

			bool cinematic = false;

			float cateye = SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_RESONANCE;
			float targetCateye =  tonemapping ? 1.5f : 1f;
			// The vacuum flags override the base targets, and semi-vacuum is checked last, so it
			// wins when both are set. Semi-vacuum gives resonance 1.0 and cutoff 300, with the
			// cutoff eased at rate 2; vacuum gives 1.3 and 150.
			if (StartVacuum)
			{
				targetCateye = 1.3f;
			}
			if (StartSemiVacuum)
			{
				targetCateye = 1.0f;
			}
			// Each frame moves the current value toward the target by realDeltaTime at the given
			// rate instead of jumping to it.
			SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_RESONANCE = Matf.InterpolateTowardsValue(cateye, targetCateye, realDeltaTime, cinematic ? 20 : 0.2f);

			cateye = SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_CUTOFF;
			targetCateye = tonemapping ? 850 : 22000;
			if (StartVacuum)
			{
				targetCateye = 150;
			}
			if (StartSemiVacuum)
			{
				targetCateye = 300;
			}
			

			SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_CUTOFF = Matf.InterpolateTowardsValue(cateye, targetCateye, realDeltaTime, StartSemiVacuum? 2f: cinematic ? 20 : 0.2f);
			// Assigns the settings object back to the property so its setter runs after both field
			// changes.
			SoundManager.Core.SoundMasteringSettings = SoundManager.Core.SoundMasteringSettings;

			base.Update( deltaTime, realDeltaTime );
			
			// Set after base.Update, so the threshold stays at 1.2 whatever the base update did.
			GraphicsManager.Renderer.PostFxBloomThreshold = 1.2f;
		}
		
		public override void Draw()
		{
			float theSwapperlogoScale	= 0.4f;
			// The logo shares the button column's X, is drawn at scale 0.4 and takes its alpha
			// from colorSwapperlogo, so it fades with the menu.
			this.texTheSwapperLogo.Draw( buttonPos.X, 100, 0, 0, theSwapperlogoScale, theSwapperlogoScale, this.colorSwapperlogo, BlendingMode.Normal);
			
			if ( PrivateConfig.IsBeta )
			{
				float textScale	= 0.2f;
				this.font.DrawString( "NON-PUBLIC BUILD\nDO NOT REDISTRIBUTE!", 30, 30, 0f, new ColorF( 1, 1, 1, 0.8f ), textScale, textScale );
			}
		}

		protected override void OnMenuEnd()
		{
			// Every branch except Exit calls BeforeMenuChange first. Only Continue and New Game
			// fade the menu theme, so Options, Profiles, Credits and attract mode leave it
			// playing.
			switch ( this.gotoState )
			{
				case MenuMain.MenuGotoState.AttractMode:
				{
					this.BeforeMenuChange();

					// Attract mode and credits are played as levels starting at index 0 and marked
					// DontSaveProgress.
					PlayerSpawnInfo spawnInfo	= new PlayerSpawnInfo( "attractmode0", 0 );
					spawnInfo.DontSaveProgress	= true;
					new GameLevelStarter( spawnInfo );
					break;
				}
				case MenuMain.MenuGotoState.ContinueGame:
				{
					this.BeforeMenuChange();
					FadeMenuMusic();
					if ( PrivateConfig.TestDataCollectionEnabled )
					{
						new TestDataTime("", 0, TestDataTimeType.GameContinue);
					}
					// WorldManager.Init runs before the spawn info is built from the current
					// profile.
					WorldManager.Init();
					new GameLevelStarter( PlayerSpawnInfo.GenerateFromCurrentProfile() );
					break;
				}
				case MenuMain.MenuGotoState.NewGame:
				{
					this.BeforeMenuChange();
					FadeMenuMusic();
					// Progress is reset here even when the confirmation dialog already reset it,
					// so a first new game also starts from a reset profile.
					ProfileManager.CurrentProfile.ResetProgress();
					if ( PrivateConfig.TestDataCollectionEnabled )
					{
						new TestDataTime("", 0, TestDataTimeType.GameBegin);
					}
					WorldManager.Init();
					new GameLevelStarter( PlayerSpawnInfo.GenerateFromCurrentProfile() );
					break;
				}
				case MenuMain.MenuGotoState.Options:
				{
					this.BeforeMenuChange();
					new MenuOptions();
					break;
				}
				case MenuMain.MenuGotoState.SwitchUser:
				{
					this.BeforeMenuChange();
					new MenuProfiles( isGameStart: false );
					break;
				}
				case MenuMain.MenuGotoState.Credits:
				{
					this.BeforeMenuChange();

					PlayerSpawnInfo spawnInfo	= new PlayerSpawnInfo( "ending_credits", 0 );
					spawnInfo.DontSaveProgress	= true;
					new GameLevelStarter( spawnInfo );
					break;
				}
				case MenuMain.MenuGotoState.Exit:
				{
					if ( PrivateConfig.TestDataCollectionEnabled )
					{
						new TestDataTime("", 0, TestDataTimeType.GameContinue);
					}
					// Stat connections are closed before ExitHelper.Exit is called.
					PlayerstatHelper.KillAllConnections();
					ExitHelper.Exit();
					break;
				}
			}
		}
		
		/// <summary>
		/// Static theme handles; the constructor and FadeMenuMusic recognise the playing theme by
		/// reference comparison with these.
		/// </summary>
		public static ISound music0 = SoundManager.Get("menu_theme0");
		public static ISound music1 = SoundManager.Get("menu_theme1");

		/// <summary>
		/// Fades out and removes the ambient stream over 1 s, but only when it is one of the two
		/// menu themes, so any other ambience is left alone.
		/// </summary>
		private static void FadeMenuMusic()
		{
			ISoundPlayer music = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music0Ambience);
			if ( music != null )
			{
				if ( ReferenceEquals( music.Sound, music0 ) ||
				     ReferenceEquals( music.Sound, music1 )
				)
				{
					music.FadeOutAndRemove( 1f );
				}
			}
		}

		public override void FadeOut()
		{
			SoundManager.Core.GetGroupVolume(SoundPlayerGroup.Group_0);
			// Logo alpha goes from 1 to 0 over 0.2 s, and the completion callback pins it at 0;
			// base.FadeOut then runs the menu's own fade.
			SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 0.2f, false, (Interpolator i) =>
			                                                     {
				colorSwapperlogo.A = i.Value;
			}, (Interpolator i) =>
			                                                     {
				colorSwapperlogo.A = 0;
			});

			base.FadeOut();
		}

		void continueButton_OnClick( GuiWidget button )
		{
			gotoState = MenuGotoState.ContinueGame;
			FadeOut();
		}

		void newgameButton_OnClick( GuiWidget button )
		{
			// After a game has started, New Game asks for confirmation; otherwise it goes straight
			// to the NewGame state.
			if ( ProfileManager.CurrentProfile.IsLevelReached( introStartedLevelKey ) )
			{
				new GuiQuestionbox( "areyousurenewgametitle", "areyousurenewgametext", newGameQuestionBox_Click );
			}
			else
			{
				gotoState = MenuGotoState.NewGame;
				FadeOut();
			}
		}

		void optionsButton_OnClick( GuiWidget button )
		{
			gotoState = MenuGotoState.Options;
			FadeOut();
		}

		void switchuserButton_OnClick( GuiWidget button )
		{
			gotoState = MenuGotoState.SwitchUser;
			FadeOut();
		}

		void creditsButton_OnClick( GuiWidget button )
		{
			gotoState = MenuGotoState.Credits;
			// This global flag makes the next main menu put the default magnet on Credits.
			Globals.FromCreditsToMainMenuHack = true;
			FadeOut();
		}

		void exitButton_OnClick( GuiWidget button )
		{
			// Stats are sent before the question, so they go out even if the player then cancels.
			PlayerstatHelper.SendPlayerStats();
			new GuiQuestionbox( "areyousureexittitle", "areyousureexittext", areYouSureYouWantToExit_buttonClick );
		}

		void areYouSureYouWantToExit_buttonClick( bool wantsToExit )
		{
			// Besides the menu fade, exiting fades game audio and every listed stream over 0.25 s,
			// much faster than the 1.5 s used on entry.
			if ( wantsToExit )
			{
				gotoState = MenuGotoState.Exit;
				FadeOut();

				float audioFadeTime	= 0.25f;
				SoundManager.FadeoutAndPauseGameAudio( audioFadeTime );
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Master, audioFadeTime);
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music0Ambience, audioFadeTime);
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music1, audioFadeTime);
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music2, audioFadeTime);
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music3, audioFadeTime);
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.GuiSound0, audioFadeTime);
			}
		}

		/// <summary>
		/// Places a button at the current buttonPos with the extra argument 0.5, then moves Y down,
		/// so the order of calls sets the vertical order.
		/// </summary>
		private GuiButtonCenteredText AddButtonBig( string translationManagerKey, Action<GuiButton> happensOnPress )
		{
			GuiButtonCenteredText	button	= AddButtonCenteredText( translationManagerKey, buttonPos, happensOnPress, 0.5f);
			buttonPos.Y				+= buttonSpacingY;
			return button;
		}

		/// <summary>
		/// A confirmed new game resets progress and goes to NewGame; a refusal leaves the menu as
		/// it is.
		/// </summary>
		private void newGameQuestionBox_Click( bool wantsNewgame )
		{
			if ( wantsNewgame )
			{
				ProfileManager.CurrentProfile.ResetProgress();
				gotoState = MenuGotoState.NewGame;
				FadeOut();
			}
		}

		/// <summary>
		/// Fade in the audio because it can be muted between levels.
		/// </summary>
		private void FadeInAudio()
		{
			// Music group 0 eases from its current volume to the profile music volume over 0.6 s.
			// A single effect interpolator starts from group 2's level and drives groups 2, 4, 8,
			// 16, 32, 64, 128 and 256 together toward the effect volume.
			SceneManager.CurrentScene.InterpolatorManager.Create( SoundManager.Core.GetGroupVolume( SoundPlayerGroup.Group_0 ), ProfileManager.CurrentProfile.AudioMusicVolume, 0.6f, false, (Interpolator i) =>
			                                      {
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_0, i.Value );
			}, null );
			
			SceneManager.CurrentScene.InterpolatorManager.Create( SoundManager.Core.GetGroupVolume( SoundPlayerGroup.Group_2 ), ProfileManager.CurrentProfile.AudioEffectVolume, 0.6f, false, (Interpolator i) =>
			                                      {
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_2, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_4, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_8, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_256, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_16, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_32, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_64, i.Value );
				SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Group_128, i.Value );
			}, null );
		}

		/// <summary>
		/// Fix for when you buy the game after completing it already in Demo mode.
		/// </summary>
		private void FixSteamAchievementsHax()
		{
			// Story progress keys 201 to 210 map to achievements named "1" to "10"; for example,
			// key 203 sets achievement "3". Keys that are not available are skipped, and nothing
			// is cleared.
			for ( int i = 0; i < 10; i++ )
			{
				if ( ProfileManager.CurrentProfile.IsStoryProgressKeyAvailable( 201 + i ) )
				{
					Steam.SetAchievement( ( i + 1 ).ToStringInvariant() );
				}
			}
		}

		/// <summary>
		/// Backdrop entity drawn in the world pass at Z position 100.
		/// </summary>
		public class MenuMainDofMask: Entity
		{
			private readonly SineWaveGenerator	sineGenerator;
			private float	sine;
			private readonly ITexture	texDofMask;
			private readonly ITexture	texBg;

			public MenuMainDofMask()
			{
				this.RenderMoment	= RenderMoment.World;
				this.ZPosition	= 100;

				// Advanced by game deltaTime in Update; its value drives the depth wobble in Draw.
				this.sineGenerator	= new SineWaveGenerator( 0.1f );

				this.texDofMask	= GraphicsManager.GetTexture( "menudofmask" );
				this.texBg	= GraphicsManager.GetTexture( "sky_menu" );
			}

			public override void Update( float deltaTime, float realDeltaTime )
			{
				base.Update( deltaTime, realDeltaTime );

				this.sineGenerator.AddToSeed( deltaTime );
				this.sine	= this.sineGenerator.Value;
			}

			public override void Draw()
			{
				// Default rendering mode draws the mask at scale 8. Any other mode draws the sky
				// backdrop at a 16:9 aspect scaled by 0.65, placed 510 units past the camera Z
				// plus 50 times the sine value.
				if ( GraphicsManager.RenderingMode == RenderMode.Default )
				{
					this.texDofMask.Draw( 470, 300, 0, 0, 8, 8, ColorF.White, BlendingMode.None );
				}
				else
				{
					float texScale	= 0.65f;
					this.texBg.Draw( 470, 230, GraphicsManager.Camera.Position.Z + 460 + 50 + ( 50 * this.sine ), 0, (1280f/720f) * texScale, texScale, ColorF.White, BlendingMode.None );
				}
			}
		}
	}
}
