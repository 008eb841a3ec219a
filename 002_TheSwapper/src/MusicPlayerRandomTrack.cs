/*
 * Plays music tracks on the Music2 stream channel, choosing each one at random from up to six
 * assets that share a base name. The Song setter loads the assets. PostInit, a trigger or
 * re-enabling starts playback. Each track's finished event schedules the next one through a short
 * frame countdown in Update and then a random silence. A pick skips recently played streams so a
 * track does not repeat too soon. When the song is the cave music, Update also fades the Music
 * channel stream toward 0.8 while a Music2 track is mid-playback, and back to its default volume
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.Scripting;
using TE.Graphics;
using TE.Graphics.EffectAffectors;
using TE.Graphics.CustomDrawables;
using TE.Audio;
using TE.Input;


namespace TheSwapper
{
	[EditorIcon( "audio_editoricon" )]
	[Editable( "MusicPlayerRandomTrack", EditorImageName = "audio_editoricon", Info = "Plays 2D looping sounds from tracks with otherwise same names ending with a different number.", Group="Audio:AudioPlayers" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class MusicPlayerRandomTrack : Entity,
		IPostInitializable, ITriggable, IAffectsAudio
	{
		/// <summary>
		/// Compared with songName by exact equality in Update, not as a substring.
		/// </summary>
		const string CAVE_MUSIC_NAMECONTAINS = "music_cave";

		

		/// <summary>
		/// Size of songs: the unnumbered asset plus numbered ones, with suffixes going up to 5 at
		/// most.
		/// </summary>
		const int songCount = 6;

		string songName = "";

		GameControllerBase gameController;

		/// <summary>
		/// Number of filled slots in songs. Random picks draw only from indices below it.
		/// </summary>
		int loadedSongCount = 0;

		/// <summary>
		/// The loaded tracks fill consecutive slots from index 0: the unnumbered asset first if it
		/// exists, then the numbered assets in order.
		/// </summary>
		readonly ISound[] songs;
		readonly Queue<ISound> lastPlayedSongs = new Queue<ISound>();

		ISoundPlayer player;

		/// <summary>
		/// Counts down in Update frames; 0 means no track is pending.
		/// </summary>
		int playNextTrackCounter = 0;

		/// <summary>
		/// Set when the entity is disabled, which makes PostInit skip the automatic start.
		/// </summary>
		bool onHold = false;

		public MusicPlayerRandomTrack()
		{
			isUpdatedAlways = true;
			// FadeInTime 4 and Volume 0 match the editor defaults.
			FadeInTime = 4f;
			Volume = 0f;
			songs = new ISound[ songCount ];
		}

		/// <summary>
		/// Gets or sets the song. Do not use this as a base 2D sound.
		/// </summary>
		[Editable( "Song" )]
		public string Song
		{
			get
			{
				return songName;
			}
			set
			{
				// Example: with music_x, music_x1 and music_x2 present, slots 0 to 2 hold them and
				// loadedSongCount is 3. If music_x is absent, the loop also tries music_x0.
				if ( value != null )
				{
					// The count is reset before loading. A name with no assets therefore leaves
					// songName unchanged but loadedSongCount at 0, and playback then starts
					// nothing.
					loadedSongCount = 0;

					int loopStartIdx = 0;
					ISound tmpSnd = SoundManager.Get( value, true );
					if ( tmpSnd != null )
					{
						loopStartIdx = 1;
						songs[ 0 ] = tmpSnd;
						loadedSongCount++;
					}
					for ( int i = loopStartIdx; i < songCount; i++ )
					{
						tmpSnd = SoundManager.Get( value + i.ToString(), true );
						if ( tmpSnd != null )
						{
							songs[ loadedSongCount ] = tmpSnd;
							loadedSongCount++;
						}
					}

					if ( loadedSongCount > 0 )
					{
						songName = value;
					}
				}
			}
		}



		

		float BgPlayerFadedVol
		{
			get
			{
				return 0.8f;
			}
		}

		float BgPlayerFadeSpd
		{
			get
			{
				return 1;
			}
		}
		



		


		public override void Update( float deltaTime, float realDeltaTime )
		{
			// Music carries the cave stream; Music2 carries the tracks this player starts.
			var plCave = SoundManager.Core.GetCurrentMainStream( SoundStreamChannel.Music );
			var plNoCave = SoundManager.Core.GetCurrentMainStream( SoundStreamChannel.Music2 );
			if ( plCave != null && songName.Equals( CAVE_MUSIC_NAMECONTAINS ) )
			{
				// Adapt musics to their volumes.
				if ( plNoCave != null )
				{
					// True when the Music2 stream is past its start and more than one second
					// before its end.
					bool notPlaying = plNoCave.PlaybackPositionInSeconds != 0 &&
						plNoCave.PlaybackPositionInSeconds < plNoCave.Sound.LengthInSeconds - 1;
					if ( notPlaying )
					{
						plCave.Volume = Matf.InterpolateTowardsValue( plCave.Volume,
							BgPlayerFadedVol, realDeltaTime, BgPlayerFadeSpd );
					}
					else
					{
						plCave.Volume = Matf.InterpolateTowardsValue( plCave.Volume,
							plCave.Sound.DefaultSoundPlayConfig.Volume, realDeltaTime, BgPlayerFadeSpd );
					}
				}
				else
				{
					plCave.Volume = Matf.InterpolateTowardsValue( plCave.Volume,
						plCave.Sound.DefaultSoundPlayConfig.Volume, realDeltaTime, BgPlayerFadeSpd );
				}
			}
			
			
			// PlayRandomTrack sets the countdown to 3, so the pick runs on the second Update after
			// a track finishes (3 to 2, then 2 to 1). It then waits a random silence between the
			// min and max before playing, and clears the countdown.
			if ( playNextTrackCounter > 0 )
			{
				playNextTrackCounter--;
				if ( playNextTrackCounter == 1 )
				{
					float randNextTrackDelay = Matf.Random.Float( MinSilenceBetweenTracks, MaxSilenceBetweenTracks );
					if ( randNextTrackDelay > 0 )
					{
                        // The delayed callback rechecks enabled because the entity can be disabled
                        // during the silence.
                        SceneManager.CurrentScene.DelayManager.Create(randNextTrackDelay, false, false, (d) =>
						{
							if ( enabled ) PlayRandomTrackActually();
						} );
					}
					else
					{
						PlayRandomTrackActually();
					}
					playNextTrackCounter = 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets the fade-in time of the tracks the player is supposed to play.
		/// </summary>
		[Editable( "FadeInTime", DefaultValue = 4 )]
		public float FadeInTime
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the start volume of the sound the player is supposed to play.
		/// </summary>
		[Editable( "Volume", DefaultValue = 0 )]
		public float Volume
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the playback speed of the sound the player is supposed to play.
		/// </summary>
		[Editable( "PlaybackSpeed", DefaultValue = 0 )]
		public float PlaybackSpeed
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the max distance of the sound the player is supposed to play.
		/// </summary>
		[Editable( "MaxDistance", DefaultValue = 0 )]
		public float MaxDistance
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the min distance of the sound the player is supposed to play.
		/// </summary>
		[Editable( "MinDistance", DefaultValue = 0 )]
		public float MinDistance
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the maximum silence between two tracks.
		/// </summary>
		[Editable( "MaxSilenceBetweenTracks", DefaultValue = 0 )]
		public float MaxSilenceBetweenTracks
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the minimum silence between two tracks.
		/// </summary>
		[Editable( "MinSilenceBetweenTracks", DefaultValue = 0 )]
		public float MinSilenceBetweenTracks
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets whether playback only starts when triggered.
		/// </summary>
		[Editable( "PlayOnlyWhenTriggered" )]
		public bool PlayOnlyWhenTriggered
		{
			get;
			set;
		}

		/// <summary>
		/// Stores the controller. Unless playback waits for a trigger or the entity was disabled
		/// before this call, it starts with the fading handover.
		/// </summary>
		public void PostInit( GameControllerBase gameController )
		{
			this.gameController = gameController;

			if ( !PlayOnlyWhenTriggered && !onHold )
			{ 
				PlayRandomTrackActually( true );
			}
		}

		void PlayRandomTrack()
		{
			// Only arms the countdown; Update does the actual pick.
			playNextTrackCounter = 3;
		}

		void PlayRandomTrackActually( bool delayed )
		{
			if ( delayed )
			{
				// Old Music2 streams fade out over 7.5 seconds (3 times 2.5), and the new pick
				// runs after 5 seconds (3 plus 2), so the two overlap.
				const float stopDelay = 3;
				const float pause = 2;

				var plNoCave = SoundManager.Core.GetCurrentMainStream( SoundStreamChannel.Music2 );
				ISound plNoCaveSnd = null;
				// Dropping the last character yields the base name; for example, music_cave3
				// becomes music_cave. If a track of this set is already playing, it keeps playing
				// and only this finished handler is attached to it.
				if ( plNoCave != null && plNoCave.Sound.AudioAssetName.Substring( 0, plNoCave.Sound.AudioAssetName.Length - 1 ) == songName )
				{
					plNoCaveSnd = plNoCave.Sound;
					plNoCave.ClearOnFinishedEvent();
					plNoCave.OnFinishedPlaying += new SoundPlayerFinishedPlayingDelegate( OnTrackFinishedPlaying );
					return;
				}

				SoundManager.Core.FadeOutStreams( plNoCaveSnd, SoundStreamChannel.Music2, stopDelay * 2.5f );

				SceneManager.CurrentScene.DelayManager.Create( stopDelay + pause, false, false, ( d ) =>
				{
					if ( enabled ) PlayRandomTrackActually();
				} );
			}
			else
			{
				PlayRandomTrackActually();
			}
		}

		void PlayRandomTrackActually()
		{
			// With nothing loaded, no track starts and player keeps its previous value.
			if ( loadedSongCount < 1 )
				return;

			var plNoCave = SoundManager.Core.GetCurrentMainStream( SoundStreamChannel.Music2 );
			if ( plNoCave != null && plNoCave.Sound.AudioAssetName.Substring( 0, plNoCave.Sound.AudioAssetName.Length - 1 ) == songName )
			{
				plNoCave.ClearOnFinishedEvent();
				plNoCave.OnFinishedPlaying += new SoundPlayerFinishedPlayingDelegate( OnTrackFinishedPlaying );
				return;
			}


			ISound[] queueArr = SoundManager.Core.LastPlayedStreams( SoundStreamChannel.Music2 ).ToArray();

			// Only queue entries from startIndex onward block a candidate, which is the last
			// loadedSongCount - 1 of them. Example: 4 loaded tracks and 5 remembered streams give
			// startIndex 2, so entries 2, 3 and 4 are excluded. With one loaded track nothing is
			// excluded.
			int startIndex = Math.Max( 0, queueArr.Length - loadedSongCount + 1 );

			ISound song = null;
			if ( loadedSongCount > 0 )
			{
				const int giveupThreshold = 300;
				int loopCounter = 0;
				// Retries stop after 300 random picks. If every pick hits an excluded track, song
				// stays null and no new track plays.
				while ( loopCounter < giveupThreshold && song == null &&
					( plNoCave == null || song != plNoCave.Sound ) )
				{
					int rnd = Matf.Random.Next( loadedSongCount );
					ISound candidate = songs[ rnd ];

					int i = 0;
					// The counter i tracks the position inside Array.Exists, because the predicate
					// receives no index.
					bool shouldPlay = !Array.Exists( queueArr, snd =>
					{
						bool match = i >= startIndex && snd == candidate;
						i++;
						return match;
					} );

					if ( shouldPlay )
					{
						song = songs[ rnd ];
					}


					loopCounter++;
				}
			}

			if ( song != null )
			{
				float volume = -1;
				// A Volume of 0 or below is passed to PlayStream as -1.
				if ( Volume > 0 )
				{
					volume = Volume;
				}


				float fadeInTime = FadeInTime;
				bool playedBg;
				plNoCave = SoundManager.PlayStream( song, SoundStreamChannel.Music2,
					volume, fadeInTime, false, out playedBg );
				if ( plNoCave != null )
				{
					plNoCave.OnFinishedPlaying += new SoundPlayerFinishedPlayingDelegate( OnTrackFinishedPlaying );

					// A zero in any of these settings leaves the stream's own value unchanged.
					if ( PlaybackSpeed != 0 )
					{
						plNoCave.PlaybackSpeed = PlaybackSpeed;
					}
					if ( MaxDistance != 0 )
					{
						plNoCave.MaxDistance = MaxDistance;
					}
					if ( MinDistance != 0 )
					{
						plNoCave.MinDistance = MinDistance;
					}
				}
			}

			// player ends up as either the newly started stream or the Music2 stream found at the
			// start.
			player = plNoCave;
		}

		void OnTrackFinishedPlaying()
		{
			// A finished stream chains to the next track only while the entity is enabled.
			if ( enabled )
			{
				PlayRandomTrack();
			}
		}

		bool enabled = true;
		public override bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
				// Enabling starts a track at once, without the fade handover. Disabling cancels
				// any pending countdown and marks the player on hold.
				if ( enabled )
				{
					PlayRandomTrackActually();
				}
				else
				{
					onHold = true;
					playNextTrackCounter = 0;
				}
			}
		}







		#region Methods
		#region ITriggable methods

		[Editable( "TriggerGroupName" )]
		public string TriggableGroupName { get; set; }

		/// <summary>
		/// A trigger starts a track immediately; the other trigger callbacks do nothing.
		/// </summary>
		public void OnTriggerTrue()
		{
			PlayRandomTrackActually();
		}

		public void OnTriggerFalse()
		{
		}

		public void OnTriggerTrue( TriggerMessage msg )
		{
		}

		public void OnTriggerFalse( TriggerMessage msg )
		{
		}

		#endregion
		#endregion
	}
}
