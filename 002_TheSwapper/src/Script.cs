/*
 * A level entity that, when triggered, runs a compiled script and, if the script returns true,
 * records a progress key and fires its linked triggables. Triggering comes from player collision
 * checked in Update, from level start in PostInit, from other triggers through OnTriggerTrue, or
 * from progress-key changes. OnTrigger applies the once-only rule and the optional delay, then
 * OnExecute runs the script and dispatches the results. PostInit has to run first, because it
 * builds the script and sets the game controller that collision checks need.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TE;
using System.Reflection;

namespace TheSwapper
{
	/// <summary>
	/// Represents a script in an level.
	/// </summary>
	[EditorIcon("script_editoricon")]
	[TypeConverter(typeof(PropertySorter))]
	[Obfuscation(Feature = "properties renaming")]
	[Editable("Script", EditorImageName = "script_editoricon", Group = "Game")]
	public class Script : Entity, IPostInitializable, ITrigger, ITriggable, IProgressChangeListener
	{
        /// <summary>
        /// Null when there is no source text or script creation yields none; OnExecute then treats
        /// the result as false and fires nothing.
        /// </summary>
        private ScriptInstance script;
		
		/// <summary>
		/// Linked entities get OnTriggerTrue on success, while the inverted list gets
		/// OnTriggerFalse on that same success.
		/// </summary>
		private readonly List<ITriggable> triggables = new List<ITriggable>();
        private readonly List<ITriggable> triggablesInverted = new List<ITriggable>();

        /// <summary>
        /// A None message type means the parameterless trigger overloads are called.
        /// </summary>
        protected TriggerMessage msgToUseOnTrigger = TriggerMessage.None;
        protected TriggerMessage msgToUseOnTriggerInverted = TriggerMessage.None;

        /// <summary>
        /// Defaults make a new script fire once, remove itself after success and need the player to
        /// leave between collision triggers.
        /// </summary>
        public Script()
        {
            this.ScriptSrc = new ScriptSourceCode();
            this.ProgressKey = "";
            this.DelayIsInGameTime = true;

            // new default initialization is true
            this.TriggerOnlyOncePerLevelInstance = true;

            this.RemoveAfterTrigging = true;
            this.PlayerNeedsToNotCollideBetweenTrigging = true;

            if (Globals.inEditor) this.EditorCustomBehaviour = new EditorCustomBehaviour();
        }

        /// <summary>
        /// Editor text proxy that reads and writes ScriptSrc.Text, so it isn't serialized on its
        /// own.
        /// </summary>
        [PropertyOrder(-1)]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Script")]
        [Editable("ScriptSourceCode", IsNotSerialized = true)]
        public string ScriptSourceCode
        {
            get { return this.ScriptSrc.Text; }
            set { this.ScriptSrc.Text = value; }
        }
        
		[Editable("TriggerGroupName")]
        [PropertyOrder(0)]
        [Category("Script")]
        public string TriggerGroupName { get; set; }

        [Category("Script")]
        [PropertyOrder(1)]
        [Editable("InvertedTriggerGroupName")]
        public string InvertedTriggerGroupName { get; set; }

        [PropertyOrder(2)]
        [Editable("TriggableGroupName")]
        [Category("Script")]
        public string TriggableGroupName { get; set; }

        /// <summary>
        /// An empty string turns off both recording the key and the RemoveIfProgressKeyIsAvailable
        /// check.
        /// </summary>
        [Editable("ProgressKey")]
        [PropertyOrder(3)]
        [Description("The progress key that is added when this Script is interacted.")]
        [Category("Script")]
        public string ProgressKey { get; set; }

        /// <summary>
        /// Compared by ordinal equality against each changed key in OnProgressChanged.
        /// </summary>
        [Category("Script")]
        [Editable("TriggingProgressKey")]
		[PropertyOrder(3)]
        [Description("The addition of this progress key triggers this script.")]
        public string TriggingProgressKey { get; set; }

        /// <summary>
        /// A positive delay defers execution through the scene's delay manager, in game or real
        /// time according to DelayIsInGameTime.
        /// </summary>
        [Category("Script")]
        [Editable("DelaySeconds")]
        [PropertyOrder(4)]
        public float DelaySeconds { get; set; }

        [Editable("DelayIsInGameTime")]
        [PropertyOrder(5)]
        [Category("Script")]
        public bool DelayIsInGameTime { get; set; }

        [Editable("RemoveAfterTrigging")]
        [Category("Script")]
        [PropertyOrder(6)]
        public bool RemoveAfterTrigging { get; set; }

        /// <summary>
        /// Outside the editor, the entity is removed on its fourth Update, once the frame count
        /// goes past 3.
        /// </summary>
        [PropertyOrder(7)]
        [Category("Script")]
        [Editable("RemoveAfterFirstFrame")]
        public bool RemoveAfterFirstFrame { get; set; }

        [Category("Script")]
        [PropertyOrder(8)]
        [Editable("RemoveIfProgressKeyIsAvailable")]
        public bool RemoveIfProgressKeyIsAvailable { get; set; }

        /// <summary>
        /// When true, a collision fires only on the frame the player first overlaps, so standing
        /// inside doesn't retrigger.
        /// </summary>
        [Editable("PlayerNeedsToNotCollideBetweenTrigging")]
        [Category("Script")]
        [PropertyOrder(9)]
        public bool PlayerNeedsToNotCollideBetweenTrigging { get; set; }

        [Category("Script")]
        [PropertyOrder(10)]
        [Editable("TriggeredByCollisions")]
        public bool TriggeredByCollisions { get; set; }

        [Category("Script")]
        [PropertyOrder(11)]
        [Editable("TriggerOnLevelStart")]
        public bool TriggerOnLevelStart { get; set; }

        [PropertyOrder(12)]
        [Editable("TriggerOnlyOncePerLevelInstance")]
        [Category("Script")]
        public bool TriggerOnlyOncePerLevelInstance { get; set; }

        [Category("Script")]
        [Editable("TriggerOnAllProgressChanges", DefaultValue = false)]
        [PropertyOrder(13)]
        public bool TriggerOnAllProgressChanges { get; set; }

        [PropertyOrder(14)]
        [Category("Script")]
        [Editable("DontDelayIfTriggeredOnLevelStart", DefaultValue = false)]
        public bool DontDelayIfTriggeredOnLevelStart { get; set; }

        [Browsable(false)]
        [Editable("ScriptSrc")]
        public ScriptSourceCode ScriptSrc { get; set; }

        private bool collidedLastFrame;
        
		/// <summary>
		/// Set on the first OnTrigger even if the script later returns false or runs delayed, so a
		/// once-only script never gets a second try.
		/// </summary>
		private bool triggered;

	    private GameControllerBaseImpl gameController;
	    private int frames;

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (this.RemoveAfterFirstFrame && !Globals.inEditor)
            {
                ++frames;

                if (frames > 3)
                {
                    this.Remove();
                    return;
                }
            }

            // Collision needs the controller from PostInit; without it the flag is simply cleared.
            if (this.TriggeredByCollisions && gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.CollidesWith(this.BoundingShape))
            {
                if (!this.collidedLastFrame || !this.PlayerNeedsToNotCollideBetweenTrigging)
                {
                    this.collidedLastFrame = true;
                    this.OnTrigger(false);
                }
            }
            else
            {
                this.collidedLastFrame = false;
            }
        }

        /// <summary>
        /// e.g. DelaySeconds 2 with DontDelayIfTriggeredOnLevelStart set runs at once for a
        /// level-start trigger but after 2 s for any other.
        /// </summary>
        private void OnTrigger(bool isLevelStart)
        {
            if (this.TriggerOnlyOncePerLevelInstance && this.triggered)
            {
                return;
            }

            this.triggered = true;

            if (this.DelaySeconds > 0)
            {
                if (!this.DontDelayIfTriggeredOnLevelStart || !isLevelStart)
                {
                    SceneManager.CurrentScene.DelayManager.Create(this.DelaySeconds, false, this.DelayIsInGameTime, d => OnExecute());
                    return;
                }
            }

            this.OnExecute();
        }

        private void OnExecute()
        {
            // A delayed callback can arrive after the entity was removed, so it returns then.
            if (this.IsRemoved) return;

            bool result = false;

            if (this.script != null)
            {
                result = (bool)this.script.Execute(typeof(bool));
            }

            if (result == true)
            {
                // The progress key is recorded before any triggable is fired.
                if (this.ProgressKey != "") ProfileManager.CurrentProfile.AddTriggerProgressKey(this.ProgressKey);

                int tCount = this.triggables.Count;

                for (int i = 0; i < tCount; i++)
                {
                    if (this.msgToUseOnTrigger.messageType == TriggerMessage.TriggerMessageType.None)
                    {
                        this.triggables[i].OnTriggerTrue();
                    }
                    else
                    {
                        this.triggables[i].OnTriggerTrue(this.msgToUseOnTrigger);
                    }
                }

                tCount = this.triggablesInverted.Count;

                for (int i = 0; i < tCount; i++)
                {
                    if (this.msgToUseOnTriggerInverted.messageType == TriggerMessage.TriggerMessageType.None)
                    {
                        this.triggablesInverted[i].OnTriggerFalse();
                    }
                    else
                    {
                        this.triggablesInverted[i].OnTriggerFalse(this.msgToUseOnTriggerInverted);
                    }
                }

                // Removal happens only after a true result, so a false result leaves the script
                // able to fire again unless it is once-only.
                if (this.RemoveAfterTrigging)
                {
                    this.Remove();
                }
            }
        }

        /// <summary>
        /// The progress-key removal check runs only with a GameControllerBaseImpl; the script is
        /// compiled before the level-start trigger so that trigger can execute it.
        /// </summary>
        public void PostInit(GameControllerBase gameControllerThatInitializes)
        {
            if (gameControllerThatInitializes is GameControllerBaseImpl)
            {
                this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

                if (this.RemoveIfProgressKeyIsAvailable && this.ProgressKey != "" && ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(this.ProgressKey))
                {
                    this.Remove();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(this.ScriptSourceCode))
            {
                this.script = ScriptInstance.TryCreateScript(this.ScriptSourceCode);
            }

            if (this.TriggerOnLevelStart)
            {
                this.OnTrigger(true);
            }
        }

        /// <summary>
        /// Only the parameterless true signal triggers the script; the other three handlers do
        /// nothing.
        /// </summary>
        public void OnTriggerTrue()
        {
            this.OnTrigger(false);
        }

        public void OnTriggerFalse()
        {
        }

        public void OnTriggerTrue(TriggerMessage msg)
        {
        }

        public void OnTriggerFalse(TriggerMessage msg)
        {
        }

        /// <summary>
        /// The script never adds itself, so its own success can't signal it again.
        /// </summary>
        public void AddEntityToTrigger(ITriggable entity)
        {
            if ((object)entity != this)
            {
                triggables.Add(entity);
            }
        }

        public void AddEntityToInvertedTrigger(ITriggable entity)
        {
            if ((object)entity != this)
            {
                this.triggablesInverted.Add(entity);
            }
        }

        public void InitTrigger()
        {
        }

        /// <summary>
        /// Fires on every change when TriggerOnAllProgressChanges is set, otherwise only when the
        /// matching key's event reports Existed.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            if (this.TriggerOnAllProgressChanges || (string.Equals(changeEvent.Key, this.TriggingProgressKey) && changeEvent.Existed))
            {
                this.OnTrigger(false);
            }
        }
    }
}
