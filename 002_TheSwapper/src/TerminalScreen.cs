/*
 * Makes a wall terminal that shows script-driven text when the player is close. Init compiles two
 * editor-supplied scripts and runs the level-start one with this terminal registered through
 * ScriptFunctions.SetTerminal. OnProgressChanged runs the other script the same way. Clear and
 * AddText fill a TerminalScreenContentState: Clear sends the current state into a list where it
 * fades out until it can be dropped, and AddText starts a new state that fades in. Each frame,
 * masterAlpha eases toward 0.8 or 0 by player distance and drives the light, the alpha of each
 * text item and whether anything is drawn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using AdvanceMath;
using TE;
using System.Reflection;
using TE.Graphics;

namespace TheSwapper
{
    /// <summary>
    /// Editor-placed terminal prop that shows text from its scripts and lights up when the player
    /// is near.
    /// </summary>
    [Editable("TerminalScreen", Info = "Used to display stuff to the player.", EditorImageName = "terminal", Group = "Dynamic:Information")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class TerminalScreen : NormalMappedProp, IInitializable, ITerminal, IProgressChangeListener, IDontFlipXOnEditor
    {
        #region Private Fields

        private static readonly ITexture texObjective = GraphicsManager.GetTexture("map_objectiveicon");
        private static readonly ITexture texObjectiveCompleted = GraphicsManager.GetTexture("map_objectiveicon_completed");
        private static readonly ITexture texLightRing = GraphicsManager.GetTexture("map_light_ring");
        private static readonly ITextStyle font = TextManager.GetTextStyle("GeosansLight");
        private float mapSymbolAngle;

        private float lightRingScale;
        private Light light;
        private GameControllerBaseImpl gameController;
        private OBRect2D collisionBoundingShape;

        private ScriptInstance setContentOnLevelStartScript;
        private ScriptInstance setContentOnProgressChangeScript;
        /// <summary>
        /// Offset from the prop's position to the corner where text drawing starts; the constructor
        /// changes it to (-155, -100, -2).
        /// </summary>
        private readonly Vector3D cornerOffset = new Vector3D(-150, -121.5f, -2);

        /// <summary>
        /// currentContent gets new text; oldContent holds cleared states until their fade-out
        /// reaches zero.
        /// </summary>
        private TerminalScreenContentState currentContent;
        private readonly List<TerminalScreenContentState> oldContent = new List<TerminalScreenContentState>();

        /// <summary>
        /// Overall visibility from 0 to 0.8, eased each frame by player distance.
        /// </summary>
        private float masterAlpha;
        #endregion
        #region Constructor
        /// <summary>
        /// Sets scale 1.4 and syncs the shader texture object to it. It also creates empty script
        /// sources so the string properties can read and write Text from the start.
        /// </summary>
        public TerminalScreen() : base(GraphicsManager.GetShaderTexture("terminal"), EntityGeometryPreBatchingType.Small)
        {
            const float scale = 1.4f;
            XScale = scale;
            YScale = scale;
            ShaderTextureObj.Scale = Scale;

            SetContentOnLevelStartScriptSrc = new ScriptSourceCode();
            SetContentOnProgressChangeScriptSrc = new ScriptSourceCode();

            ProximitySwitchingRadius = 500;
            // Corner offset used by Draw and the centering helpers: -155 in X and -100 in Y before
            // scaling.
            cornerOffset.X = -150 - 5;
            cornerOffset.Y = -100;
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Editor view of the script text, not serialized itself; it reads and writes the Text of
        /// the ScriptSourceCode property below, which is the one stored with the level.
        /// </summary>
        [Editable("SetContentOnLevelStartSourceCode", IsNotSerialized = true)]
        [Category("Terminal")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public string SetContentOnLevelStartSourceCode
        {
            get { return SetContentOnLevelStartScriptSrc.Text; }
            set { SetContentOnLevelStartScriptSrc.Text = value; }
        }

        [Editable("SetContentOnProgressChangeSourceCode", IsNotSerialized = true)]
        [Category("Terminal")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public string SetContentOnProgressChangeSourceCode
        {
            get { return SetContentOnProgressChangeScriptSrc.Text; }
            set { SetContentOnProgressChangeScriptSrc.Text = value; }
        }

        [Editable("ProximityRadius", DefaultValue = 500)]
        [Category("Terminal")]
        public float ProximitySwitchingRadius { get; set; }

        /// <summary>
        /// Stored script sources, hidden from the property grid and edited through the string
        /// properties above.
        /// </summary>
        [Editable("LevelStartScriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode SetContentOnLevelStartScriptSrc { get; set; }
        [Browsable(false)]
        [Editable("ProgressScriptSrc")]
        public ScriptSourceCode SetContentOnProgressChangeScriptSrc { get; set; }
        #endregion
        #region Public Functions
        /// <summary>
        /// Visibility fades in at rate 4 when the player is within ProximitySwitchingRadius and
        /// fades out at rate 9 otherwise. When there is no live player character, it fades out at
        /// rate 16.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (gameController != null && gameController.playerCharacter != null &&
                gameController.playerCharacter.IsAlive)
            {
                var show = false;
                var v = gameController.GetPlayerEntity();

                if (v != null)
                {
                    Vector2D screenDelta = (v.Position - Position).ToVector2D();
                    // Plain 2D distance ignoring Z, compared directly against the radius; for
                    // example, 400 units away is inside the default 500.
                    float distSqr = screenDelta.Magnitude;
                    
                    if (distSqr < ProximitySwitchingRadius)
                        show = true;
                }

                if (show)
                    masterAlpha = Matf.InterpolateTowardsValue(masterAlpha, 0.8f, deltaTime, 4);
                else
                    masterAlpha = Matf.InterpolateTowardsValue(masterAlpha, 0, deltaTime, 9);
            }
            else
                masterAlpha = Matf.InterpolateTowardsValue(masterAlpha, 0, deltaTime, 16);

            // The light's intensity is set from masterAlpha every frame, so the intensity of 1
            // given in Init is replaced on the first Update.
            if (light != null)
                light.Intensity = masterAlpha;

            UpdateContent(deltaTime);
            base.Update(deltaTime, realDeltaTime);
        }

        /// <summary>
        /// Converts the corner offset into a world position: it is scaled, rotated by the prop
        /// angle and added to Position. Current content and then fading old content are drawn from
        /// there.
        /// </summary>
        public override void Draw()
        {
            var sublimeYellow = ColorF.DodgerBlue;
            // With the default scale of 1.4, span is (-217, -140, -2) before rotation.
            var span = cornerOffset;
            span.X *= XScale;
            span.Y *= YScale;
            span.RotateZ(-ZAngle);
            var screenOffset = Position + span;

            if (currentContent != null)
            {
                currentContent.Draw(screenOffset, ZAngle, font, sublimeYellow);
            }
            font.SetCorrection(true);
            int oldContentCount = oldContent.Count;
            for (int i = 0; i < oldContentCount; i++)
            {
                var c = oldContent[i];
                c.Draw(screenOffset, ZAngle, font, sublimeYellow);
            }

            base.Draw();
        }
        public override void Remove()
        {
            if (light != null)
                light.Remove();
            base.Remove();
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Passes masterAlpha to every content state and drops old states once they report
        /// CanBeRemoved.
        /// </summary>
        private void UpdateContent(float deltaTime)
        {
            if (currentContent != null)
                currentContent.Update(deltaTime, masterAlpha);

            // Walks from the end so that RemoveAt doesn't skip the entry after a removed one.
            for (int i = oldContent.Count - 1; i > -1; i--)
            {
                var c = oldContent[i];
                c.Update(deltaTime, masterAlpha);
                if (c.CanBeRemoved)
                    oldContent.RemoveAt(i);
            }
        }

        /// <summary>
        /// Horizontal center relative to the corner: with scale 1.4 it is 155 × 1.4 = 217.
        /// </summary>
        private float GetXCenterPos()
        {
            return -cornerOffset.X * XScale;
        }
        /// <summary>
        /// Vertical counterpart: 100 × 1.4 = 140, then raised by part of the font line height.
        /// </summary>
        private float GetYCenterPos()
        {
            return (-cornerOffset.Y * YScale) - (((float)font.LineHeight) * 0.58f); // 0.5f to position it in the center, but we want it a bit higher
        }

        #endregion
        #region IInitializable Members

        /// <summary>
        /// Builds the scripts only when their source text is non-empty, and keeps whatever
        /// TryCreateScript returns, which may be null. It runs the level-start script, then makes
        /// the 380 by 360 rotated collision rectangle, the blue light and two fog particles.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            gameController = (GameControllerBaseImpl) gameControllerThatInitializes;
            if (!string.IsNullOrEmpty(SetContentOnLevelStartSourceCode))
                setContentOnLevelStartScript = ScriptInstance.TryCreateScript(SetContentOnLevelStartSourceCode);
            if (!string.IsNullOrEmpty(SetContentOnProgressChangeSourceCode))
                setContentOnProgressChangeScript = ScriptInstance.TryCreateScript(SetContentOnProgressChangeSourceCode);

            // The terminal is registered only while the script runs and cleared right after, so
            // the script's terminal calls reach this instance.
            ScriptFunctions.SetTerminal(this);
            if (setContentOnLevelStartScript != null)
                setContentOnLevelStartScript.Execute(typeof(bool));
            ScriptFunctions.SetTerminal(null);

            var width = 380.0f;
            var height = 360.0f;
            collisionBoundingShape = new OBRect2D(XPosition, YPosition, width, height, width * 0.5f, height * 0.5f, 0, ZAngle);

            var lightRadius = 600;
            var lightIntensity = 1;
            ColorF lightColor = ColorF.DodgerBlue;
            var vpos = new Vector3D(0, 0, -ZPosition);
            // The blue light has radius 600, waves slightly, and has no shadows or specular;
            // Update replaces its intensity.
            light = new LightPoint(Position + vpos, lightRadius, lightColor, lightIntensity);
            light.WavingSpeed = 4;
            light.WavingAmplitude = 0.05f;
            light.affectsGetColorCalculations = false;
            light.FogIlluminationIntensity = 0.25f;
            light.HasSpecular = false;
            light.CastsShadows = false;

            var fogScale = 6;

            // Two fog particles sit 100 units to each side, rotated with the terminal (converted
            // to radians) and pushed 5 back in Z.
            var fogOffset = new Vector3D(-100, 0, -5);
            fogOffset.RotateZ(Matf.ToRadians(ZAngle));
            new FogDustParticle { Position = Position + fogOffset, XScale = fogScale, YScale = fogScale };

            fogOffset = new Vector3D(100, 0, -5);
            fogOffset.RotateZ(Matf.ToRadians(ZAngle));
            new FogDustParticle { Position = Position + fogOffset, XScale = fogScale, YScale = fogScale };
        }

        #endregion

        #region IMapRenderableObject Members
        public Vector2D RenderPosOnMap { get; set; }
        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {

        }
        public string Description { get { return ""; } }
        public MapRenderableObjectInfo Info { get; private set; }

        #endregion

        #region IDontFlipXOnEditor Members

        public void OnFlipXScale()
        {
        }
        public bool IsXPosFlipped { get { return true; } }

        #endregion

        #region ITerminal Members

        /// <summary>
        /// Starts the fade-out of the current content and moves it to oldContent, so the next
        /// AddText begins a new state and old text fades out while new text fades in.
        /// </summary>
        public void Clear()
        {
            if (currentContent != null)
            {
                currentContent.FadeOut();
                oldContent.Add(currentContent);
                currentContent = null;
            }
        }
        // -1 as x pos means center
        public void AddText(float x, float y, float scale, string text)
        {
            // The first AddText after Clear or construction creates a state that fades in.
            if(currentContent == null)
            {
                currentContent = new TerminalScreenContentState();
                currentContent.FadeIn();
            }
            var pos = default(Vector2D);
            var centered = false;
            // Any negative x is replaced with the horizontal center and also switches the text to
            // centered alignment.
            if (x < 0)
            {
                x = GetXCenterPos();
                centered = true;
            }
            // A negative y is replaced with the vertical center, but the alignment is not changed.
            if (y < 0)
                y = GetYCenterPos();

            pos.X = x;
            pos.Y = y;
            var c = new TerminalScreenContentText
            {
                position = pos,
                scale = scale,
                text = text,
                centered = centered
            };
            currentContent.AddContent(c);
        }

        public void AddPicture(float x, float y, float scale, ITexture texture)
        {
        }

        #endregion

        #region IProgressChangeListener Members

        /// <summary>
        /// Reruns the progress script with this terminal registered, the same way Init runs the
        /// level-start script.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            ScriptFunctions.SetTerminal(this);
            if (setContentOnProgressChangeScript != null)
                setContentOnProgressChangeScript.Execute(typeof(bool));
            ScriptFunctions.SetTerminal(null);
        }

        #endregion
    }

    /// <summary>
    /// One set of text items that fade in or out together; its fade multiplies the terminal's
    /// masterAlpha.
    /// </summary>
    class TerminalScreenContentState
    {
        readonly ValueFader fade = new ValueFader() { FadeSpeedMultiplier = 2 };
        readonly List<ITerminalScreenContent> contents = new List<ITerminalScreenContent>();
        private float prevAlpha;
        private bool fadedOut;

        /// <summary>
        /// True only after FadeOut has been called and the fade value has reached exactly 0.
        /// </summary>
        public bool CanBeRemoved {
            get { return fadedOut && fade.Value == 0; }
        }

        public void Update(float deltaTime, float masterAlpha)
        {
            // Skipped while the terminal stays fully hidden, so the fade doesn't advance then. The
            // frame where masterAlpha first reaches 0 still runs, because prevAlpha is still
            // positive, and sets the item alphas to 0.
            if (prevAlpha > 0 || masterAlpha > 0)
            {
                int contentCount = contents.Count;
                for (int i = 0; i < contentCount; i++)
                {
                    var c = contents[i];
                    // The alpha uses the fade value from before this frame's UpdateFade, so it
                    // lags the fade by one frame.
                    c.Alpha = masterAlpha * fade.Value;
                }

                fade.UpdateFade(deltaTime);
                prevAlpha = masterAlpha;
            }
        }

        public void Draw(Vector3D offset, float angleOffset, ITextStyle font, ColorF color)
        {
            // Nothing is drawn once the last update saw a masterAlpha of 0.
            if (prevAlpha > 0)
            {
                int contentCount = contents.Count;
                for (int i = 0; i < contentCount; i++)
                {
                    var c = contents[i];
                    c.Draw(offset, angleOffset, font, color);
                }
            }
        }

        public void FadeIn()
        {
            fade.FadeIn();
        }
        public void FadeOut()
        {
            fade.FadeOut();
            fadedOut = true;
        }

        public void AddContent(ITerminalScreenContent content)
        {
            // New items start invisible and get their real alpha on the next Update.
            content.Alpha = 0;
            contents.Add(content);
        }
    }

    /// <summary>
    /// Text item placed relative to the terminal's corner.
    /// </summary>
    class TerminalScreenContentText : ITerminalScreenContent
    {
        #region Public Fields

        public Vector2D position;
        public float scale;
        public bool centered;
        public string text;

        #endregion
        #region Implementation of ITerminalScreenContent

        public float Alpha { get; set; }

        public void Draw(Vector3D offset, float angleOffset, ITextStyle font, ColorF color)
        {
            const float textScaleMult = 1.5f;
            var align = centered ? TextAlignment.Center : TextAlignment.Left;
            // The local position is rotated by the terminal angle, converted to radians, before
            // the corner offset is added.
            var pos = position.Rotated(-Matf.ToRadians(angleOffset));
            // The color's alpha is multiplied by this item's alpha, and the text is drawn at 1.5
            // times its scale.
            color.A *= Alpha;
            font.DrawString(text, (float)pos.X + offset.X, (float)pos.Y + offset.Y, offset.Z, color, 
                            scale*textScaleMult, scale*textScaleMult, angleOffset, align);
        }

        #endregion
    }
    class TerminalScreenContentPicture
    {
        #region Public Fields

        public Vector2D position;
        public float scale;
        public ITexture image;

        #endregion
        #region Drawing

        public float Alpha { get; set; }

        public void Draw(Vector3D offset, float angleOffset, ITextStyle font, ColorF color)
        {

        }

        #endregion
    }

}
