/*
 * Holds the editor-editable, serializable settings for one animation trigger of a skeleton entity.
 * These cover the triggable group and progress key it answers to, the animation key and fade-in,
 * what to do at room start, pausing after completion, interpolation, and an optional custom-logic
 * script. Apart from a display string, the class has no behaviour of its own.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;

using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Obfuscation(Feature = "properties renaming")]
	[TrueEngineSerializable("AnimatedSkeletonEntityAnimationTrigger")]
	[Obfuscation(Feature = "renaming")]
	public class AnimatedSkeletonEntityAnimationTrigger : ITrueEngineSerializableEditableCollectionItem
	{
		/// <summary>
		/// Public field with no TrueEngineSerializable attribute, and nothing in this class assigns
		/// it, so it starts null.
		/// </summary>
		public ScriptInstance compiledScript;

		/// <summary>
		/// Creating CustomLogicScriptSrc here keeps the CustomLogicScriptSourceCode wrapper from
		/// dereferencing null on a new instance. AnimationKey starts as an empty string, while
		/// TriggableGroup, ProgressKey and AnimationEndedProgressKey stay null.
		/// </summary>
		public AnimatedSkeletonEntityAnimationTrigger()
		{
			this.CustomLogicScriptSrc = new ScriptSourceCode();
			this.AnimationKey = "";
		}

		[PropertyOrder(0)]
		[TrueEngineSerializable("StartPlayingOnRoomStart")]
		public bool StartAlwaysPlayingOnRoomStart { get; set; }

		[PropertyOrder(1)]
		[TrueEngineSerializable("TriggableGroup")]
		public string TriggableGroup { get; set; }

		[PropertyOrder(2)]
		[TrueEngineSerializable("ProgressKey")]
		public string ProgressKey { get; set; }

		[PropertyOrder(3)]
		[TrueEngineSerializable("AnimationKey")]
		public string AnimationKey { get; set; }

		[PropertyOrder(4)]
		[TrueEngineSerializable("AnimationFadeInTime")]
		public float AnimationFadeInTime { get; set; }

		[PropertyOrder(5)]
		[TrueEngineSerializable("UseOnRoomStart")]
		public bool UseOnRoomStartIfProgressKeyExists { get; set; }

		[PropertyOrder(6)]
		[TrueEngineSerializable("FrameOnRoomStart")]
		public int FrameOnRoomStart { get; set; }

		[PropertyOrder(7)]
		[TrueEngineSerializable("PauseAfterCompleted")]
		public bool PauseAfterCompleted { get; set; }

		/// <summary>
		/// The serialized name differs from the property name here, as it also does for
		/// StartAlwaysPlayingOnRoomStart, UseOnRoomStartIfProgressKeyExists and
		/// AnimationEndedProgressKey.
		/// </summary>
		[PropertyOrder(8)]
		[TrueEngineSerializable("PauseFadeTime")]
		public float PauseSlowdownStartPosPercentageOfAnimationLength { get; set; }

		[PropertyOrder(9)]
		[TrueEngineSerializable("Interpolation")]
		public AnimationInterpolation Interpolation { get; set; }

		[PropertyOrder(9)]
		[Description("Ths progress key is added when the animation is completed. If the progress key exists in the beginning of the room, if PauseAfterCompleted = true, the animation interpolates to it's last frame.")]
		[TrueEngineSerializable("AnimationCompletedProgressKey")]
		public string AnimationEndedProgressKey { get; set; }

		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		[Description("Leave empty to use default logic.")]
		[DisplayName("bool is_played_on_progress_change?()")]
		public string CustomLogicScriptSourceCode
		{
			get { return this.CustomLogicScriptSrc.Text; }
			set { this.CustomLogicScriptSrc.Text = value; }
		}

		[TrueEngineSerializable("CustomLogicScript")]
		[Browsable(false)]
		public ScriptSourceCode CustomLogicScriptSrc { get; set; }

		#region ITrueEngineSerializableCollectionItem Members

		/// <summary>
		/// A null group or key is shown as empty, so group "doorA" with a null key gives
		/// "TriggableGroup=doorA ProgressKey=".
		/// </summary>
		public string GetDisplayText()
		{
			string ret = "TriggableGroup=" + (this.TriggableGroup == null ? "" : this.TriggableGroup) + " ProgressKey=" + (this.ProgressKey == null ? "" : this.ProgressKey);
			return ret;
		}

		#endregion
	}
}
