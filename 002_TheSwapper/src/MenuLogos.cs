/*
 * Startup logo screen that also fades in the ambient music. The constructor mutes the ambient
 * sound group, schedules the music stream after 0.2 s and the fade-out after TIME_FADE_IN, and
 * reads the target music volume from the default profile. Each Update moves the ambient group
 * volume a step toward that target. When the menu ends, control passes to StartMenuChooser.
 */
#region Using Directives

using AdvanceMath;
using TE;

#endregion

namespace TheSwapper
{
	public class MenuLogos : MenuBase
	{

		#region Constants

		private const float TIME_FADE_IN = 1.7f;
		private const float TIME_FADE_OUT = 1.7f;

		#endregion
		#region Fields
		private readonly float targetMusicVolume;

		private readonly ITexture texture = GraphicsManager.GetTexture( "facepalmlogo" );
		#endregion

		public MenuLogos()
			: base( true, TIME_FADE_IN, TIME_FADE_OUT, false, ColorF.Black )
		{
			SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Ambient, 0.6f );
			SceneManager.CurrentScene.DelayManager.Create( 0.2f, false, false, delegate( Delay d )
			{
				bool wasPlaying;
				// Uses MenuMain.music0 when a default profile name exists or exactly one profile
				// path is stored; otherwise it plays the vinyl ambience stream.
				var snd = ProfileManager.DefaultProfileName != null || ProfileManager.ProfilesNamePath.Count == 1 ? MenuMain.music0 : SoundManager.Get( "ambience_vinyl" );
				var player = SoundManager.PlayStream( snd, SoundStreamChannel.AmbientMusic, -1, GetMusicFadeInTime(), true, out wasPlaying );
				// Starts playback 3.5 seconds into the stream instead of at its beginning.
				player.PlaybackPositionInSeconds = 3.5f;

			} );
			SceneManager.CurrentScene.DelayManager.Create( TIME_FADE_IN, false, false, delegate( Delay d )
			{
				FadeOut( TIME_FADE_IN );
			} );

			RenderMoment = TE.RenderMoment.OverlayMenus;

			BoundingShape = OBRect2D.FromTexture( texture, Vector3D.Zero, 0 );

			isRenderedAlways = true;
			isUpdatedAlways = true;

			GraphicsManager.Renderer.SkyBoxTexture = null;

			// The ambient group starts silent, and Update raises it toward targetMusicVolume.
			SoundManager.Core.SetGroupVolume( SoundPlayerGroup.Ambient, 0f );
			string defaultName = ProfileManager.GetDefaultProfileName();
			Profile profile = defaultName == null ? null : ProfileManager.GetProfile( defaultName );
			// Falls back to 0.75 when there is no default profile name or the profile lookup
			// returns null.
			targetMusicVolume = ( profile != null ) ? profile.AudioMusicVolume : 0.75f;
		}

		#region Updating

		public override void Update( float deltaTime, float realDeltaTime )
		{
			// Uses realDeltaTime, so the volume keeps easing even when game time is scaled down.
			var volumeGoal = Matf.InterpolateTowardsValue( SoundManager.Core.GetGroupVolume(SoundPlayerGroup.Ambient), targetMusicVolume, realDeltaTime, 3.0f );
			SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Ambient, volumeGoal);

			base.Update( deltaTime, realDeltaTime );
		}
		#endregion

		public override void Draw()
		{
			texture.Draw( Globals.RenderWindow.ProjectionSize.X * 0.5f, Globals.RenderWindow.ProjectionSize.Y * 0.5f, 0, 0, 0.6f, 0.6f, ColorF.White );
		}

		/// <summary>
		/// Called if screen has ended rendering gui and should switch to another screen
		/// </summary>
		protected override void OnMenuEnd()
		{
			BeforeMenuChange();
			new StartMenuChooser();
		}

		static float GetMusicFadeInTime()
		{
			return 0.25f;
		}
	}

}
