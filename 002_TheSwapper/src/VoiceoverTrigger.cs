/*
 * Plays subtitles once when the player touches its area, when the level starts, when OnTriggerTrue
 * is called, or when a chosen progress key changes. Each path ends in Trigger. Trigger checks an
 * optional script and whether the start progress key is already in the current profile. It then
 * queues the subtitles on the single-player subtitle HUD, schedules the start key to be recorded,
 * and may remove the entity. Init and GlobalInit drop the work early when the start key is already
 * recorded, and otherwise preload on-demand sounds. OnLevelStart clears the flag that blocks a
 * second firing.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.MathLib;
using TheSwapper.Dynamic.Triggers;
using Color = System.Drawing.Color;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [EditorIcon("voiceovertrigger_editoricon")]
    [Editable("VoiceoverTrigger", Group = "Dynamic:Information", EditorImageName = "voiceovertrigger_editoricon")]
    public class VoiceoverTrigger : LogicEntity, IInitializable, IGlobalInitializable, ITriggable, IProgressChangeListener, IGlobalProgressChangeListener
    {
        /// <summary>
        /// Defaults: both progress keys are empty. The entity removes itself, and also skips
        /// triggering, when its start key already exists, and it removes itself after firing.
        /// </summary>
        public VoiceoverTrigger()
        {
            ProgressKeyAddedWhenStarts = "";
            ProgressKeyAddedWhenEnds = "";
            RemoveIfProgressKeyAddedWhenStartsExists = true;
            RemoveAfterTriggered = true;
            DontTriggerIfProgressKeyAddedWhenStartsExists = true;
        }
        
        [PropertyOrder(0)]
        [Editor(typeof(EscapedStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editable("SubtitleKey")]
        [Category("Trigger")]
       [Description("Put '?' in front of string to make this a script.")]
        public DynamicValue VoiceoverKey { get; set; }

        [Editor(typeof(EscapedStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Editable("ProgressKey")]
        [Category("Trigger")]
        [PropertyOrder(2)]
        [Description("Added when this is succesfully triggered (#prog#). Put '?' in front of string to make this a script.")]
        public DynamicValue ProgressKeyAddedWhenStarts { get; set; }
        
        [Description("Added when the triggered subtitle has finished playing (#prog#). Put '?' in front of string to make this a script.")]
        
        [PropertyOrder(3)]
        [Editable("ProgressKeyAddedWhenEnds")]
        [Editor(typeof(EscapedStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Trigger")]
        public DynamicValue ProgressKeyAddedWhenEnds { get; set; }

        [Editable("IsTriggeredOnLevelStart")]
        [Category("Trigger")]
        [PropertyOrder(4)]
        public bool IsTriggeredOnLevelStart { get; set; }
        
        [Editable("IsTriggeredOnCollision")]
        [Category("Trigger")]
        [PropertyOrder(5)]
        public bool IsTriggeredOnCollision { get; set; }
        
        [Editable("IsTriggeredOnAllProgressChanges")]
        [Category("Trigger")]
        [PropertyOrder(5.5f)]
        public bool IsTriggeredOnAllProgressChanges { get; set; }

        [PropertyOrder(6)]
        [Editable("TriggingProgressKey")]
        [Category("Trigger")]
        [Description("Leave empty to not trigger on progress changes. Put '?' in front of string to make this a script.")]
        [Editor(typeof(EscapedStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DynamicValue TriggingProgressKey { get; set; }


        [Category("Trigger")]
        [PropertyOrder(7)]
        [Editable("TriggableGroup")]
        public string TriggableGroupName { get; set; }

        
        [Category("Trigger")]
        [PropertyOrder(8)]
        [Editable("Delay")]
        public DynamicValue Delay { get; set; }
        

        [Category("Trigger Customization")]
        [Editable("RemoveIfProgressKeyAddedWhenStartsExists")]
        [PropertyOrder(1)]
        public bool RemoveIfProgressKeyAddedWhenStartsExists { get; set; }

        [Category("Trigger Customization")]
        [PropertyOrder(2)]
        [Editable("DontTriggerIfProgressKeyAddedWhenStartsExists")]
        public bool DontTriggerIfProgressKeyAddedWhenStartsExists { get; set; }


        [Category("Trigger Customization")]
        [Editable("RemoveAfterTriggered")]
        [PropertyOrder(3)]
        public bool RemoveAfterTriggered { get; set; }

        [Description("Returns true  or false to tell whether the voiceover should be triggered. Leave empty to trigger always. Put ? in front of the script.")] 
        [Category("Trigger Customization")]
        [PropertyOrder(4)]
        [Editable("IsActuallyTriggeredScript")]
        [Editor(typeof(EscapedStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DynamicValue IsActuallyTriggeredScript { get; set; }
        
        /// <summary>
        /// Set when Trigger plays subtitles and cleared only by OnLevelStart, so an entity that is
        /// not removed still fires at most once per level start.
        /// </summary>
        private bool _isTriggered;
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (Globals.inEditor)
            {
                return;
            }
            var gc = (GameControllerSingleplayer) ScriptFunctions.GameController;

            // Collision is tested every frame against the player character; the _isTriggered flag
            // stops repeated firing while the player stays inside.
            if (IsTriggeredOnCollision && gc != null && gc.playerCharacter != null)
            {
                if (gc.playerCharacter.CollidesWith(BoundingShape))
                {
                    Trigger();
                }
            }
        }

        private void Trigger()
        {
            if (_isTriggered)
            {
                // prevent multiple triggers at the same time
                return;
            }
            var progKey = (string)ProgressKeyAddedWhenStarts;
            // A null or empty start key means no key is recorded and the existing-key check is
            // skipped.
            var noProgKey = string.IsNullOrEmpty(progKey);
            // To play, the script must be empty or return true, and then the skip option must be
            // off, the start key empty, or the key absent from the profile. A null subtitle value
            // exits without setting the flag, so a later call can try again.
            if (!IsActuallyTriggeredScript.HasContent || IsActuallyTriggeredScript.GetValue<bool>())
            {
                if (!DontTriggerIfProgressKeyAddedWhenStartsExists || noProgKey ||
                    !ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(progKey))
                {
                    var subtitles = VoiceoverKey.GetValue<string>();
                    if (subtitles != null)
                    {
                        if (!noProgKey)
                        {
                            // Recording the start key goes through the scene DelayManager with a
                            // 0.001 delay instead of happening inline; the lambda uses progKey as
                            // read above.
                            SceneManager.CurrentScene.DelayManager.Create(
                                0.001f, false, d =>
                                    {
                                        ProfileManager.CurrentProfile.AddGeneralProgressKey(
                                            progKey);
                                    });
                        }

                        // Set before playing, so any further call during this level returns at the
                        // top.
                        _isTriggered = true;

                        // With no Delay content the subtitles start with delay 0;
                        // ProgressKeyAddedWhenEnds is handed on to the HUD.
                        var delay = Delay.HasContent ? Delay.GetValue<float>() : 0;

                        ((GameControllerSingleplayer) ScriptFunctions.GameController).subtitleHud.PlaySubtitles(subtitles,
                            ProgressKeyAddedWhenEnds, true, delay);
                        if (RemoveAfterTriggered)
                        {
                            Remove();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works only for single-player controllers. If removal on an existing start key applies,
        /// the entity is removed before any sound preload or level-start trigger. A sound flagged
        /// LoadOnDemand is loaded right away.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            if (gameControllerThatInitializes is GameControllerSingleplayer)
            {
                if (RemoveIfProgressKeyAddedWhenStartsExists && !string.IsNullOrEmpty(ProgressKeyAddedWhenStarts)
                    && ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(
                        ProgressKeyAddedWhenStarts))
                {
                    Remove();
                    return;
                }
                var key = VoiceoverKey.GetValue<string>();
                if (!string.IsNullOrEmpty(key))
                {
                    var s = SoundManager.Get(key);
                    if (s != null && s.LoadConfig.LoadOnDemand)
                    {
                        s.LoadActually();
                    }
                }
                if (IsTriggeredOnLevelStart)
                    Trigger();
            }
        }

        /// <summary>
        /// Repeats Init's sound preload without removing anything and without checking the
        /// controller type. It skips the preload exactly when removal would apply: the option is
        /// on, the start key is set, and the profile already has it.
        /// </summary>
        public void GlobalInit()
        {
            if (!RemoveIfProgressKeyAddedWhenStartsExists || string.IsNullOrEmpty(ProgressKeyAddedWhenStarts) || 
                !ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable((string) ProgressKeyAddedWhenStarts))
            {
                var key = VoiceoverKey.GetValue<string>();
                if (!string.IsNullOrEmpty(key))
                {
                    var s = SoundManager.Get(key);
                    if (s != null && s.LoadConfig.LoadOnDemand)
                    {
                        s.LoadActually();
                    }
                }
            }
        }

        /// <summary>
        /// Hidden from the grid; always reports this entity as global.
        /// </summary>
        [Browsable(false)]
        public bool IsGlobal
        {
            get
            {
                return true;
            }
        }

        public void OnLevelStart()
        {
            _isTriggered = false;
        }

        /// <summary>
        /// Only the parameterless true signal fires; the false signal and both message overloads do
        /// nothing.
        /// </summary>
        public void OnTriggerTrue()
        {
            Trigger();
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

        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // Progress changes are ignored while the subtitle HUD is saving.
            var subtitleHud = ScriptFunctions.GameController == null
                                  ? null
                                  : ((GameControllerSingleplayer) ScriptFunctions.GameController).subtitleHud;
            if (subtitleHud != null)
            {
                if (subtitleHud.IsSaving)
                    return;
            }
            var key = (string) TriggingProgressKey;
            // Since && binds tighter than ||, the test reads (key set and not a removal and keys
            // equal) or IsTriggeredOnAllProgressChanges, so with the latter on even removals fire.
            // Example: TriggingProgressKey "door_open" fires when "door_open" is added, not when
            // it is removed.
            if (!string.IsNullOrEmpty(key) && !changeEvent.IsRemoved && string.Equals(changeEvent.Key, key)
                || IsTriggeredOnAllProgressChanges)
            {
                Trigger();
            }
        }
   }

}
