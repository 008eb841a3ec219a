/*
 * Shows a piece of text in the world as an editor-placed entity whose opacity fades with the
 * camera's XY distance. Update works out a per-frame color from Color, MaxAlpha and
 * VisibleDistance, and Draw renders the text with that cached color through the chosen text style.
 * The text comes from a translation key, from plain Text, or from a dynamic script read on
 * progress changes. Any change to font, text or correction re-measures the text and rebuilds the
 * bounding rectangle.
 */
namespace TheSwapper
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Reflection;

    using TE;

    [Editable("HelperFloatingWord", Info = "Used to tell tips to the player.", EditorImageName = "helperword_editoricon", Group = "Dynamic:Information"), Obfuscation(Feature = "properties renaming"), EditorIcon("helperword_editoricon")]
    public class HelperFloatingWord : Entity, IProgressChangeListener, IDontFlipXOnEditor
    {
        /// <summary>
        /// Current text style, looked up from fontKey; it also holds the correction flag, so that
        /// flag is set on it before each measure or draw.
        /// </summary>
        private ITextStyle font;
        private string textKey = "";
        private string fontKey;
        private bool useCorrection;
        private string text = "";

        private readonly string textForProperty = "";
        private ColorF color = ColorF.White;
        /// <summary>
        /// Last measured width and height, so the bounding shape is rebuilt only when the size
        /// changes. They start at 0, so text measuring 0 by 0 builds no shape.
        /// </summary>
        private float oldBBW;
        private float oldBBH;

        public HelperFloatingWord()
        {
            RenderMoment = RenderMoment.AfterForeground;
            XScale = 1.6f;
            YScale = 1.6f;
            VisibleDistance = 100;
            MaxAlpha = 0.6f;
            TextAlignment = TextAlignment.Middle;
            Color = ColorF.White;
            // fontKey is taken from the default asset's name so the Font getter reports a real key
            // from the start.
            font = Program.Assets.fontDefault;
            fontKey = font.AssetName;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            float alpha;
            if (this.VisibleDistance < 0)
            {
                // With a negative VisibleDistance the text is never faded, but MaxAlpha still caps
                // it below.
                alpha = 1;
            }
            else
            {
                // Alpha falls off with XY distance and reaches 0 at VisibleDistance: at VisibleDistance
                // 100 and distance 80 it is 0.25; the 1e-10 floor avoids dividing by zero when the
                // camera sits on the text.
                alpha = this.VisibleDistance / Math.Max(1e-10f, (this.Position - GraphicsManager.Camera.Position).ToVector2D().Magnitude) - 1;
            }

            // Works on a copy so the editable Color keeps its own alpha. Past VisibleDistance the
            // computed alpha is negative, which Draw treats as hidden.
            color = Color;
            color.A = Math.Min(MaxAlpha, alpha);

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // Skips drawing in any other rendering mode, and when Update left the alpha at zero or
            // below.
            if (GraphicsManager.RenderingMode != RenderMode.Normal || color.A <= 0)
            {
                return;
            }

            this.font.SetCorrection(this.UseCorrection);

            this.font.DrawString(this.text, this.XPosition, this.YPosition, this.ZPosition, color,
                this.XScale, this.YScale, this.ZAngle, this.TextAlignment);
        }

        [Editable("Font"), Category("Text")]
        public string Font
        {
            get
            {
                return this.fontKey;
            }

            set
            {
                var newFont = TextManager.GetTextStyle(value);
                // An unknown key leaves both the style and the stored key unchanged.
                if (newFont != null)
                {
                    this.font = newFont;
                    this.fontKey = value;
                    this.ReCalculateBoundingShape();
                }
            }
        }

        [Editable("Text"), Category("Text")]
        public string Text
        {
            get
            {
                // While a TextKey is set, Text reads as empty and writes are ignored, so the
                // translation always wins.
                return string.IsNullOrEmpty(this.textKey) ? this.text : "";
            }

            set
            {
                if (string.IsNullOrEmpty(this.textKey))
                {
                    this.text = value;
                    this.ReCalculateBoundingShape();
                }
            }
        }

        [Editable("TextKey"), Category("Text")]
        public string TextKey
        {
            get
            {
                return this.textKey;
            }

            set
            {
                // An empty key translates nothing and only clears the key. The last translated
                // text stays and then shows through Text.
                if (!string.IsNullOrEmpty(value))
                {
                    this.text = TranslationManager.Get(value);
                    this.ReCalculateBoundingShape();
                }

                this.textKey = value;
            }
        }

        /// <summary>
        /// The dynamic content of the entity.
        /// Overwrites <c>Text</c> if it has content.
        /// </summary>
        [Editable("DynamicTextScript", DefaultValue = ""), Category("Text")]
        public DynamicValue DynamicTextScript { get; set; }

        [Editable("UseCorrection", DefaultValue = false), Category("Text")]
        public bool UseCorrection
        {
            get
            {
                return this.useCorrection;
            }

            set
            {
                this.useCorrection = value;
                this.ReCalculateBoundingShape();
            }
        }

        [Editable("TextAlignment", DefaultValue = TextAlignment.Middle), Category("Text")]
        public TextAlignment TextAlignment { get; set; }

        [Editable("Color"), Editor(typeof(ColorFEditorController), typeof(UITypeEditor)), Category("Text")]
        public ColorF Color { get; set; }

        [Editable("VisibleDistance"), Category("Text"), Description("The maximum distance on XY-plane from camera on which the object is visible. Use -1 for infinite.")]
        public float VisibleDistance { get; set; }

        [Editable("MaxAlpha", DefaultValue = 0.6f), Category("Text")]
        public float MaxAlpha { get; set; }

        [Editable("RenderMoment", DefaultValue = RenderMoment.AfterForeground), Category("Text")]
        public new RenderMoment RenderMoment
        {
            get
            {
                return base.RenderMoment;
            }

            set
            {
                base.RenderMoment = value;
            }
        }

        [Editable("VisibleInRecordingMode", DefaultValue = false), Category("Text")]
        public bool VisibleInRecordingMode { get; set; }

        private void ReCalculateBoundingShape()
        {
            if (this.font != null)
            {
                this.font.SetCorrection(this.UseCorrection);
                float w = this.font.GetWidth(this.text);
                float h = this.font.GetHeight(this.text);
                // Example: if the text changes but measures the same width and height as before,
                // the old rectangle is kept.
                if (w != this.oldBBW || h != this.oldBBH)
                {
                    // The rectangle's origin is offset by half the width, so it is centred
                    // horizontally on the position.
                    this.BoundingShape = new OBRect2D(this.XPosition, this.YPosition, w, h, w * 0.5f, 0, this.ZPosition, this.ZAngle);
                    // Assigns the current scales again so that their setters run against the new
                    // shape.
                    this.XScale = this.XScale;
                    this.YScale = this.YScale;
                    this.oldBBW = w;
                    this.oldBBH = h;
                }
            }
        }

        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            DynamicValue script = DynamicTextScript;
            // The script's string goes through the Text setter, so it also re-measures the bounds.
            // It has no effect while a TextKey is set.
            if (script.HasContent)
            {
                this.Text = DynamicTextScript.GetValue<string>();
            }
        }

        public void OnFlipXScale()
        {
            // no need to be flipped
        }

        public bool IsXPosFlipped
        {
            get
            {
                // Always reports true, whatever the entity's state.
                return true;
            }
        }
    }
}
