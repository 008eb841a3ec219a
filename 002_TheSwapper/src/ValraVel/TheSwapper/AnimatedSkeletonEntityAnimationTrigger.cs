namespace ValraVel.TheSwapper
{
    using System;
    using System.ComponentModel;

    using AdvanceMath;
    using ValraVel.TrueEngine;
    using ValraVel.TrueEngine.Anims;
    using ValraVel.TrueEngine.Scripting;





    /// <summary>
    /// The strings in TrueEngineSerializable are the saved names, and some differ from the property
    /// names, for example StartPlayingOnRoomStart for StartAlwaysPlayingOnRoomStart. Saved data
    /// keeps loading after a property rename only while the attribute string stays the same.
    /// </summary>
    [TrueEngineSerializable("AnimatedSkeletonEntityAnimationTrigger")]
    public class AnimatedSkeletonEntityAnimationTrigger : ITrueEngineSerializableEditableCollectionItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedSkeletonEntityAnimationTrigger"/> class.
        /// </summary>
        public AnimatedSkeletonEntityAnimationTrigger()
        {
            this.CustomLogicScriptSrc = new ScriptSourceCode();
        }

        /// <summary>
        /// Gets or sets if the animation should play always on room start.
        /// </summary>
        [TrueEngineSerializable("StartPlayingOnRoomStart")]
        [PropertyOrder(0)]
        public bool StartAlwaysPlayingOnRoomStart { get; set; }

        /// <summary>
        /// All instances in the room that are in the same trigable group are triggered by the same animation trigger since
        /// each trigger can only be triggered once.
        /// </summary>
        [PropertyOrder(1)]
        [TrueEngineSerializable("TriggableGroup")]
        public string TriggableGroup { get; set; }

        /// <summary>
        /// A room can have multiple triggers with the same group. 
        /// When checking the trigger the value of this key is checked.
        /// </summary>
        [PropertyOrder(2)]
        [TrueEngineSerializable("ProgressKey")]
        public string ProgressKey { get; set; }

        /// <summary>
        /// The template animation that should be played. 
        /// </summary>
        [PropertyOrder(3)]
        [TrueEngineSerializable("AnimationKey")]
        public string AnimationKey { get; set; }

        /// <summary>
        /// The animation fade in time.
        /// </summary>
        [PropertyOrder(4)]
        [TrueEngineSerializable("AnimationFadeInTime")]
        public float AnimationFadeInTime { get; set; }

        /// <summary>
        /// If the should be used when the room is start based on the true status of ProgressKey
        /// </summary>
        [PropertyOrder(5)]
        [TrueEngineSerializable("UseOnRoomStart")]
        public bool UseOnRoomStartIfProgressKeyExists { get; set; }

        /// <summary>
        /// The frame used on room start.
        /// </summary>
        [PropertyOrder(6)]
        [TrueEngineSerializable("FrameOnRoomStart")]
        public int FrameOnRoomStart { get; set; }

        /// <summary>
        /// If the animation should be paused after it is completed.
        /// </summary>
        [PropertyOrder(7)]
        [TrueEngineSerializable("PauseAfterCompleted")]
        public bool PauseAfterCompleted { get; set; }

        /// <summary>
        /// The duration how long the interpolation/slow down until it is paused should take.
        /// </summary>
        [PropertyOrder(8)]
        [TrueEngineSerializable("PauseFadeTime")]
        public float PauseSlowdownStartPosPercentageOfAnimationLength { get; set; }

        /// <summary>
        /// Unlike the settings around it, this field carries no TrueEngineSerializable attribute.
        /// </summary>
        public ValraVel.TrueEngine.Scripting.ScriptInstance compiledScript;
        /// <summary>
        /// The interpolation that is used to when the animation is paused.
        /// </summary>
        [TrueEngineSerializable("Interpolation")]
        [PropertyOrder(9)]
        public AnimationInterpolation Interpolation
        {
            get;
            set;
        }

        /// <summary>
        /// The progress key to set when the animation is completed.
        /// </summary>
        [Description("Ths progress key is added when the animation is completed. If the progress key exists in the beginning of the room, if PauseAfterCompleted = true, the animation interpolates to it's last frame.")]
        [TrueEngineSerializable("AnimationCompletedProgressKey")]
        [PropertyOrder(9)]
        public string AnimationEndedProgressKey { get; set; }

        /// <summary>
        /// This wrapper has no serializable attribute of its own. Its text is stored through
        /// CustomLogicScriptSrc, so both accessors need that object to be non-null.
        /// </summary>
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("bool is_played_on_progress_change?()")]
        [Description("Leave empty to use default logic.")]
        public string CustomLogicScriptSourceCode
        {
            get { return this.CustomLogicScriptSrc.Text; }
            set { this.CustomLogicScriptSrc.Text = value; }
        }
        /// <summary>
        /// This is hidden from the property grid, so designers edit the script only as plain text
        /// through CustomLogicScriptSourceCode.
        /// </summary>
        [TrueEngineSerializable("CustomLogicScript")]
        [Browsable(false)]
        public ScriptSourceCode CustomLogicScriptSrc { get; set; }


        public string GetDisplayText()
        {
            // A null group or key is shown as empty, so a null group with key "door1" gives
            // "Group:  Key: door1", with two spaces.
            return "Group: " + (this.TriggableGroup == null ? string.Empty : this.TriggableGroup) + " Key: " + (this.ProgressKey == null ? string.Empty : this.ProgressKey);
            
        }

    }
}
