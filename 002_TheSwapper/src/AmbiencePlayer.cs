/*
 * Defines an editor-placed entity that plays one looping sound at its own position once the level
 * is initialised. The editable properties only store settings; the sound is looked up when the
 * Sound name is set, and nothing plays until PostInit. At that point a player is created, and each
 * stored setting that differs from its "unset" value (zero, or the Default state) is pushed onto
 * it. MaxDistance shares the entity's radius, so resizing the entity in the editor and editing
 * MaxDistance change the same value.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Editable( "AmbiencePlayer", EditorImageName = "audiofx_editoricon", Info = "Plays 3D looping sounds.", Group = "Audio:AudioPlayers" )]
	[EditorIcon( "audiofx_editoricon" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class AmbiencePlayer : ScaleModifiesRadiusInEditorEntity, IPostInitializable, IAffectsAudio
	{
		public AmbiencePlayer()
		{
			// Editor-only setup. During play the entity keeps no custom editor behaviour.
			if ( Globals.inEditor )
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.MultiselectOnlyWhenCenterInRectangle = true;
				EditorCustomBehaviour.ScalingToolScalingSpeedMultiplier = 30;
			}
		}

		private ISound sound;
		private ISoundPlayer player;
		private string soundName = "";

		[Editable( "Sound", DefaultValue = "" )]
		public string Sound
		{
			get { return soundName; }
			set
			{
				// Null or empty names are ignored. The stored name changes only when the manager
				// returns a sound for it.
				if ( string.IsNullOrEmpty( value ) == false )
				{
					sound = SoundManager.Get( value );
					if ( sound != null )
					{
						soundName = value;
					}
				}
			}
		}

		[Editable( "Volume", DefaultValue = 0 )]
		public float Volume { set; get; }

		[Editable( "PlaybackSpeed", DefaultValue = 0 )]
		public float PlaybackSpeed { set; get; }

		/// <summary>
		/// Reads the entity radius and writes it through Radius, so the editor radius and the
		/// audible range are one number.
		/// </summary>
		[Editable( "MaxDistance", DefaultValue = 0 )]
		public float MaxDistance
		{
			get { return radius; }
			set { Radius = value; }
		}

		[Editable( "MinDistance", DefaultValue = 0 )]
		public float MinDistance
		{
			get { return innerRadius; }
			// Negative input is stored as zero, e.g. -5 becomes 0.
			set { innerRadius = Matf.ClampAboveOrToZero( value ); }
		}

		[Editable( "Is3D", DefaultValue = BoolWithDefaultState.Default )]
		public BoolWithDefaultState Is3D { set; get; }

		[Editable( "Radius", IsNotSerialized = true )]
		[Browsable( false )]
		public new virtual float Radius
		{
			get { return radius; }
			set { base.Radius = value; }
		}

		public void PostInit( GameControllerBase gameController )
		{
			if ( sound != null )
			{
				// The sound starts once, at the position the entity has at this moment.
				player = SoundManager.PlaySound( sound, Position );

				if ( player != null )
				{
					// Each setting below is applied only when it was given. A zero value or the
					// Default state leaves the player's own setting in place.
					if ( Is3D.IsDefault() == false )
					{
						player.Is3D = Is3D.AsBoolean();
					}

					if ( Volume != 0 )
					{
						player.Volume = Volume;
					}
					if ( PlaybackSpeed != 0 )
					{
						player.PlaybackSpeed = PlaybackSpeed;
					}
					if ( MaxDistance != 0 )
					{
						player.MaxDistance = MaxDistance;
					}
					if ( MinDistance != 0 )
					{
						player.MinDistance = MinDistance;
					}
				}
			}
		}
	}
}
