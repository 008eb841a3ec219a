/*
 * Places a glowing hint showing the display name of a chosen key. It fades in when created and
 * fades out once that key is just pressed during play. Init removes the indicator at once when its
 * ProgressKey is already stored in the current profile, and a press stores that ProgressKey. The
 * constructor subscribes to binding changes so the text follows rebinding, and Remove
 * unsubscribes. All fades share one interpolator field, which each new fade stops before
 * replacing.
 */
using System;
using System.Collections.Generic;
using TE;
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
    /// <summary>
    /// Used to tell the user that a certain key should be pressed.
    /// Basically there should be a visual feedback for every Input action in the game which OnClick can only be triggered by the action button,
    /// the little indicators are the visual feedback for the action button. They fade out when the player triggered the action by pressing the action button.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [Editable("PressKeyIndicator ", Info = "Used to tell the user that a certain key should be pressed.",
        EditorImageName = "helperword_editoricon", Group = "Dynamic:Information")]
    public class PressKeyIndicator : Entity, IInitializable, IDontFlipXOnEditor
    {
        private Key key;
        private static readonly ITexture texGlow = GraphicsManager.GetTexture("useindicator");
        private Interpolator interpolator;
        private ColorF textColor = ColorF.White;
        private readonly float textColorMaxA = 0.4f;
        private readonly float fadeTime = 1.0f;
        /// <summary>
        /// Set on the first accepted press, so later presses neither store the progress key again
        /// nor restart the fade.
        /// </summary>
        private bool isFaded;

        private readonly KeyboardState keyboard;
        private static readonly ITextStyle font = TextManager.GetTextStyle("GeosansLight");
        /// <summary>
        /// Stays empty until Init or a binding change fills it, so no key name is drawn before
        /// then.
        /// </summary>
        private string text = "";

        private readonly SineWaveGenerator sine = new SineWaveGenerator();

        private FadeState fadeState = FadeState.FadingIn;

        public PressKeyIndicator()
        {
            sine.Speed = 6.0f;

            RenderMoment = RenderMoment.AfterEverySceneKindOfEntities;
            isRenderedAlways = true;
            isUpdatedAlways = true;

            this.Alpha = 0.1f;
            // Fades from 0.1 to full over fadeTime (1 second). The finish callback clears the
            // field, so later fades only stop an interpolator that is still running.
            this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 1, fadeTime, true, (i) =>
            {
                float val = i.Value;
                Alpha = val;

            }, (i) =>
            {
                interpolator = null;
            });

            keyboard = InputManager.GetInput(0).KeyboardState;

            InputManager.OnInputBindingsChanged_event += OnInputBindingsChanged;
        }

        /// <summary>
        /// Fade away if this key is pressed
        /// </summary>
        [Editable("KeyToPressToFade")]
        public Key KeyToPressToFade
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// Mark this key as true value in loaded profile, so this won't spawn next time
        /// </summary>
        [Editable("ProgressKey")]
        public string ProgressKey
        {
            get;
            set;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (Globals.inEditor) return;

            // Key.None disables the check, and the editor early return above keeps presses made
            // while editing from recording progress.
            if (key != Key.None && keyboard.IsJustPressed(key) && !isFaded)
            {
                if (ProgressKey != null && ProgressKey != "")
                    ProfileManager.CurrentProfile.AddGeneralProgressKey(ProgressKey);

                FadeOutAndRemove();
                isFaded = true;
            }

            // The pulse advances with deltaTime rather than realDeltaTime.
            sine.AddToSeed(deltaTime);

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            //The sizes
            float textSize = 2.6f * Alpha;
            float mainTextSize = 1.5f;

            // Glow opacity pulses with the sine and is capped by textColorMaxA, e.g. Alpha 1 and
            // sine value 0 give (1 - 0.2) × 0.4 = 0.32.
            this.textColor.A = Alpha - 0.2f + sine.Value * 0.2f;
            this.textColor.A *= textColorMaxA;

            texGlow.Draw(XPosition, YPosition, ZPosition, 0, textSize * XScale, textSize * YScale, textColor, BlendingMode.Additive);

            font.SetCorrection(false);

            var pos = new Vector2D(0, -26);
            // The 26-unit offset from the glow centre is rotated with the entity's ZAngle, so the
            // text keeps its place relative to a rotated indicator.
            pos.Rotate(Matf.ToRadians(ZAngle));

            var myColor = ColorF.DodgerBlueLight;
            // Text opacity rises 2.5 times faster than Alpha: Alpha 1 with sine 0 gives (2.5 -
            // 0.1) × 0.4 = 0.96, while Alpha 0.1 gives only 0.06.
            myColor.A = Alpha * 2.5f - 0.1f + sine.Value * 0.1f;
            myColor.A *= textColorMaxA;

            font.DrawString(text, XPosition + pos.X, YPosition + pos.Y, ZPosition,
                myColor, mainTextSize, mainTextSize, 0, TextAlignment.Middle,
                 BlendingMode.Additive);
        }

        public void FadeIn()
        {
            if (interpolator != null)
                interpolator.Stop();

            // Starts from the current Alpha rather than 0.1, so a fade that was interrupted midway
            // continues without a jump.
            interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 1, fadeTime, true, (i) =>
            {
                float val = i.Value;
                Alpha = val;
            }, (i) =>
            {
                interpolator = null;
            });

            fadeState = FadeState.None;
        }

        public void FadeOutAndRemove()
        {
            if (interpolator != null)
                interpolator.Stop();

            interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 0, fadeTime, true, (i) =>
            {
                float val = i.Value;
                Alpha = val;
            }, (i) =>
            {
                interpolator = null;
            });

            fadeState = FadeState.FadingOutAndRemove;
        }

        public void FadeOut()
        {
            if (interpolator != null)
                interpolator.Stop();

            interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 0, fadeTime, true, (i) =>
            {
                float val = i.Value;
                Alpha = val;
            }, (i) =>
            {
                interpolator = null;
            });

            fadeState = FadeState.FadingOutAndRemove;
        }

        public override void Remove()
        {
            // Unsubscribing before base removal stops the static binding event from calling into a
            // removed indicator.
            InputManager.OnInputBindingsChanged_event -= OnInputBindingsChanged;

            base.Remove();
        }

        private void OnInputBindingsChanged()
        {
            this.text = InputManager.ConvertBindedInputToString((KeyOrButton)KeyToPressToFade);
        }

                public void Init(GameControllerBase gameControllerThatInitializes)
        {
            //If it is a Progress Key and existing on loaded profile, remove
            if (!String.IsNullOrEmpty(ProgressKey))
            {
                if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(ProgressKey))
                {
                    Remove();
                }
            }

            // Runs even after a removal above, and is the first point at which the key's display
            // text is set.
            OnInputBindingsChanged();
        }

        public void OnFlipXScale()
        {
        }

        public bool IsXPosFlipped
        {
            get
            {
                // Always reports not flipped, and OnFlipXScale does nothing, so editor flips leave
                // this entity's state untouched.
                return false;
            }
        }
    }
}
