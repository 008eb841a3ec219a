/*
 * Base class for reverb zones placed in a level. Each zone holds an EnvironmentPreset, either
 * fetched from SoundManager by key or passed in directly. On Init it registers that preset with
 * the sound core at its Position, using MinRadius and MaxRadius. When SoundManager signals a
 * preset change, the handler fetches the preset again, clears every area in the core and rebuilds
 * this one after a short delay. Remove detaches that handler.
 */
using System;
using System.Collections.Generic;
using TE;

namespace TheSwapper
{
	[System.Reflection.Obfuscation( Feature = "properties renaming" )]
	public abstract class EnvironmentArea : Entity, IInitializable, IAffectsAudio
	{
		protected string key;
		protected EnvironmentPreset preset;

		bool enabled = true;

		public EnvironmentArea()
			: base()
		{
			this.MaxRadius = 100000;
			this.IsUpdatedAlways = true;
			if( TE.Globals.inEditor )
			{
				this.EditorCustomBehaviour = new EditorCustomBehaviour();
				this.EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		public EnvironmentArea( string key )
			: this()
		{
			this.preset = SoundManager.GetReverb( key.ToLowerInvariant() );
			this.key = key;
		}

		public EnvironmentArea( EnvironmentPreset preset )
			: this()
		{
			this.preset = preset;
		}

		#region Properties

		[Editable( "MaxDistance" )]
		public float MaxRadius { get; set; }

		[Editable( "MinDistance" )]
		public float MinRadius { get; set; }

		[Editable( "Key" )]
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				// Unlike the key constructor, this lookup does not lower-case the value. An
				// unknown key leaves both preset and key as they were.
				EnvironmentPreset p = SoundManager.GetReverb( value, true );
				if( p != null )
				{
					preset = p;
					key = value;
				}
			}
		}

		#endregion

		public override void Remove()
		{
			SoundManager.OnEnviromentPresetChanged -= SoundManager_OnEnviromentPresetChanged;
			base.Remove();
		}

		public override string ToString()
		{
			return "EnvironmentArea - " + key;
		}

		void SoundManager_OnEnviromentPresetChanged()
		{
			this.preset = SoundManager.GetReverb( key.ToLowerInvariant() );
			SoundManager.Core.ClearEnvironmentAreas();

			// The rebuild waits 0.05 s so that, when several areas handle the same event, every
			// clear runs before any area is recreated.
			SceneManager.CurrentScene.DelayManager.Create( 0.05f, false, delegate ( Delay d )
			{
				CreateEnvironment();
			} );
		}

		void CreateEnvironment()
		{
			SoundManager.Core.CreateEnvironmentArea( this.preset, this.Position, this.MinRadius, this.MaxRadius );

			if( ScriptFunctions.GameController != null )
			{
				ScriptFunctions.GameController.VoiceReverbDry = this.preset.VoiceDry;
				ScriptFunctions.GameController.VoiceReverbWet = this.preset.VoiceWet;
			}
		}

		#region IInitializable Members

		public void Init( GameControllerBase gameController )
		{
			CreateEnvironment();
		}

		#endregion
	}
}
