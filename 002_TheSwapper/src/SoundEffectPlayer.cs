/*
 * Plays a sound effect at the entity's position when its trigger group fires true, and fades it
 * out when the group fires false. Tuning values default to -1, meaning "not set". At play time an
 * unset value becomes 1 for volume and speed, or 0 for their random variations. Distances and fade
 * times take effect only when positive. Only the most recently started player is kept, so a second
 * trigger replaces the reference, and a later false trigger fades only that one.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.ContentPipeline;

namespace TheSwapper
{
	[Obfuscation(Feature = "properties renaming")]
	[EditorIcon("audiofx_editoricon")]
	[Editable("SoundEffectPlayer", EditorImageName = "audiofx_editoricon", Info = "Plays sounds when triggered.", Group = "Audio:AudioPlayers")]
	public class SoundEffectPlayer : Entity, ITriggable, IAffectsAudio
	{
		/// <summary>
		/// Any negative value counts as unset in Play, not only -1.
		/// </summary>
		private const float VALUE_DEFAULT = -1f;

		private ISoundPlayer sndPlayer;

		public SoundEffectPlayer()
		{
			isUpdatedAlways = true;
			Volume = VALUE_DEFAULT;
			PlaybackSpeed = VALUE_DEFAULT;
			VolumeVariation = VALUE_DEFAULT;
			PlaybackSpeedVariation = VALUE_DEFAULT;
			
			// Only in the editor: the entity is marked as not scalable.
			if( Globals.inEditor )
				EditorCustomBehaviour = new EditorCustomBehaviour() { CantBeScaled = true };
		}

		[Editable("SoundKey")]
		[Editor(typeof(EscapedStringEditor), typeof(UITypeEditor))]
		public DynamicValue SoundKey { get; set; }

		[Editable("Volume", DefaultValue=VALUE_DEFAULT)]
		public float Volume { get; set; }

		[Editable("PlaybackSpeed", DefaultValue=VALUE_DEFAULT)]
		public float PlaybackSpeed { get; set; }

		[Editable("VolumeVariation", DefaultValue=VALUE_DEFAULT)]
		public float VolumeVariation { get; set; }

		[Editable("PlaybackSpeedVariation", DefaultValue=VALUE_DEFAULT)]
		public float PlaybackSpeedVariation { get; set; }

		[Editable("MaxDistance", DefaultValue=0)]
		public float MaxDistance { get; set; }

		[Editable("MinDistance", DefaultValue=0)]
		public float MinDistance { get; set; }

		[Editable("FadeInTime", DefaultValue=0)]
		public float FadeInTime { get; set; }

		[Editable("FadeOutTime", DefaultValue=0)]
		public float FadeOutTime { get; set; }

		void Play()
		{
			ISound sound = null;
			// The key is resolved on every play, so a changing DynamicValue can pick a different
			// sound per trigger.
			string sndKey = SoundKey.GetValue<string>();

			if( !string.IsNullOrEmpty(sndKey) )
				sound = SoundManager.Get(sndKey);

			// An unknown key, an empty key or a streamed sound plays nothing, and sndPlayer keeps
			// whatever it held before.
			if( sound != null && !sound.LoadConfig.IsStreamed )
			{
				// Zero counts as set: Volume -1 becomes 1, Volume 0.5 stays 0.5, and Volume 0
				// makes the multiplication below silence the sound.
				float volume = Volume >= 0 ? Volume : 1;
				float playbackSpeed = PlaybackSpeed >= 0 ? PlaybackSpeed : 1;
				float volumeVariation = VolumeVariation >= 0 ? VolumeVariation : 0;
				float playbackSpeedVariation = PlaybackSpeedVariation >= 0 ? PlaybackSpeedVariation : 0;

				if( FadeInTime > 0 )
				{
					// The fade-in path passes an extra true flag and then calls FadeIn; in both
					// paths volume and speed multiply the player's values, which already include
					// the random variation.
					sndPlayer = SoundManager.PlaySound(sound, this.Position, playbackSpeedVariation, volumeVariation, true);
					sndPlayer.Volume *= volume;
					sndPlayer.PlaybackSpeed *= playbackSpeed;
					sndPlayer.FadeIn(FadeInTime);

				}
				else
				{
					sndPlayer = SoundManager.PlaySound(sound, this.Position, playbackSpeedVariation, volumeVariation);
					sndPlayer.Volume *= volume;
					sndPlayer.PlaybackSpeed *= playbackSpeed;
				}

				// Zero leaves the player's own distance settings untouched.
				if( MaxDistance > 0 )
					sndPlayer.MaxDistance = MaxDistance;

				if(MinDistance > 0 )
					sndPlayer.MinDistance = MinDistance;
			}
		}

		#region ITriggable Members

		[Editable("TriggerGroupName")]
		public string TriggableGroupName { get; set; }

		public void OnTriggerTrue()
		{
			this.Play();
		}

		public void OnTriggerFalse()
		{
			// The guard covers a false trigger arriving before any sound has played; FadeOutTime
			// is passed as is, zero included.
			if( sndPlayer != null )
				sndPlayer.FadeOutAndRemove(FadeOutTime);
		}

		/// <summary>
		/// The message-carrying overloads do nothing; only the parameterless calls play or stop
		/// sound.
		/// </summary>
		public void OnTriggerTrue(TriggerMessage msg)
		{
		}

		public void OnTriggerFalse(TriggerMessage msg)
		{
		}

		#endregion
	}
}
