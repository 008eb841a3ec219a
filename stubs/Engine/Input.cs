// Engine stand-in (not the real engine): Input. Plain; it holds only what the game calls.
// Input devices, key bindings, the window with its run loop, and the text screen printout.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using AdvanceMath;

namespace TE
{
    public enum Key
    {
        None = 0, Unknown = None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Zero, One, Two, Three, Four, Five, Six, Seven, Eight, Nine, NUM2 = Two,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Space, Enter, Escape, KeyboardEscape = Escape, Backspace, Tab,
        Left, Right, Up, Down,
        LeftCtrl, LeftShift, LeftAlt,
        Circumflex, Backslash, Multiply,
    }

    public enum MouseButton { None = 0, Left, Right, Middle }

    public enum GamepadButton { None = 0, Start, LeftShoulder, RightShoulder, LeftTrigger, DPadUp, DPadDown, DPadLeft, DPadRight }

    public enum KeyOrButtonState { Released = 0, JustPressed, Pressed, JustReleased }

    public enum GamepadScheme { x360 = 0, ps3 }

    public enum PlayerIndex { Player1 = 0 }

    /// <summary>A key, mouse button or gamepad button (or nothing); compared by value.</summary>
    public class KeyOrButton
    {
        internal enum Kind { None, Key, Mouse, Gamepad }
        internal readonly Kind kind;
        public int Value { get; private set; }

        public KeyOrButton() { }
        public KeyOrButton(Key key) { kind = Kind.Key; Value = (int)key; }
        public KeyOrButton(MouseButton button) { kind = Kind.Mouse; Value = (int)button; }
        public KeyOrButton(GamepadButton button) { kind = Kind.Gamepad; Value = (int)button; }

        public bool IsAssigned { get { return kind != Kind.None; } }
        public bool IsKey { get { return kind == Kind.Key; } }

        public static explicit operator KeyOrButton(Key key) { return new KeyOrButton(key); }

        public override bool Equals(object obj)
        {
            var o = obj as KeyOrButton;
            return o != null && o.kind == kind && o.Value == Value;
        }

        public override int GetHashCode() { return ((int)kind << 16) ^ Value; }

        /// <summary>"Key.W", "Mouse.Left", "Pad.Start" or "None"; Parse reads it back (profiles store it).</summary>
        public override string ToString()
        {
            switch (kind)
            {
                case Kind.Key: return "Key." + KeyName((Key)Value);
                case Kind.Mouse: return "Mouse." + (MouseButton)Value;
                case Kind.Gamepad: return "Pad." + (GamepadButton)Value;
                default: return "None";
            }
        }

        /// <summary>One name per key where the enum has synonyms.</summary>
        internal static string KeyName(Key key)
        {
            switch (key)
            {
                case Key.None: return "None";
                case Key.Escape: return "Escape";
                case Key.Two: return "Two";
                default: return key.ToString();
            }
        }

        internal static KeyOrButton Parse(string s)
        {
            s = (s ?? "").Trim();
            int dot = s.IndexOf('.');
            if (dot > 0)
            {
                string kindName = s.Substring(0, dot), name = s.Substring(dot + 1);
                Key k; MouseButton m; GamepadButton g;
                if (kindName == "Key" && Enum.TryParse(name, true, out k)) return new KeyOrButton(k);
                if (kindName == "Mouse" && Enum.TryParse(name, true, out m)) return new KeyOrButton(m);
                if (kindName == "Pad" && Enum.TryParse(name, true, out g)) return new KeyOrButton(g);
            }
            return new KeyOrButton();
        }
    }

    /// <summary>
    /// Held keys/buttons and the pointer, filled from one stdin line per frame (see DisplayWindow.Run).
    /// </summary>
    internal static class InputDevices
    {
        internal static HashSet<KeyOrButton> down = new HashSet<KeyOrButton>(), wasDown = new HashSet<KeyOrButton>();
        internal static Vector2D mouse, prevMouse;
        internal static float wheel;
        internal static string typedText;
        internal static long frame;
        static bool mouseSet;

