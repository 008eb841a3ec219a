/*
 * Plays a named song from SoundManager as music and raises trigger groups when playback passes set
 * times. Playback starts in PostInit, or on a true trigger when PlayOnlyWhenTriggered is set. Play
 * waits PlaybackDelay seconds if that is positive; PlayActually then creates the player only while
 * none exists, so later starts do nothing. Each Update reads the player's position and fires each
 * MusicPlayerTimeTrigger whose time has been reached.
 */
using System;
using TE;
using AdvanceMath;
using TE.Graphics;
using System.Drawing.Design;
using System.ComponentModel;

namespace TheSwapper
{
	[EditorIcon( "audio_editoricon" )]
	[Editable( "MusicPlayer", Info = "Plays 2D looping sounds.",
	Group = "Audio:AudioPlayers", EditorImageName = "audio_editoricon" )]
	[System.Reflection.Obfuscation( Feature = "properties renaming" )]
	public class MusicPlayer : Entity, IPostInitializable, ITriggable, IAffectsAudio
	{
		ISound song;
		ISoundPlayer player;
		string songName = "";

		public MusicPlayer()
			: base()
		{
			this.isUpdatedAlways = true;
			FadeInTime = 4f;
			// A Volume of 0 or less makes PlayActually pass -1 instead of a volume.
			Volume = 0f;

			if( TE.Globals.inEditor )
			{
				TimeTriggers = new TrueEngineSerializableEditableCollection();
			}
		}

		[Editor( typeof( TrueEngineSerializableEditableCollectionEditor<MusicPlayerTimeTrigger> ), typeof( UITypeEditor ) )]
		[Editable( "TimeTriggers" )]
		public TrueEngineSerializableEditableCollection TimeTriggers { get; set; }

		#region Properties

		[Editable( "Song" )]
		public string Song
		{
			get
			{
				return songName;
			}
			set
			{
				// Null, empty or unknown names are ignored and the earlier song and name stay, so
				// Song only ever reports a name that resolved.
				if( !String.IsNullOrEmpty( value ) )
				{
					ISound found = SoundManager.Get( value );
					if( found != null )
					{
						this.song = found;
						songName = value;
					}
				}
			}
		}

		[Editable( "FadeInTime", DefaultValue = 4 )]
		public float FadeInTime { get; set; }

		[Editable( "Volume", DefaultValue = 0 )]
		public float Volume { get; set; }

		[Editable( "PlaybackDelay" )]
		public float PlaybackDelay { get; set; }

		[Editable( "PlaybackSpeed", DefaultValue = 0 )]
		public float PlaybackSpeed { get; set; }

		[Editable( "MaxDistance", DefaultValue = 0 )]
		public float MaxDistance { get; set; }

		[Editable( "MinDistance", DefaultValue = 0 )]
		public float MinDistance { get; set; }

		[Editable( "IsAffectedByEnvironment" )]
		public bool IsAffectedByEnvironment { get; set; }

		[Editable( "PlayOnlyWhenTriggered" )]
		public bool PlayOnlyWhenTriggered { get; set; }

		[Editable( "DontFadeOtherMusic" )]
		public bool DontFadeOtherMusicWhenThisIsPlayer { get; set; }

		[Editable( "NotFadedByOtherPlayers" )]
		public bool NotFadedByOtherMusicPlayers { get; set; }

		[Editable( "StartPointInSecondsIfNotAlreadyPlaying" )]
		public float StartPointInSecondsIfNotAlreadyPlaying { get; set; }

		#endregion

		public override void Update( float deltaTime, float realDeltaTime )
		{
			if( player != null && player.IsPlaying )
			{
				if( TimeTriggers != null && TimeTriggers.Count > 0 )
				{
					var time = player.PlaybackPositionInSeconds;
					foreach( object trigger in TimeTriggers )
					{
						MusicPlayerTimeTrigger t = (MusicPlayerTimeTrigger)trigger;
						// Each trigger fires once, since nothing here clears IsTriggered. If
						// playback begins at 20 s, every trigger at or before 20 s fires on the
						// first playing frame.
						if( !t.IsTriggered && time >= t.TimeSeconds )
						{
							t.IsTriggered = true;
							TriggerHelper.TriggerTrueOnTriggerGroup( t.TriggerGroup );
						}
					}
				}
			}

			base.Update( deltaTime, realDeltaTime );
		}

		#region IPostInitializable Members

		public void PostInit( GameControllerBase gameController )
		{
			//post init 
			if( !PlayOnlyWhenTriggered )
			{
				this.Play();
			}
		}
		#endregion

		void Play()
		{
			if( PlaybackDelay > 0 )
			{
				//delay playing
				SceneManager.CurrentScene.DelayManager.Create( PlaybackDelay, false, false,
					delegate ( Delay d )
					{
						PlayActually();
					} );
			}
			else
			{
				PlayActually();
			}
		}

		void PlayActually()
		{
			if( song is not null )
			{
				if( player is null )
				{
					float actualVolume = -1;
					if( Volume > 0 )
					{
						actualVolume = Volume;
					}
					bool isStreamNew;
					// This branch plays through the core and fades in directly instead of going
					// through the music stream channel. isStreamNew is set to false, so a positive
					// start point is always applied.
					if( DontFadeOtherMusicWhenThisIsPlayer )
					{
						player = SoundManager.Core.Play( song, default, actualVolume, true );
						player.FadeIn( FadeInTime );
						isStreamNew = false;
					}
					else
					{
						player = SoundManager.PlayStream( song, SoundStreamChannel.Music, actualVolume, FadeInTime, false, out isStreamNew );
					}

					if( player != null )
					{
						if( StartPointInSecondsIfNotAlreadyPlaying > 0 )
						{
							// Seeks whenever the stream is not new. A new stream is moved only if
							// it is more than 5 s from the start point: with a start of 30, a new
							// stream at 27 stays at 27, while one at 20 moves to 30.
							if( !isStreamNew || Math.Abs( player.PlaybackPositionInSeconds - StartPointInSecondsIfNotAlreadyPlaying ) > 5 )
							{
								player.PlaybackPositionInSeconds = StartPointInSecondsIfNotAlreadyPlaying;
							}
						}

						player.NotFadedByOtherStreamPlayers = NotFadedByOtherMusicPlayers;

						// Zero, here and for both distances, means the player keeps its own value.
						if( this.PlaybackSpeed != 0f )
						{
							player.PlaybackSpeed = this.PlaybackSpeed;
						}

						if( this.MaxDistance != 0f )
						{
							player.MaxDistance = MaxDistance;
						}

						if( this.MinDistance != 0f )
						{
							player.MinDistance = MinDistance;
						}
					}
				}
			}
		}

		#region ITriggable Members

		[Editable( "TriggerGroupName" )]
		public string TriggableGroupName { get; set; }

		/// <summary>
		/// Starts playback. With a delay, each call schedules another attempt, but only the first
		/// attempt that finds no player creates one.
		/// </summary>
		public void OnTriggerTrue()
		{
			this.Play();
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
	}
}
