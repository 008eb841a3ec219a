/*
 * Entity that drives a ValueFader between open and closed from triggers and from fade requests.
 * Triggers set the target state only until FadeOut or FadeIn has been called, after which the fade
 * request keeps control for good. FadeOut heads to FinalFadeState and FadeIn to its opposite, and
 * both overwrite MovementSpeed with the fade time. Init can start the fader fully open.
 */
using TE.Graphics.Lighting;
using TE;
using AdvanceMath;
using System.ComponentModel;
using System.Reflection;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [EditorIcon("door_editoricon")]

    public class MovingTriggableLight : Entity, IInitializable, ITriggable, IFadeable
    {
        [Category("MovingTriggable"), EditableAttribute("TargetX")]
        public float TargetX
        {
            get;
            set;
        }

        [Category("MovingTriggable"), EditableAttribute("TargetY")]
        public float TargetY
        {
            get;
            set;
        }

        [Category("MovingTriggable"), EditableAttribute("TargetZ")]
        public float TargetZ
        {
            get;
            set;
        }

        /// <summary>
        /// Set by FadeOut and FadeIn and never cleared, which locks out later trigger changes.
        /// </summary>
        bool hasStartedFading = false;
        readonly ValueFader fader = new ValueFader();
        GameControllerBaseImpl gameController;

        [Category("MovingTriggable"), EditableAttribute("IsOpenedOnLevelStart", DefaultValue = false)]
        public bool IsOpenedOnLevelStart
        {
            get;
            set;
        }

        [Category("MovingTriggable"), EditableAttribute("MovementSpeed", DefaultValue = 100)]
        public float MovementSpeed
        {
            get;
            set;
        }

        [Category("MovingTriggable"), EditableAttribute("FinalFadeState", DefaultValue = FadeState.Closed)]
        public FadeState FinalFadeState
        {
            get;
            set;
        }

        /// <summary>
        /// Only objects with an equal group name will be allowed to activate this object.
        /// </summary>
        [EditableAttribute("TriggerGroupName")]
        public string TriggableGroupName
        {
            get;
            set;
        }


        /// <summary>
        /// Matches the DefaultValue attributes on MovementSpeed and FinalFadeState.
        /// </summary>
        public MovingTriggableLight()
        {
            MovementSpeed = 100;
            isUpdatedAlways = true;
            FinalFadeState = FadeState.Closed;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            base.Update(deltaTime, realDeltaTime);
        }

        public void OnTriggerTrue()
        {
            if (!hasStartedFading)
            {
                fader.FadeState = FadeState.Open;
            }
        }

        public void OnTriggerFalse()
        {
            if (!hasStartedFading)
            {
                fader.FadeState = FadeState.Closed;
            }
        }

        /// <summary>
        /// The TriggerMessage overloads ignore the message and change nothing.
        /// </summary>
        public void OnTriggerTrue(TriggerMessage msg)
        {

        }

        public void OnTriggerFalse(TriggerMessage msg)
        {

        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // A removed entity keeps no controller and skips the opening value.
            if (this.IsRemoved)
                return;

            // The controller must be a GameControllerBaseImpl, or the cast throws
            // InvalidCastException.
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

          
            if (IsOpenedOnLevelStart)
            {
                fader.SetValue(1);
            }
        }

        public void FadeOut(float fadeTime)
        {
            hasStartedFading = true;
            fader.FadeState = FinalFadeState;
            MovementSpeed = fadeTime;
        }

        public void FadeIn(float fadeTime)
        {
            hasStartedFading = true;
            // With FinalFadeState Closed, the default, FadeIn opens; with Open it closes.
            fader.FadeState = FinalFadeState == FadeState.Open ? FadeState.Closed : FadeState.Open;
            MovementSpeed = fadeTime;
        }
    }
}
