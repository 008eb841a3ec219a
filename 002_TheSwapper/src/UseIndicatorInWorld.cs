/*
 * A world-space prompt that shows an interact icon, a disabled icon or a text label with a pulsing
 * glow, and fades in and out smoothly. Update eases Alpha toward a target set by FadeIn, FadeOut
 * or FadeOutAndRemove, and scales it by the controller's HUD and PDA alphas. Update also advances
 * the pulse, spin and ring timers that Draw uses, while Mode picks what Draw renders. The instance
 * subscribes to input binding changes when constructed and unsubscribes in Remove, so text bound
 * to the interact key follows the current binding.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class UseIndicatorInWorld : Entity
    {
        readonly GameControllerBaseImpl gameController;
        /// <summary>
        /// This flag is what separates FadeOutAndRemove from FadeOut: both fade to zero, but only
        /// this flag lets Update remove the entity.
        /// </summary>
        private bool removeAfterFade;
        private FadeState fadeState = FadeState.FadingIn;
        private float finalAlpha;
        private ColorF textColor = ColorF.White;
        private readonly float textColorMaxA = 0.4f;
        private float targetAlpha;
        private readonly float fadeTime = 0.2f;
        static readonly ITexture texGlow = GraphicsManager.GetTexture("gui_glow");
        static readonly ITexture texDisabled = GraphicsManager.GetTexture("useindicator_disabled");
        static readonly ITexture texInteract = GraphicsManager.GetTexture("useindicator_interact");
        static readonly ITexture texLightRing = GraphicsManager.GetTexture("map_light_ring");
        float angle;
        /// <summary>
        /// Cycles from 0 to 1 and then wraps; it drives both the size and the fade of the expanding
        /// ring.
        /// </summary>
        float lightRingSize;
        readonly SineWaveGenerator sine = new SineWaveGenerator();
        static readonly ITextStyle font = TextManager.GetTextStyle("GeosansLight");
        private bool hasKey;
        private string text;

        public UseIndicatorInWorld(GameControllerBaseImpl gameController) : this(null, gameController)
        {
        }

        public UseIndicatorInWorld(string text, GameControllerBaseImpl gameController)
        {
            this.gameController = gameController;
            // The static event holds a reference to this instance until Remove unsubscribes it.
            InputManager.OnInputBindingsChanged_event += OnInputBindingsChanged;

            sine.Speed = 6;

            RenderMoment = RenderMoment.AfterFullScreenProcessingEnd;
            isRenderedAlways = true;
            isUpdatedAlways = true;

            Alpha = 0;
            FadeIn();

            // This call runs before the text assignment. With hasKey still false it sets text to
            // null, and the next line then stores the text that was passed in.
            OnInputBindingsChanged();
            this.text = text;
        }

        public UseIndicatorMode Mode { get; set; }

        public void SetText(string text)
        {
            this.text = text;
            hasKey = false;
        }

        public void SetTextFromInputKeyInputKey()
        {
            text = "";
            hasKey = true;
            OnInputBindingsChanged();
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Alpha moves toward targetAlpha at rate 5 and is then multiplied by the controller's
            // gameplay HUD alpha.
            Alpha = Matf.InterpolateTowardsValue(Alpha, targetAlpha, realDeltaTime, 5f) * gameController.GameplayHudAlpha;
            finalAlpha = Alpha * gameController.oneMinusPdaAlpha;

            sine.AddToSeed(deltaTime);
            angle += realDeltaTime * 90;
            // The ring timer advances by π/2 per second, so the ring restarts about every 0.64
            // seconds.
            lightRingSize += deltaTime * Matf.TwoPi/4;

            if (lightRingSize > 1)
            {
                lightRingSize--;
            }

            // Removal waits until Alpha reaches zero, and only happens when FadeOutAndRemove
            // requested it.
            if (fadeState == FadeState.FadingOut)
            {
                // FadeOut alone leaves the entity alive at zero alpha, so FadeIn can bring it
                // back.
                if (Alpha <= 0 && removeAfterFade)
                {
                    Remove();
                }
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // The glow size is 5 × 2.6 × finalAlpha, so at full alpha the glow is drawn at scale
            // 13.
            float scaleBase = 2.6f * finalAlpha;
            float textScale = 1.5f;

            textColor.A = finalAlpha - finalAlpha * (0.2f + sine.Value * 0.2f);
            // Any mode other than Ok or TextOk draws the glow in red.
            var baseColor = (Mode == UseIndicatorMode.Ok || Mode == UseIndicatorMode.TextOk) ? ColorF.DodgerBlue : ColorF.Red;
            // The glow alpha is 35% of the pulsing text alpha, which is finalAlpha × (0.8 − 0.2 ×
            // sine value).
            baseColor.A = baseColor.A * (textColor.A * 0.35f);

            if (baseColor.A > 0 || finalAlpha > 0)
            {
                Vector2D offset = new Vector2D(0, 0).Rotated(-Matf.ToRadians(ZAngle));
                float glowSize = scaleBase * 5;
                texGlow.Draw(XPosition + offset.X, YPosition + offset.Y, ZPosition, ZAngle, glowSize, glowSize, baseColor, BlendingMode.Additive);
                baseColor.A = finalAlpha;

                // The && binds tighter than ||, so Ok always draws the key icon and TextOk
                // draws it only when there is no text.
                if (Mode == UseIndicatorMode.Ok || Mode == UseIndicatorMode.TextOk && text == null)
                {
                    scaleBase = 1.3f + sine.Value * 0.1f;
                    texInteract.Draw(XPosition, YPosition, ZPosition, angle, scaleBase, scaleBase, baseColor, BlendingMode.Additive);
                    // The ring fades as it grows: at a lightRingSize of 0.5 it is drawn at scale 3
                    // with half the alpha.
                    baseColor.A = baseColor.A * (1 - lightRingSize);
                    texLightRing.Draw(XPosition, YPosition, ZPosition, 0, lightRingSize * 6, lightRingSize * 6, baseColor, BlendingMode.Additive);
                }
                else if (Mode == UseIndicatorMode.Disabled)
                {
                    var c = new ColorF(1.0f, 0.5f, 0.5f, baseColor.A);
                    texDisabled.Draw(XPosition, YPosition, ZPosition, ZAngle, scaleBase, scaleBase, c, BlendingMode.Additive);
                }
            }

            textColor.A *= textColorMaxA;
            if (text != null && Mode != UseIndicatorMode.Disabled && Mode != UseIndicatorMode.Ok)
            {
                ColorF actionColor = ColorF.DodgerBlueLight;
                // At a finalAlpha of 1 and a sine value of 0, the label alpha is (2.5 − 0.1) × 0.4
                // = 0.96. A low finalAlpha drives it below zero, and then the draw is skipped.
                actionColor.A = finalAlpha * 2.5f - 0.1f + sine.Value * 0.1f;
                actionColor.A = actionColor.A * textColorMaxA;

                if (actionColor.A > 0)
                {
                    font.SetCorrection(true);
                    Vector2D offset = new Vector2D(-6, -22);
                    // The label offset is rotated with the entity, so the text keeps the same
                    // place relative to a rotated indicator.
                    offset.Rotate(-Matf.ToRadians(ZAngle));

                    font.DrawString(
                        text, XPosition + offset.X, YPosition + offset.Y, ZPosition, actionColor,
                        textScale * 0.9f, textScale, ZAngle, TextAlignment.Center, BlendingMode.Additive);
                }
            }
        }

        public override void Remove()
        {
            InputManager.OnInputBindingsChanged_event -= OnInputBindingsChanged;

            base.Remove();
        }

        public void FadeIn()
        {
            targetAlpha = 1;
            fadeState = FadeState.None;
            removeAfterFade = false;
        }

        public void FadeOutAndRemove()
        {
            targetAlpha = 0;
            fadeState = FadeState.FadingOut;
            removeAfterFade = true;
        }

        public void FadeOut()
        {
            targetAlpha = 0;
            fadeState = FadeState.FadingOut;
        }

        void OnInputBindingsChanged()
        {
            if (hasKey)
            {
                // Uses the short text of whatever input is currently bound to interact.
                text = InputManager.ConvertBindedInputToStringShort(Program.Assets.KeyInteract);
            }
            else
            {
                text = null;
            }
        }
    }
}