        internal static bool IsDown(KeyOrButton b) { return b.IsAssigned && down.Contains(b); }
        internal static bool WasDown(KeyOrButton b) { return b.IsAssigned && wasDown.Contains(b); }
        internal static bool JustPressed(KeyOrButton b) { return IsDown(b) && !WasDown(b); }
        internal static bool JustReleased(KeyOrButton b) { return !IsDown(b) && WasDown(b); }

        internal static void SetMousePixel(Vector2D p)
        {
            mouse = p;
            mouseSet = true;
        }

        static readonly Dictionary<string, KeyOrButton> aliases = new Dictionary<string, KeyOrButton>(StringComparer.OrdinalIgnoreCase)
        {
            { "MouseLeft", new KeyOrButton(MouseButton.Left) }, { "MouseRight", new KeyOrButton(MouseButton.Right) },
            { "MouseMiddle", new KeyOrButton(MouseButton.Middle) },
            { "Esc", new KeyOrButton(Key.Escape) }, { "Return", new KeyOrButton(Key.Enter) }, { "Ctrl", new KeyOrButton(Key.LeftCtrl) },
            { "Shift", new KeyOrButton(Key.LeftShift) }, { "Alt", new KeyOrButton(Key.LeftAlt) },
            { "0", new KeyOrButton(Key.Zero) }, { "1", new KeyOrButton(Key.One) }, { "2", new KeyOrButton(Key.Two) },
            { "3", new KeyOrButton(Key.Three) }, { "4", new KeyOrButton(Key.Four) }, { "5", new KeyOrButton(Key.Five) },
            { "6", new KeyOrButton(Key.Six) }, { "7", new KeyOrButton(Key.Seven) }, { "8", new KeyOrButton(Key.Eight) },
            { "9", new KeyOrButton(Key.Nine) },
        };

