/*
 * One editable entry of a MusicPlayer's TimeTriggers list. It holds a serialized time in seconds
 * and trigger group name, plus an unsaved IsTriggered flag that MusicPlayer.Update sets once
 * playback reaches that time.
 */
using TE;

namespace TheSwapper
{
	#region MusicPlayerTimeTrigger
	[TrueEngineSerializable( "MusicPlayerTimeTrigger" )]
	[System.Reflection.Obfuscation( Feature = "renaming" )]
	public class MusicPlayerTimeTrigger : ITrueEngineSerializableEditableCollectionItem
	{
		public MusicPlayerTimeTrigger()
		{
			TriggerGroup = "";
		}

		[TrueEngineSerializable( "TimeSeconds" )]
		public float TimeSeconds { get; set; }

		[TrueEngineSerializable( "TriggerGroup" )]
		public string TriggerGroup { get; set; }

		public bool IsTriggered { get; set; }

		#region ITrueEngineSerializableEditableCollectionItem Members

		public string GetDisplayText()
		{
			string val = ValueTypeStringConverter.ToStringInvariant( TimeSeconds ) + " " + TriggerGroup;
			return val;
		}

		#endregion
	}
	#endregion
}
