// Engine stand-in (not the real engine): Input - the GUI (widgets, GuiManager, magnets). Plain; it holds only what the game calls.
// Widgets live in the scene that was current when they were made: only the widgets of
// SceneManager.CurrentScene are updated, drawn (their labels go to Screen.DrawText) and clickable.
// A widget is clicked when the left mouse button goes down over its box (the pointer's world
// position, see MouseState.WorldPosition); while a message/question/key box is up only its buttons
// take clicks. Enter answers a box with OK/yes, Escape with no. A widget or box made in this frame
// takes its clicks and keys from the next frame on. `text ABC` on stdin types into the
// focused text field (a click focuses one; a new field takes the focus when none has it); Backspace erases.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public delegate void GuiButtonClickDelegate(GuiButton button);

    public class GuiStyle
    {
        public ITextStyle buttonTextStyle;
        public ITextStyle buttonTextStyleBig;
        public ISound sndSelect;
    }

    public static class GuiManager
    {
        static readonly List<GuiWidget> widgets = new List<GuiWidget>();
        static GuiStyle style;
        static GuiWidget focused;

        public static void Init()
        {
            style = new GuiStyle
            {
                buttonTextStyle = TextManager.GetTextStyle("GeosansLight"),
                buttonTextStyleBig = TextManager.GetTextStyle("GeosansLight"),
                sndSelect = SoundManager.Get("gui_select"),
            };
        }

        public static GuiStyle CurrentGuiStyle
        {
            get { if (style == null) Init(); return style; }
        }

        public static bool AreWidgetsEnabled { get; set; } = true;

        /// <summary>The open box's default button, else the focused text field, else null.</summary>
        public static GuiWidget FocusedWidget
        {
            get
            {
                GuiWidget modal = TopModal();
                if (modal != null) return modal.DefaultChild() ?? modal;
                return focused != null && IsLive(focused) ? focused : null;
            }
        }

        internal static void Register(GuiWidget w)
        {
            widgets.Add(w);
            if (w is GuiTextfield && FocusedWidget == null) focused = w;
        }

        internal static bool IsLive(GuiWidget w)
        {
            return !w.IsRemoved && ReferenceEquals(w.scene, SceneManager.CurrentScene);
        }

        static List<GuiWidget> LiveWidgets()
        {
            widgets.RemoveAll(w => w.IsRemoved);
            return widgets.FindAll(IsLive);
        }

        static GuiWidget TopModal()
        {
            for (int i = widgets.Count - 1; i >= 0; i--)
                if (widgets[i].IsModal && IsLive(widgets[i])) return widgets[i];
            return null;
        }

        internal static void UpdateFrame(float deltaTime)
        {
            foreach (GuiWidget w in LiveWidgets())
                if (!w.IsRemoved) w.Update(deltaTime, deltaTime);

            GuiWidget modal = TopModal();
            if (modal != null && modal.createdFrame < InputDevices.frame) modal.HandleKeys();

            var field = FocusedWidget as GuiTextfield;
            if (InputDevices.typedText != null)
            {
                if (field != null) field.Type(InputDevices.typedText);
                else Console.Error.WriteLine("[input] no text field has the focus; text ignored");
            }
            if (field != null && InputDevices.JustPressed(new KeyOrButton(Key.Backspace))) field.Erase();

            if (AreWidgetsEnabled && InputDevices.JustPressed(new KeyOrButton(MouseButton.Left)))
            {
                Vector2D p = InputHelper.WindowToWorld(InputDevices.mouse);
                modal = TopModal();
                GuiWidget best = null;
                float bestDist = float.MaxValue;
                foreach (GuiWidget w in LiveWidgets())
                {
                    if (!w.IsClickable || !w.IsWidgetEnabled || w.createdFrame == InputDevices.frame
                        || (modal != null && w.Parent != modal) || !w.Contains(p)) continue;
                    Vector2D c = w.Center;
                    float d = (c.X - p.X) * (c.X - p.X) + (c.Y - p.Y) * (c.Y - p.Y);
                    if (d < bestDist) { bestDist = d; best = w; }
                }
                if (modal == null) focused = best as GuiTextfield ?? (focused is GuiTextfield && best == null ? null : focused);
                if (best != null) best.Click(p);
            }
        }

        internal static void DrawFrame()
        {
            foreach (GuiWidget w in LiveWidgets()) w.Draw();
        }

        /// <summary>The menu-style magnet updater: a magnet for each live, enabled, clickable widget.</summary>
        internal static void AddWidgetMagnets()
        {
            if (MagnetHelper.Current == null) return;
            foreach (GuiWidget w in LiveWidgets())
            {
                if (!w.IsClickable || !w.IsWidgetEnabled) continue;
                Vector2D enter = w.attractorSet ? w.Magnet.AttractorPositionEnter : w.Center;
                MagnetHelper.Current.AddMagnetTo(w.Magnet, enter, enter, w.Center, w.MagnetStrength, w, true);
            }
        }

        /// <summary>Screen centre on the world plane (where boxes open).</summary>
        internal static Vector3D ScreenCentre()
        {
            Vector2D c = InputHelper.WindowToWorld(Globals.window.Size * 0.5f);
            return new Vector3D(c.X, c.Y, 0);
        }
    }

    public class GuiWidget
    {
        internal readonly Scene scene;
        internal readonly long createdFrame;
        internal bool attractorSet;
        readonly GuiWidget parent;

        internal GuiWidget(Vector3D position, GuiWidget parent)
        {
            this.parent = parent;
            RelativePosition = position;
            scene = parent != null ? parent.scene : SceneManager.CurrentScene;
            createdFrame = InputDevices.frame;
            Magnet = new Magnet();
            GuiManager.Register(this);
        }

        public GuiWidget Parent { get { return parent; } }
        public Vector3D RelativePosition { get; set; }

        public Vector3D Position
        {
            get { return parent == null ? RelativePosition : parent.Position + RelativePosition; }
            set { RelativePosition = parent == null ? value : value - parent.Position; }
        }

        public bool IsWidgetEnabled { get; set; } = true;
        public bool IsRemoved { get; private set; }
        public bool DrawHalfVisible { get; set; }
        public Magnet Magnet { get; private set; }
        public float MagnetStrength { get { return Magnet.Strength; } set { Magnet.Strength = value; } }

        public static readonly Action MagnetUpdaterMenuStyle = GuiManager.AddWidgetMagnets;

        public void SetMagnetAttractorPositionEnter(Vector3D position)
        {
            Magnet.AttractorPositionEnter = new Vector2D(position.X, position.Y);
            attractorSet = true;
        }

        public Vector3D Size() { return new Vector3D(BoxWidth, BoxHeight, 0); }

        public OBRect2D BoundingShape
        {
            get
            {
                Vector2D tl = TopLeft;
                var b = new Bounds();
                b.Left = tl.X;
                b.Top = tl.Y;
                b.Right = tl.X + BoxWidth;
                b.Bottom = tl.Y + BoxHeight;
                return new OBRect2D(b);
            }
        }

        public virtual void Update(float deltaTime, float realDeltaTime) { }

        public virtual void Remove() { IsRemoved = true; }

        // --- stand-in internals: box, label, click ---
        internal virtual float BoxWidth { get { return 0; } }
        internal virtual float BoxHeight { get { return 0; } }
        internal virtual Vector2D TopLeft { get { return new Vector2D(Position.X, Position.Y); } }
        internal Vector2D Center { get { Vector2D tl = TopLeft; return new Vector2D(tl.X + BoxWidth * 0.5f, tl.Y + BoxHeight * 0.5f); } }
        internal virtual bool IsClickable { get { return false; } }
        internal virtual bool IsModal { get { return false; } }
        internal virtual string Label { get { return ""; } }
        internal virtual void Click(Vector2D at) { }
        internal virtual void HandleKeys() { }
        internal virtual GuiWidget DefaultChild() { return null; }

        internal bool Contains(Vector2D p)
        {
            Vector2D tl = TopLeft;
            return p.X >= tl.X && p.X <= tl.X + BoxWidth && p.Y >= tl.Y && p.Y <= tl.Y + BoxHeight;
        }

        internal virtual void Draw()
        {
            Vector2D c = Center;
            Screen.DrawGuiText(IsClickable && !IsWidgetEnabled ? Label + " (disabled)" : Label, c);
        }

        /// <summary>Plain text metrics: a glyph is half as wide as the text is high.</summary>
        internal static float TextWidth(string text, float height) { return (text ?? "").Length * height * 0.5f; }
    }

    public static class GuiWidgetExtensions
    {
        public static void RemoveIfIsNotNull(this GuiWidget widget)
        {
            if (widget != null) widget.Remove();
        }
    }

    public class GuiButton : GuiWidget
    {
        internal string text;
        internal readonly float textHeight;

        public GuiButton(string text, Vector3D position, GuiWidget parent, float pitch, float scale = 1f)
            : this(text, position, parent, 24f * scale) { }

        public GuiButton(string text, Vector3D position, GuiWidget parent, float pitch, bool bigText)
            : this(text, position, parent, bigText ? 32f : 24f) { }

        private protected GuiButton(string text, Vector3D position, GuiWidget parent, float textHeight)
            : base(position, parent)
        {
            this.text = text ?? "";
            this.textHeight = textHeight;
        }

        public event GuiButtonClickDelegate OnClicked;
        public int CustomData { get; set; }
        public bool IsWebLink { get; set; }
        public static bool IsWebLinkHovered { get; set; }

        internal override float BoxWidth { get { return Math.Max(TextWidth(text, textHeight), textHeight); } }
        internal override float BoxHeight { get { return textHeight; } }
        internal override bool IsClickable { get { return true; } }
        internal override string Label { get { return text; } }

        internal override void Click(Vector2D at)
        {
            if (OnClicked != null) OnClicked(this);
        }
    }

    /// <summary>A button whose Position is the middle of its top edge.</summary>
    public class GuiButtonCenteredText : GuiButton
    {
        public GuiButtonCenteredText(string text, Vector3D position, GuiWidget parent, float pitch, float scale)
            : base(text, position, parent, 30f * scale) { }

        internal GuiButtonCenteredText(string text, Vector3D position, GuiWidget parent)
            : base(text, position, parent, 24f) { }

        internal override Vector2D TopLeft { get { return new Vector2D(Position.X - BoxWidth * 0.5f, Position.Y); } }
    }

    public class GuiTitle : GuiWidget
    {
        readonly string text;

        public GuiTitle(string translationKey, Vector3D position, GuiWidget parent = null)
            : base(position, parent)
        {
            text = TranslationManager.Get(translationKey);
        }

        internal override float BoxWidth { get { return TextWidth(text, 32); } }
        internal override float BoxHeight { get { return 32; } }
        internal override string Label { get { return text; } }
    }

    public class GuiCheckbox : GuiWidget
    {
        readonly string label;
        bool isChecked;

        public GuiCheckbox(string label, Vector3D position, GuiWidget parent, float pitch)
            : base(position, parent)
        {
            this.label = label ?? "";
        }

        public event Action<GuiCheckbox> OnCheckedChanged;
        public bool ValueChangeable { get; set; } = true;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (OnCheckedChanged != null) OnCheckedChanged(this);
            }
        }

        internal override float BoxWidth { get { return TextWidth(Label, 24); } }
        internal override float BoxHeight { get { return 24; } }
        internal override bool IsClickable { get { return true; } }
        internal override string Label { get { return (isChecked ? "[x] " : "[ ] ") + label; } }

        internal override void Click(Vector2D at)
        {
            if (ValueChangeable) IsChecked = !IsChecked;
        }
    }

    /// <summary>A slider over min..max; valueNames: null (numbers), string[] (one name per value) or int (an offset added to the shown number).</summary>
    public class GuiSliderHorizontal : GuiWidget
    {
        readonly string label;
        readonly int min, max;
        readonly object valueNames;
        readonly float length;
        int value;

        public GuiSliderHorizontal(string label, int min, int max, object valueNames, Vector3D position, float width, GuiWidget parent, float pitch)
            : base(position, parent)
        {
            this.label = label ?? "";
            this.min = min;
            this.max = Math.Max(min, max);
            this.valueNames = valueNames;
            length = width;
            value = min;
        }

        public event Action<GuiSliderHorizontal> OnValueChanged;
        public bool CanSnapLeftAndRight { get; set; } = true;
        public float TimeValueHasNotBeenChanged { get; private set; }
        public float AbsoluteValue { get { return value; } }

        public int Value
        {
            get { return value; }
            set
            {
                int v = Math.Max(min, Math.Min(max, value));
                if (v == this.value) return;
                this.value = v;
                TimeValueHasNotBeenChanged = 0;
                if (OnValueChanged != null) OnValueChanged(this);
            }
        }

        public override void Update(float deltaTime, float realDeltaTime) { TimeValueHasNotBeenChanged += realDeltaTime; }

        internal override float BoxWidth { get { return length; } }
        internal override float BoxHeight { get { return 24; } }
        internal override bool IsClickable { get { return true; } }
        internal override string Label { get { return label + ": " + ValueText(valueNames, value, min); } }

        internal override void Click(Vector2D at)
        {
            Value = SliderValueAt(at.X - TopLeft.X, length, min, max);
        }

        internal static int SliderValueAt(float along, float length, int min, int max)
        {
            float t = length > 0 ? Math.Max(0, Math.Min(1, along / length)) : 0;
            return min + (int)Math.Round(t * (max - min));
        }

        internal static string ValueText(object valueNames, int value, int min)
        {
            var names = valueNames as string[];
            if (names != null && value - min >= 0 && value - min < names.Length) return names[value - min];
            if (valueNames is int) return (value + (int)valueNames).ToString();
            return value.ToString();
        }
    }

    public class GuiSliderVertical : GuiWidget
    {
        readonly string label;
        readonly int min, max;
        readonly string[] valueNames;
        readonly float length;
        int value;

        public GuiSliderVertical(string label, int min, int max, string[] valueNames, Vector3D position, float height, GuiWidget parent, float pitch)
            : base(position, parent)
        {
            this.label = label ?? "";
            this.min = min;
            this.max = Math.Max(min, max);
            this.valueNames = valueNames;
            length = height;
            value = min;
        }

        public event Action<GuiSliderVertical> OnValueChanged;

        public int Value
        {
            get { return value; }
            set
            {
                int v = Math.Max(min, Math.Min(max, value));
                if (v == this.value) return;
                this.value = v;
                if (OnValueChanged != null) OnValueChanged(this);
            }
        }

        internal override float BoxWidth { get { return 24; } }
        internal override float BoxHeight { get { return length; } }
        internal override bool IsClickable { get { return true; } }
        internal override string Label { get { return label + ": " + GuiSliderHorizontal.ValueText(valueNames, value, min); } }

        internal override void Click(Vector2D at)
        {
            Value = GuiSliderHorizontal.SliderValueAt(at.Y - TopLeft.Y, length, min, max);
        }
    }

    public class GuiTextfield : GuiWidget
    {
        readonly string label;
        readonly float width;
        readonly int maxLength;
        string text = "";

        public GuiTextfield(string label, Vector3D position, float width, int maxLength, GuiWidget parent, float pitch)
            : base(position, parent)
        {
            this.label = label ?? "";
            this.width = width;
            this.maxLength = maxLength;
        }

        public event Action<GuiTextfield> OnValueChanged;
        public bool IsSteamDaisyWheelVisible { get { return false; } }

        public string Text
        {
            get { return text; }
            set
            {
                string t = value ?? "";
                if (maxLength > 0 && t.Length > maxLength) t = t.Substring(0, maxLength);
                if (t == text) return;
                text = t;
                if (OnValueChanged != null) OnValueChanged(this);
            }
        }

        internal void Type(string typed) { Text = text + typed; }
        internal void Erase() { if (text.Length > 0) Text = text.Substring(0, text.Length - 1); }

        internal override float BoxWidth { get { return width; } }
        internal override float BoxHeight { get { return 24; } }
        internal override bool IsClickable { get { return true; } }
        internal override string Label { get { return label + ": [" + text + "]" + (ReferenceEquals(GuiManager.FocusedWidget, this) ? " (focused)" : ""); } }
    }

    /// <summary>Shows an action and the input bound to it (read from the current profile at first).</summary>
    public class GuiKeyBindingField : GuiWidget
    {
        readonly float width;

        public GuiKeyBindingField(string translationKey, Vector3D position, float width, GuiWidget parent, float pitch, KeyOrButton original)
            : base(position, parent)
        {
            TranslationKey = translationKey;
            this.width = width;
            OriginalKey = original;
            BindedKey = InputManager.GetBinding(original);
        }

        public event Action<GuiKeyBindingField> OnClicked;
        public string TranslationKey { get; private set; }
        public KeyOrButton OriginalKey { get; private set; }
        public KeyOrButton BindedKey { get; set; }

        internal override float BoxWidth { get { return width; } }
        internal override float BoxHeight { get { return 24; } }
        internal override bool IsClickable { get { return true; } }
        internal override string Label { get { return TranslationManager.Get(TranslationKey) + ": " + InputManager.InputName(BindedKey ?? new KeyOrButton(), false); } }

        internal override void Click(Vector2D at)
        {
            if (OnClicked != null) OnClicked(this);
        }
    }

    /// <summary>A box in the middle of the screen with a title, a text and an OK button.</summary>
    public class GuiMessagebox : GuiWidget
    {
        internal readonly string title, text;
        readonly Action onOk;
        internal readonly GuiButton okButton;

        public GuiMessagebox(string titleKey, string textKey) : this(titleKey, textKey, null, null) { }
        public GuiMessagebox(string titleKey, string textKey, GuiWidget parent) : this(titleKey, textKey, null, parent) { }

        public GuiMessagebox(string titleKey, string textKey, Action onOk, GuiWidget parent)
            : base(GuiManager.ScreenCentre(), parent)
        {
            title = TranslationManager.Get(titleKey);
            text = TranslationManager.Get(textKey);
            this.onOk = onOk;
            okButton = new GuiButtonCenteredText(TranslationManager.Get("ok"), new Vector3D(0, 40, 0), this);
            okButton.OnClicked += b => Answer();
        }

        void Answer()
        {
            Remove();
            if (onOk != null) onOk();
        }

        public override void Remove() { okButton.Remove(); base.Remove(); }

        internal override bool IsModal { get { return true; } }
        internal override GuiWidget DefaultChild() { return okButton; }

        internal override void HandleKeys()
        {
            if (InputDevices.JustPressed(new KeyOrButton(Key.Enter)) || InputDevices.JustPressed(new KeyOrButton(Key.Escape))) Answer();
        }

        internal override void Draw() { BoxDraw(this, title, text); }

        internal static void BoxDraw(GuiWidget box, string title, string text)
        {
            Screen.DrawGuiText(title, new Vector2D(box.Position.X, box.Position.Y - 60));
            Screen.DrawGuiText(text, new Vector2D(box.Position.X, box.Position.Y - 20));
        }
    }

    /// <summary>A box with a title, a text and yes/no buttons; the answer goes to the callback.</summary>
    public class GuiQuestionbox : GuiWidget
    {
        internal readonly string title, text;
        readonly Action<bool> onAnswer;
        readonly GuiButton yesButton, noButton;

        public GuiQuestionbox(string titleKey, string textKey, Action<bool> onAnswer) : this(true, titleKey, textKey, onAnswer, null) { }
        public GuiQuestionbox(string titleKey, string textKey, Action<bool> onAnswer, GuiWidget parent) : this(true, titleKey, textKey, onAnswer, parent) { }
        public GuiQuestionbox(bool translate, string title, string text, Action<bool> onAnswer) : this(translate, title, text, onAnswer, null) { }

        GuiQuestionbox(bool translate, string title, string text, Action<bool> onAnswer, GuiWidget parent)
            : base(GuiManager.ScreenCentre(), parent)
        {
            this.title = translate ? TranslationManager.Get(title) : title;
            this.text = translate ? TranslationManager.Get(text) : text;
            this.onAnswer = onAnswer;
            yesButton = new GuiButtonCenteredText(TranslationManager.Get("yes"), new Vector3D(-80, 40, 0), this);
            noButton = new GuiButtonCenteredText(TranslationManager.Get("no"), new Vector3D(80, 40, 0), this);
            yesButton.OnClicked += b => Answer(true);
            noButton.OnClicked += b => Answer(false);
        }

        internal void Answer(bool yes)
        {
            Remove();
            if (onAnswer != null) onAnswer(yes);
        }

        public override void Remove() { yesButton.Remove(); noButton.Remove(); base.Remove(); }

        internal override bool IsModal { get { return true; } }
        internal override GuiWidget DefaultChild() { return yesButton; }

        internal override void HandleKeys()
        {
            if (InputDevices.JustPressed(new KeyOrButton(Key.Enter))) Answer(true);
            else if (InputDevices.JustPressed(new KeyOrButton(Key.Escape))) Answer(false);
        }

        internal override void Draw() { GuiMessagebox.BoxDraw(this, title, text); }
    }

    /// <summary>A question box that gives up after some seconds (counting down in its text) and calls onTimeout.</summary>
    public class GuiQuestionboxTimed : GuiQuestionbox
    {
        readonly Action onTimeout;
        float secondsLeft;

        public GuiQuestionboxTimed(string titleKey, string textKey, Action<bool> onAnswer, Action onTimeout, float seconds, GuiWidget parent)
            : base(titleKey, textKey, onAnswer, parent)
        {
            this.onTimeout = onTimeout;
            secondsLeft = seconds;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            secondsLeft -= realDeltaTime;
            if (secondsLeft > 0) return;
            Remove();
            if (onTimeout != null) onTimeout();
        }

        internal override void Draw()
        {
            GuiMessagebox.BoxDraw(this, title, text + " (" + Math.Ceiling(secondsLeft) + ")");
        }
    }

    /// <summary>Waits for the next key or mouse button going down and reports it as the new binding.</summary>
    public class GuiKeyBindingbox : GuiWidget
    {
        readonly string title, field;
        readonly KeyOrButton original;

        public GuiKeyBindingbox(string titleKey, string fieldKey, KeyOrButton original, GuiWidget parent)
            : base(GuiManager.ScreenCentre(), parent)
        {
            title = TranslationManager.Get(titleKey);
            field = TranslationManager.Get(fieldKey);
            this.original = original;
        }

        public event Action<KeyOrButton, KeyOrButton> OnKeyBindingChanged;

        internal override bool IsModal { get { return true; } }

        internal override void HandleKeys()
        {
            foreach (KeyOrButton b in InputDevices.down)
            {
                if (b.kind != KeyOrButton.Kind.Key && b.kind != KeyOrButton.Kind.Mouse) continue;
                if (!InputDevices.JustPressed(b)) continue;
                Remove();
                if (OnKeyBindingChanged != null) OnKeyBindingChanged(original, b);
                return;
            }
        }

        internal override void Draw() { GuiMessagebox.BoxDraw(this, title, field); }
    }

    public class Magnet
    {
        public Vector2D SnapPosition { get; set; }
        public Vector2D AttractorPositionEnter { get; set; }
        public float Strength { get; set; } = 1f;
    }

    /// <summary>Gamepad cursor snapping. Keeps the magnets its updater adds; snaps only when asked to.</summary>
    public class MagnetHelper
    {
        public static MagnetHelper Current { get; private set; }

        readonly Action updater;
        readonly List<Magnet> magnets = new List<Magnet>();
        Magnet defaultMagnet;

        public MagnetHelper(Action updater, bool rebuildOnActivate, bool isUnsnappingAllowed)
        {
            this.updater = updater;
            IsUnsnappingAllowed = isUnsnappingAllowed;
        }

        public Magnet snappedMagnet;
        public bool stuck { get { return snappedMagnet != null; } }
        public bool IsUnsnappingAllowed { get; set; }
        public bool StrictlyStraigthAngles { get; set; } = true;
        public float MaxSnapDistance { get; set; } = 300f;

        public void Activate(int playerIndex) { Current = this; }

        public void SetDefault(Magnet magnet) { defaultMagnet = magnet; }

        public void RebuildList()
        {
            Current = this;
            magnets.Clear();
            if (updater != null) updater();
        }

        public void AddMagnetTo(Magnet magnet, Vector2D attractorPositionEnter, Vector2D attractorPositionExit, Vector2D snapPosition,
                                float strength, object owner, bool enabled)
        {
            if (magnet == null || !enabled) return;
            magnet.AttractorPositionEnter = attractorPositionEnter;
            magnet.SnapPosition = snapPosition;
            magnet.Strength = strength;
            if (!magnets.Contains(magnet)) magnets.Add(magnet);
        }

        public Vector2D SnapToMagnet(int index)
        {
            RebuildList();
            if (index < 0 || index >= magnets.Count) return InputDevices.mouse;
            return SnapTo(magnets[index]);
        }

        public Vector2D SnapToMagnet(Magnet magnet)
        {
            RebuildList();
            return magnet == null ? InputDevices.mouse : SnapTo(magnet);
        }

        Vector2D SnapTo(Magnet magnet)
        {
            snappedMagnet = magnet;
            return magnet.SnapPosition;
        }

        public void ResetCursorPosition() { snappedMagnet = null; }
    }
}