        /// <summary>
        /// One frame of input. Tokens (space separated): key names (Key enum, any case, e.g. `W`, `Enter`,
        /// `Escape`, `F12`, `1`), mouse buttons `MouseLeft` / `MouseRight` / `MouseMiddle`, gamepad buttons
        /// `Pad` + GamepadButton name (e.g. `PadStart`); `mouse X Y` moves the pointer to window pixel X,Y;
        /// `wheel N` turns the wheel; `gamepad on|off` plugs a pad in or out; `text ABC` (rest of the
        /// line) types into the focused text field. Everything named is held during this frame only.
        /// </summary>
        internal static void BeginFrame(string line)
        {
            frame++;
            var tmp = wasDown; wasDown = down; down = tmp;
            down.Clear();
            if (!mouseSet) { mouse = Globals.window.Size * 0.5f; mouseSet = true; }
            prevMouse = mouse;
            wheel = 0;
            typedText = null;

            line = line.TrimEnd('\r');
            string[] tokens = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                string t = tokens[i];
                float x, y;
                if (t.Equals("mouse", StringComparison.OrdinalIgnoreCase) && i + 2 < tokens.Length
                    && float.TryParse(tokens[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && float.TryParse(tokens[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    mouse = new Vector2D(x, y);
                    i += 2;
                }
                else if (t.Equals("wheel", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Length
                    && float.TryParse(tokens[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                {
                    wheel += x;
                    i++;
                }
                else if (t.Equals("gamepad", StringComparison.OrdinalIgnoreCase) && i + 1 < tokens.Length)
                {
                    GamepadInputManager.connected = tokens[i + 1].Equals("on", StringComparison.OrdinalIgnoreCase);
                    i++;
                }
                else if (t.Equals("text", StringComparison.OrdinalIgnoreCase))
                {
                    int at = line.IndexOf(t, StringComparison.Ordinal) + t.Length;
                    typedText = at < line.Length ? line.Substring(at + 1) : "";
                    break;
                }
                else
                {
                    KeyOrButton b = NameToInput(t);
                    if (b != null) down.Add(b);
                    else Console.Error.WriteLine("[input] unknown input name '" + t + "'");
                }
            }
        }

        static KeyOrButton NameToInput(string name)
        {
            KeyOrButton b;
            if (aliases.TryGetValue(name, out b)) return b;
            Key k; GamepadButton g;
            if (name.StartsWith("Pad", StringComparison.OrdinalIgnoreCase) && name.Length > 3
                && Enum.TryParse(name.Substring(3), true, out g) && Enum.IsDefined(typeof(GamepadButton), g))
                return new KeyOrButton(g);
            if (!char.IsDigit(name[0]) && Enum.TryParse(name, true, out k) && Enum.IsDefined(typeof(Key), k))
                return new KeyOrButton(k);
            return null;
        }
    }

    public interface IInputStream
    {
        KeyboardState KeyboardState { get; }
        MouseState MouseState { get; }
        GamepadSettings GamepadSettings { get; }
        GamepadRumbler GamepadRumbler { get; }
        GamepadStateCombined GamepadStateCombined { get; }
        bool MousePriority { get; }
        void UpdateMousePos();
        void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position);
    }

    internal class InputStream : IInputStream
    {
        public KeyboardState KeyboardState { get; private set; }
        public MouseState MouseState { get; private set; }
        public GamepadSettings GamepadSettings { get; private set; }
        public GamepadRumbler GamepadRumbler { get; private set; }
        public GamepadStateCombined GamepadStateCombined { get; private set; }
        public bool MousePriority { get { return !GamepadInputManager.IsAnyGamepadConnected; } }

        /// <summary>bound = the profile's key bindings apply (game input); the menu input reads the devices as they are.</summary>
        internal InputStream(bool bound)
        {
            KeyboardState = new KeyboardState(bound);
            MouseState = new MouseState(bound);
            GamepadSettings = new GamepadSettings();
            GamepadRumbler = new GamepadRumbler();
            GamepadStateCombined = new GamepadStateCombined();
        }

        public void UpdateMousePos() { }

        public void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position)
        {
            InputManager.Core.SetMousePositionOnNormalizedViewportCoordinates(position);
        }
    }

    public class KeyboardState
    {
        readonly bool bound;
        internal KeyboardState(bool bound) { this.bound = bound; }

        KeyOrButton Physical(Key key) { return bound ? InputManager.GetBinding(new KeyOrButton(key)) : new KeyOrButton(key); }

        public bool IsDown(Key key) { return InputDevices.IsDown(Physical(key)); }
        public bool IsJustPressed(Key key) { return InputDevices.JustPressed(Physical(key)); }
        public bool IsJustReleased(Key key) { return InputDevices.JustReleased(Physical(key)); }
    }

    public class MouseState
    {
        readonly bool bound;
        internal MouseState(bool bound) { this.bound = bound; }

        KeyOrButton Physical(MouseButton b) { return bound ? InputManager.GetBinding(new KeyOrButton(b)) : new KeyOrButton(b); }

        public bool IsDown(MouseButton button) { return InputDevices.IsDown(Physical(button)); }
        public bool IsJustPressed(MouseButton button) { return InputDevices.JustPressed(Physical(button)); }
        public bool IsJustReleased(MouseButton button) { return InputDevices.JustReleased(Physical(button)); }

        /// <summary>Pointer in window pixels.</summary>
        public Vector2D Position { get { return InputDevices.mouse; } }
        public Vector2D PositionDelta { get { return InputDevices.mouse - InputDevices.prevMouse; } }
        public float WheelDelta { get { return InputDevices.wheel; } }
        /// <summary>The pointer on the world plane z = 0, seen through GraphicsManager.Camera.</summary>
        public Vector2D WorldPosition { get { return InputHelper.WindowToWorld(InputDevices.mouse); } }
    }

    public class GamepadSettings
    {
        public bool UseBothThumbsticksForMouse { get; set; }
        public bool FlipThumbsticks { get; set; }
        public bool UseMenuBindings { get; set; }
        public bool DisableDPadBindings { get; set; }
        public bool UseDpadForMouse { get; set; }
        public float CursorSpeedMultiplier { get; set; } = 1f;
    }

    public class GamepadStick
    {
        public Vector2D Position { get { return new Vector2D(0, 0); } }
        public bool StickJustMoved { get { return false; } }
    }

    /// <summary>The connected pads as one; only buttons named on stdin (Pad...) are ever pressed, sticks rest.</summary>
    public class GamepadStateCombined
    {
        public GamepadStick StickLeft { get; } = new GamepadStick();
        public GamepadStick StickRight { get; } = new GamepadStick();
        public bool CursorJustMoved { get { return false; } }

        public KeyOrButtonState GetButtonState(GamepadButton button)
        {
            if (!GamepadInputManager.IsAnyGamepadConnected) return KeyOrButtonState.Released;
            var b = new KeyOrButton(button);
            bool now = InputDevices.IsDown(b), before = InputDevices.WasDown(b);
            if (now) return before ? KeyOrButtonState.Pressed : KeyOrButtonState.JustPressed;
            return before ? KeyOrButtonState.JustReleased : KeyOrButtonState.Released;
        }
    }

    public class GamepadRumble
    {
        internal float power, timeLeft;
        readonly float duration;
        readonly bool fade;

        public GamepadRumble(float power, float duration, bool fade = false, bool endless = false)
        {
            this.power = power;
            this.duration = duration;
            this.fade = fade;
            timeLeft = endless || duration <= 0 ? float.PositiveInfinity : duration; // no duration: lasts until removed
        }

        public void SetPower(float power) { this.power = power; }

        public void Register() { InputManager.GetInput(0).GamepadRumbler.AddRumble(this); }

        internal float CurrentPower { get { return fade && duration > 0 ? power * Math.Max(0, timeLeft / duration) : power; } }
    }

    /// <summary>Sums the registered rumbles; there is no motor to drive.</summary>
    public class GamepadRumbler
    {
        readonly List<GamepadRumble> rumbles = new List<GamepadRumble>();
        public float BaseRumble { get; set; }

        public void AddRumble(GamepadRumble rumble) { if (!rumbles.Contains(rumble)) rumbles.Add(rumble); }
        public void RemoveRumble(GamepadRumble rumble) { rumbles.Remove(rumble); }
        public void Reset() { rumbles.Clear(); BaseRumble = 0; }

        public void Update(float deltaTime)
        {
            foreach (var r in rumbles) r.timeLeft -= deltaTime;
            rumbles.RemoveAll(r => r.timeLeft <= 0);
        }

        internal float Power
        {
            get { float p = BaseRumble; foreach (var r in rumbles) p += r.CurrentPower; return Math.Min(1, p); }
        }
    }

    public static class GamepadInputManager
    {
        /// <summary>No pad is connected unless stdin says `gamepad on`.</summary>
        internal static bool connected;
        public static bool IsAnyGamepadConnected { get { return connected && PrivateConfig.GamePadEnabled; } }
        public static bool IsAnyGamepadConnectedEvenIfGamepadsAreDisabled { get { return connected; } }
    }

    public class InputManager
    {
        public static InputManager Core { get; } = new InputManager();
        static readonly InputStream gameInput = new InputStream(true), menuInput = new InputStream(false);

        public bool IsCursorVisible { get; set; } = true;

        public void SetMousePositionOnNormalizedViewportCoordinates(Vector2D position)
        {
            Vector2D size = Globals.window.Size;
            InputDevices.SetMousePixel(new Vector2D(position.X * size.X, position.Y * size.Y));
        }

        /// <summary>Game input: the current profile's key bindings apply.</summary>
        public static IInputStream GetInput(int playerIndex) { return gameInput; }

        /// <summary>Menu input: keys and buttons as they are.</summary>
        public static IInputStream GetMenuInput() { return menuInput; }

        public static event Action OnInputBindingsChanged_event;

        /// <summary>Bindings are read from the current profile on every query; this tells the listeners.</summary>
        public static void OnInputBindingsChanged()
        {
            if (OnInputBindingsChanged_event != null) OnInputBindingsChanged_event();
        }

        /// <summary>The input bound in the current profile to the action whose default is `original`.</summary>
        internal static KeyOrButton GetBinding(KeyOrButton original)
        {
            Profile p = ProfileManager.CurrentProfile;
            if (p == null || !original.IsAssigned) return original;
            KeyOrButton bound = null;
            if (original.IsKey)
            {
                switch ((Key)original.Value)
                {
                    case Key.W: bound = p.KeyW; break;
                    case Key.A: bound = p.KeyA; break;
                    case Key.S: bound = p.KeyS; break;
                    case Key.D: bound = p.KeyD; break;
                    case Key.E: bound = p.KeyE; break;
                    case Key.Q: bound = p.KeyQ; break;
                    case Key.F: bound = p.KeyF; break;
                    case Key.Space: bound = p.KeySpace; break;
                    case Key.Escape: bound = p.KeyEsc; break;
                }
            }
            else if (original.kind == KeyOrButton.Kind.Mouse)
            {
                if (original.Value == (int)MouseButton.Left) bound = p.MouseLeft;
                else if (original.Value == (int)MouseButton.Right) bound = p.MouseRight;
            }
            return bound ?? original;
        }

        public static string ConvertInputToString(Key key) { return InputName(new KeyOrButton(key), false); }
        public static string ConvertBindedInputToString(KeyOrButton input) { return InputName(GetBinding(input), false); }
        public static string ConvertBindedInputToString(Key key) { return ConvertBindedInputToString(new KeyOrButton(key)); }
        public static string ConvertBindedInputToStringShort(Key key) { return InputName(GetBinding(new KeyOrButton(key)), true); }

        internal static string InputName(KeyOrButton input, bool shortName)
        {
            switch (input.kind)
            {
                case KeyOrButton.Kind.Key:
                    switch ((Key)input.Value)
                    {
                        case Key.Zero: case Key.One: case Key.Two: case Key.Three: case Key.Four:
                        case Key.Five: case Key.Six: case Key.Seven: case Key.Eight: case Key.Nine:
                            return (input.Value - (int)Key.Zero).ToString(CultureInfo.InvariantCulture);
                        case Key.Escape: return shortName ? "Esc" : "Escape";
                        case Key.LeftCtrl: return "Ctrl";
                        case Key.LeftShift: return "Shift";
                        case Key.LeftAlt: return "Alt";
                        case Key.Circumflex: return "^";
                        case Key.Backslash: return "\\";
                        case Key.Multiply: return "*";
                        default: return KeyOrButton.KeyName((Key)input.Value);
                    }
                case KeyOrButton.Kind.Mouse:
                    switch ((MouseButton)input.Value)
                    {
                        case MouseButton.Left: return shortName ? "LMB" : "Left mouse button";
                        case MouseButton.Right: return shortName ? "RMB" : "Right mouse button";
                        case MouseButton.Middle: return shortName ? "MMB" : "Middle mouse button";
                        default: return "-";
                    }
                case KeyOrButton.Kind.Gamepad:
                    return ((GamepadButton)input.Value).ToString();
                default:
                    return "-";
            }
        }
    }

    public static class InputHelper
    {
        public static Vector2D MousePosInWindowCoordinatesToRelativeWindowCoordinates(Vector2i position)
        {
            Vector2D size = Globals.window.Size;
            return new Vector2D(position.X / size.X, position.Y / size.Y);
        }

        /// <summary>
        /// Window pixel to the world plane at depth z through GraphicsManager.Camera: the camera looks along
        /// +z with a 90 degree horizontal field of view (half the window width spans the distance to the
        /// plane), world y grows downwards like window y, and the view is rolled by Camera.Angle.Z degrees.
        /// (The mouse's WorldPosition and the GUI clicks use it; Camera.MouseToWorldPoint may too.)
        /// </summary>
        internal static Vector2D WindowToWorld(Vector2D pixel, float z = 0f)
        {
            Vector2D size = Globals.window.Size;
            Vector3D camPos = GraphicsManager.Camera.Position;
            float zoom = (z - camPos.Z) / (size.X * 0.5f);
            if (zoom <= 0) zoom = 1;
            float ox = (pixel.X - size.X * 0.5f) * zoom, oy = (pixel.Y - size.Y * 0.5f) * zoom;
            double a = -GraphicsManager.Camera.Angle.Z * Math.PI / 180.0;
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Vector2D(camPos.X + ox * c - oy * s, camPos.Y + ox * s + oy * c);
        }
    }

    public interface IDisplayWindow
    {
        void Run();
        void Minimize();
        Vector2D ProjectionSize { get; }
        float ProjectionWidth { get; }
        int Width { get; }
        Vector2D ViewportAspectratio { get; }
        float RenderTime { get; }
        float AverageFps { get; }
        bool IsMouseInWindow { get; }
        void GoFullscreenWithSetRes(int width, int height, int bitsPerPixel, float refreshRate);
        void GoWindowed(int width, int height, int x, int y);
    }

    /// <summary>
    /// The window stand-in: nothing is shown. Run() is the main loop, 60 frames per second with a fixed
    /// deltaTime of 1/60 s; each frame takes one line of standard input as that frame's input
    /// (StdinReader, InputDevices.BeginFrame). It ends on ExitHelper.Exit() or when standard input ends
    /// (the window being closed).
    /// </summary>
    internal class DisplayWindow : IDisplayWindow
    {
        internal const float FrameTime = 1f / 60f;
        internal string title = "";
        internal int width = 1280, height = 720;
        internal bool fullscreen, minimized;
        internal float refreshRate = -1;
        Vector2D projectionSize = new Vector2D(1280, 720);
        float renderTime, averageFps = 60;

        internal Vector2D Size { get { return new Vector2D(width, height); } }

        public Vector2D ProjectionSize { get { return projectionSize; } internal set { projectionSize = value; } }
        public float ProjectionWidth { get { return projectionSize.X; } }
        public int Width { get { return width; } }
        public Vector2D ViewportAspectratio { get { return new Vector2D(width, height); } }
        public float RenderTime { get { return renderTime; } }
        public float AverageFps { get { return averageFps; } }

        public bool IsMouseInWindow
        {
            get
            {
                Vector2D m = InputDevices.mouse;
                return m.X >= 0 && m.Y >= 0 && m.X < width && m.Y < height;
            }
        }

        public void Minimize() { minimized = true; }

        public void GoFullscreenWithSetRes(int width, int height, int bitsPerPixel, float refreshRate)
        {
            SetMode(width, height, true, refreshRate);
        }

        public void GoWindowed(int width, int height, int x, int y)
        {
            SetMode(width, height, false, -1);
        }

        void SetMode(int w, int h, bool full, float rate)
        {
            width = w > 0 ? w : width;
            height = h > 0 ? h : height;
            fullscreen = full;
            refreshRate = rate;
            minimized = false;
            Log.Write("Display mode: " + width + "x" + height + (full ? " fullscreen" : " windowed"));
        }

        public void Run()
        {
            StdinReader.Start();
            StdinReader.WaitForFirst(0.5);
            var clock = Stopwatch.StartNew();
            double lastStart = 0;
            while (!ExitHelper.Exiting)
            {
                string line = StdinReader.Next();
                if (line == null)
                {
                    Log.Write("Standard input ended: the window is closed.");
                    break;
                }
                double start = clock.Elapsed.TotalSeconds;

                Frame(line);

                double now = clock.Elapsed.TotalSeconds;
                renderTime = (float)((now - start) * 1000.0);
                double wait = FrameTime - (now - start);
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = clock.Elapsed.TotalSeconds;
                if (lastStart > 0 && now > lastStart)
                    averageFps = averageFps * 0.9f + (float)(1.0 / (now - lastStart)) * 0.1f;
                lastStart = now;
            }
        }

        /// <summary>One frame, with one line of input.</summary>
        internal void Frame(string line)
        {
            InputDevices.BeginFrame(line);
            if (InputDevices.JustPressed(new KeyOrButton(Key.F12)))
                DebugUtilities.CaptureScreenForReport();

            GameStateController.UpdateFrame(FrameTime);
            GuiManager.UpdateFrame(FrameTime);
            GuiManager.DrawFrame();
            Screen.EndFrame();
        }
    }

    /// <summary>
    /// Standard input, one line a frame. Piped input is read unbuffered, a line per frame, so a
    /// program started from the game (the bug reporter) reads the lines that follow. From a terminal
    /// it is read on its own thread, so frames go on at 60/s while nobody types: a frame takes the next
    /// line read or, when none is waiting, holds nothing. Next() gives null once input has ended and
    /// every line is used.
    /// </summary>
    internal static class StdinReader
    {
        static readonly Queue<string> lines = new Queue<string>();
        static bool started, ended;
        static System.IO.Stream piped;
        /// <summary>Where set (by a test that runs the game in its own process), the input lines are read from here.</summary>
        internal static System.IO.TextReader source;

        internal static void Start()
        {
            lock (lines)
            {
                if (started) return;
                started = true;
            }
            if (source != null) return;
            if (Console.IsInputRedirected)
            {
                piped = Console.OpenStandardInput(1);
                return;
            }
            var t = new System.Threading.Thread(() =>
            {
                string l;
                while ((l = Console.In.ReadLine()) != null)
                    lock (lines) { lines.Enqueue(l); System.Threading.Monitor.PulseAll(lines); }
                lock (lines) { ended = true; System.Threading.Monitor.PulseAll(lines); }
            });
            t.IsBackground = true;
            t.Start();
        }

        internal static void WaitForFirst(double seconds)
        {
            if (piped != null || source != null) return;
            lock (lines)
                if (lines.Count == 0 && !ended) System.Threading.Monitor.Wait(lines, TimeSpan.FromSeconds(seconds));
        }

        internal static string Next()
        {
            if (source != null) return source.ReadLine();
            if (piped != null)
            {
                var bytes = new List<byte>();
                int b;
                while ((b = piped.ReadByte()) != -1 && b != '\n') bytes.Add((byte)b);
                if (b == -1 && bytes.Count == 0) return null;
                return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
            }
            lock (lines)
            {
                if (lines.Count > 0) return lines.Dequeue();
                return ended ? null : "";
            }
        }
    }

    /// <summary>
    /// The text screen: everything drawn as text in a frame (TextManager strings, GUI widget labels) is
    /// collected, and printed to stdout when the frame's list differs from the last printed one:
    /// a line `[screen] --- frame N ---`, then one line per text `[screen] "text" @ (x, y)` (or
    /// `[screen] (no text)`), at the coordinates it was drawn at. GUI widgets give their click box
    /// centre in window pixels, so `mouse X Y` with the printed numbers points at them.
    /// </summary>
    internal static class Screen
    {
        static List<string> frame = new List<string>(), last = new List<string>();
        static long frameNumber;

        internal static void DrawText(string text, float x, float y)
        {
            frame.Add("[screen] \"" + Escape(text) + "\" @ ("
                + Math.Round(x).ToString(CultureInfo.InvariantCulture) + ", "
                + Math.Round(y).ToString(CultureInfo.InvariantCulture) + ")");
        }

        /// <summary>A text at a point of the GUI plane (z = 0), printed at its window pixel.</summary>
        internal static void DrawGuiText(string text, Vector2D at)
        {
            Vector2D rel = GraphicsManager.Camera.WorldPointToRelativeScreenCoordinates(at.ToVector3D()), size = Globals.window.Size;
            DrawText(text, (rel.X + 1) * 0.5f * size.X, (rel.Y + 1) * 0.5f * size.Y);
        }

        internal static void EndFrame()
        {
            frameNumber++;
            bool same = frame.Count == last.Count;
            for (int i = 0; same && i < frame.Count; i++) same = frame[i] == last[i];
            if (!same)
            {
                var sb = new StringBuilder();
                sb.Append("[screen] --- frame ").Append(frameNumber).Append(" ---\n");
                foreach (string s in frame) sb.Append(s).Append('\n');
                if (frame.Count == 0) sb.Append("[screen] (no text)\n");
                Console.Out.Write(sb.ToString());
                Console.Out.Flush();
            }
            var tmp = last; last = frame; frame = tmp;
            frame.Clear();
        }

        static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c == '\n') sb.Append("\\n");
                else if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (char.IsControl(c)) sb.Append("\\u").Append(((int)c).ToString("X4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public static class Globals
    {
        internal static readonly DisplayWindow window = new DisplayWindow();
        public static IDisplayWindow RenderWindow { get { return window; } }

        public static bool inEditor;
        public static bool editingInEditor;
        public static bool inMenu;
        public static IMorphableCamera morphableCamera;
        public static Type gameControllerType;
        public static bool FromCreditsToMainMenuHack;

        static float loadProgress;

        public static void InitSystemsNeededOnVeryVeryStartOfGame() { }

        /// <summary>Each switch (in any case) turns one PrivateConfig setting on; anything else is logged as unknown.</summary>
        public static void ParseCommandLineArgs(string[] args)
        {
            foreach (string arg in args ?? new string[0])
            {
                switch (arg.ToLowerInvariant())
                {
                    case "-debug": PrivateConfig.DebugModeEnabled = true; break;
                    case "-testdata": PrivateConfig.TestDataCollectionEnabled = true; break;
                    case "-festival": PrivateConfig.FestivalModeEnabled = true; break;
                    case "-nosteam": PrivateConfig.DisableSteam = true; break;
                    case "-debugrender": PrivateConfig.DebugRenderEnabled = true; break;
                    case "-debugaudio": PrivateConfig.DebugAudioModeEnabled = true; break;
                    case "-beta": PrivateConfig.IsBeta = true; break;
                    case "-mapteleport": PrivateConfig.Cheats.IsMapTeleportEnabled = true; break;
                    case "-fboscaled": PrivateConfig.FBOScaledFullscreen = true; break;
                    default: Log.Write("Unknown command line argument: " + arg); break;
                }
            }
        }

        public static void InitSystemsNeededOnVeryStartOfGame(string windowTitle, Vector2D projectionSize, int windowWidth, bool fullscreen)
        {
            window.title = windowTitle;
            window.ProjectionSize = projectionSize;
            window.width = windowWidth;
            window.height = (int)Math.Round(windowWidth * projectionSize.Y / projectionSize.X);
            window.fullscreen = fullscreen;
            // The window opens in the display mode saved in the common settings (the options menu's).
            CommonSettingsProfile saved = ProfileManager.CommonSettingsProfile;
            if (saved.IsFullscreen) window.GoFullscreenWithSetRes(saved.XResolution, saved.YResolution, 32, saved.ScreenRefreshRate);
            else if (saved.XResolution != window.width || saved.YResolution != window.height) window.GoWindowed(saved.XResolution, saved.YResolution, 0, 0);
            StdinReader.Start();
        }

        public static void InitSystems() { }

        /// <summary>Loads a quarter of the (placeholder) assets per call; above 1 means done.</summary>
        public static float LoadAssets()
        {
            loadProgress += 0.25f;
            return loadProgress;
        }
    }

    public static class ExitHelper
    {
        public static bool Exiting { get; private set; }
        public static void Exit() { Exiting = true; }
    }

    public static class WebBrowserOpener
    {
        /// <summary>Opens nothing; the address is logged.</summary>
        public static void Open(string url) { Log.Write("Web browser: " + url); }
    }
}
