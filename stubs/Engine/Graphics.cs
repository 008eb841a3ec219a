// Engine stand-in (not the real engine): Graphics. Plain; it holds only what the game calls.
// Nothing is rendered: textures, shader textures and fonts are blank placeholders made on request
// by name; text draw calls are recorded through Screen.DrawText; the camera maps window and world
// with the same projection as the mouse (InputHelper.WindowToWorld).
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public static class GraphicsManager
    {
        public static readonly RendererSettings Renderer = new RendererSettings();
        public static readonly RenderCore Core = new RenderCore();
        public static readonly CameraView Camera = new CameraView();
        // One plain pass per frame: the normal scene pass.
        public static RenderMode RenderingMode = RenderMode.Normal;
        public static long GPUTextureMemoryUsedBytes;
        public static long GPUVBOMemoryUsedBytes;

        static readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        static readonly Dictionary<string, ShaderTexture> shaderTextures = new Dictionary<string, ShaderTexture>();

        public static ITexture GetTexture(string name) { return GetTexture(name, false); }

        public static ITexture GetTexture(string name, bool isOptional)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Texture t;
            if (!textures.TryGetValue(name, out t)) textures[name] = t = new Texture(name, 64, 64);
            return t;
        }

        public static IShaderTexture GetShaderTexture(string name) { return GetShaderTexture(name, false); }

        public static IShaderTexture GetShaderTexture(string name, bool isOptional)
        {
            if (string.IsNullOrEmpty(name)) return null;
            ShaderTexture t;
            if (!shaderTextures.TryGetValue(name, out t)) shaderTextures[name] = t = new ShaderTexture(new Texture(name, 64, 64));
            return t;
        }

        public class RendererSettings
        {
            public ITexture SkyBoxTexture;
            public float SkyAngle;
            public bool BlackOutEnabled;
            public float FadeToBlackValue;
            public ColorF SunColor;
            public Vector3D SunPosition;
            public float SunRadius;
            public float PostFxSaturation = 1, PostFxBloomThreshold = 1, PostFxNoiseAmount, PostFxGlitchAmount;
            public float PostFxInBlackRed, PostFxInBlackGreen, PostFxInBlackBlue;
            public float PostFxInWhiteRed = 1, PostFxInWhiteGreen = 1, PostFxInWhiteBlue = 1;
            public float PostFxBlurDepthOfField, PostFxBlurFocalPlaneZ, PostFxBlurSpread, PostFxBlurInfinity, PostFxBlurExtraBlurriness;
            public int PostFxLightshaftType;
            public bool PostFxLightshaftsEnabled;
            public float PostFxLightshaftDecay, PostFxLightshaftDensity, PostFxLightshaftExposure;
            TextureWrappingMode lightShaftWrapping;
            public int PreviousFrameDrawCallCount;
            public Action OnResized;

            public void Init() { }
            public void SetLightShaftTextureWrappingMode(TextureWrappingMode mode) { lightShaftWrapping = mode; }
            // GPU work is nothing here, so a pre-render task runs at once.
            public void AddPreRenderTask(PreRenderTask task) { if (task != null && task.Task != null) task.Task(); }
        }

        public class RenderCore
        {
            public ITexture LoadTexture(string path, ref TextureSettings settings)
            {
                float w = settings.centerX > 0 ? settings.centerX * 2 : 64, h = settings.centerY > 0 ? settings.centerY * 2 : 64;
                var t = new Texture(path, w, h);
                t.Center = new Vector2D(settings.centerX, settings.centerY);
                return t;
            }
            public DrawBuffer CreateDrawBuffer(int capacity, ShapeDrawMode mode) { return new DrawBuffer(mode); }
            public IModelRenderBatch CreateModelRenderBatch(bool isStatic) { return new ModelRenderBatch(); }
            public void DrawCircle(Vector3D center, float radius, ColorF color) { }
            public void DrawLine3D(Vector3D a, Vector3D b, float width, ColorF color) { }
            public void DrawQuad(Vector2D a, Vector2D b, Vector2D c, Vector2D d, ColorF color) { }
            public void DrawQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, ColorF color) { }
            public void PushMatrix() { }
            public void PopMatrix() { }
            public void Translate(Vector3D offset) { }
            public void RotateZ(float angle) { }
            public void SetAndEnableScissorTest(Vector2D min, Vector2D max) { }
            public void DisableScissorTest() { }
        }

        // The view: the camera looks along +z; its window maps onto the world with the same plain
        // projection the mouse uses (InputHelper.WindowToWorld: 90 degrees across the window width,
        // world y downwards like window y, rolled by Angle.Z degrees).
        public class CameraView
        {
            public Vector3D Position = new Vector3D(0, 0, -1280);
            public Vector3D Angle;
            // Vertical field of view in degrees (90 degrees across a 16:9 window).
            public float Fov = (float)(2 * Math.Atan(720.0 / 1280.0) * 180 / Math.PI);
            public float Ratio = 1280f / 720f;
            public float NearPlaneZ = 1, FarPlaneZ = 100000;

            public Vector2D MouseToWorldPoint(Vector2D mouse) { return InputHelper.WindowToWorld(mouse, 0); }
            public Vector2D MouseToWorldPoint(Vector2D mouse, float z) { return InputHelper.WindowToWorld(mouse, z); }

            public Vector2D MouseToHudPoint(Vector2D mouse)
            {
                Vector2D size = Globals.window.Size, hud = Globals.RenderWindow.ProjectionSize;
                return new Vector2D(mouse.X * hud.X / size.X, mouse.Y * hud.Y / size.Y);
            }

            public Vector2D WorldPointToHudProjectionCoordinates(Vector3D p)
            {
                Vector2D pixel = WorldToWindow(p), size = Globals.window.Size, hud = Globals.RenderWindow.ProjectionSize;
                return new Vector2D(pixel.X * hud.X / size.X, pixel.Y * hud.Y / size.Y);
            }

            // -1..1 across the window.
            public Vector2D WorldPointToRelativeScreenCoordinates(Vector3D p)
            {
                Vector2D pixel = WorldToWindow(p), size = Globals.window.Size;
                return new Vector2D(pixel.X / size.X * 2 - 1, pixel.Y / size.Y * 2 - 1);
            }

            // Inverse of InputHelper.WindowToWorld.
            Vector2D WorldToWindow(Vector3D p)
            {
                Vector2D size = Globals.window.Size;
                float zoom = (p.Z - Position.Z) / (size.X * 0.5f);
                if (zoom <= 0) zoom = 1;
                double a = -Angle.Z * Math.PI / 180.0;
                float c = (float)Math.Cos(a), s = (float)Math.Sin(a), dx = p.X - Position.X, dy = p.Y - Position.Y;
                return new Vector2D((dx * c + dy * s) / zoom + size.X * 0.5f, (-dx * s + dy * c) / zoom + size.Y * 0.5f);
            }
        }
    }

    public interface ITexture
    {
        string Name { get; }
        Vector2D Size { get; }
        Vector2D Center { get; }
        Vector2D[] Vertices { get; }
        void Draw(float x, float y, float z, float angle, float scaleX, float scaleY, ColorF color);
        void Draw(float x, float y, float z, float angle, float scaleX, float scaleY, ColorF color, BlendingMode blending);
        void Draw(float x, float y, float z, float angle, float scaleX, float scaleY, float r, float g, float b, float a, BlendingMode blending);
    }

    public interface IShaderTexture
    {
        string Name { get; }
        Vector2D Size { get; }
        ITexture Texture { get; }
    }

    // A blank texture: a name and a size, drawing nothing.
    public class Texture : ITexture
    {
        public Texture(string name, float width, float height)
        {
            Name = name;
            Size = new Vector2D(width, height);
            Center = new Vector2D(width * 0.5f, height * 0.5f);
        }
        public string Name { get; private set; }
        public Vector2D Size { get; private set; }
        public Vector2D Center { get; set; }
        // Outline of the blank image: its rectangle around the centre.
        public Vector2D[] Vertices
        {
            get
            {
                float w = Size.X * 0.5f, h = Size.Y * 0.5f;
                return new[] { new Vector2D(-w, -h), new Vector2D(w, -h), new Vector2D(w, h), new Vector2D(-w, h) };
            }
        }
        public void Draw(float x, float y, float z, float angle, float scaleX, float scaleY, ColorF color) { }
        public void Draw(float x, float y, float z, float angle, float scaleX, float scaleY, ColorF color, BlendingMode blending) { }
        public void Draw(float x, float y, float z, float angle, float scaleX, float scaleY, float r, float g, float b, float a, BlendingMode blending) { }
        public override string ToString() { return Name; }
    }

    public class ShaderTexture : IShaderTexture
    {
        public ShaderTexture(ITexture texture) { Texture = texture; }
        public string Name { get { return Texture.Name; } }
        public Vector2D Size { get { return Texture.Size; } }
        public ITexture Texture { get; private set; }
        public override string ToString() { return Name; }
    }

    public struct TextureSettings
    {
        public float centerX, centerY;
        public TextureWrappingMode wrappingMode;
    }

    public enum TextureWrappingMode { Repeat, ClampNormal }

    // Result of GraphicsManager.Core.CreateDrawBuffer (Entity.DrawBuffer / ForwardDrawBufferList items).
    public class DrawBuffer
    {
        readonly ShapeDrawMode mode;
        public DrawBuffer(ShapeDrawMode mode) { this.mode = mode; }
        public readonly List<Vector3D> Vertices = new List<Vector3D>();
        public ColorF Color;
        public BatchLinkedShader Shaders;
        public void AddVertice(Vector3D v, ColorF c) { lock (Vertices) Vertices.Add(v); }
        public void AddVertice(Vector3D v, Vector2D uv, ColorF c) { lock (Vertices) Vertices.Add(v); }
        public void Clear() { lock (Vertices) Vertices.Clear(); }
    }

    // Type of Entity.TexturedDrawList: the entity's textured sprites.
    public class TexturedDrawList
    {
        public readonly List<TextureRenderData> Items = new List<TextureRenderData>();
        public void Add(TextureRenderData d) { Items.Add(d); }
    }

    public delegate void TextureRenderCallback(ref TextureRenderData data);

    public class TextureRenderData
    {
        public ITexture Texture;
        public Vector3D Position;
        public Vector2D Scale = new Vector2D(1, 1);
        public float Angle;
        public ColorF BlendColor = new ColorF(1, 1, 1, 1);
        public BlendingMode BlendingMode = BlendingMode.Normal;
        public bool IsTransparent, IsDistorter, UseDepthTesting = true;
        public RenderMoment RenderMoment = RenderMoment.World;
        public TextureRenderCallback BeforeRenderCallback;

        public static TextureRenderData Create(ITexture texture) { return new TextureRenderData { Texture = texture }; }
        public static TextureRenderData Default() { return new TextureRenderData(); }
    }

    public class ShaderTextureRenderData
    {
        public ShaderTextureRenderData(IShaderTexture texture) { ShaderTexture = texture; }
        public IShaderTexture ShaderTexture;
        public Vector3D Position;
        public Vector2D Scale = new Vector2D(1, 1);
        public float Angle;
        public bool dontUseEntityBbTransformation;
    }

    public class RendererLoadbarState
    {
        public Vector3D cameraPosition;
        public TextureRenderData progressBar;
        public TextureRenderData progressBarBg;
    }

    public class TextureStreamManager
    {
        public static readonly TextureStreamManager Instance = new TextureStreamManager();
        public void LoadTextures(IEnumerable<string> keys, bool blocking) { foreach (var k in keys) GraphicsManager.GetTexture(k); }
        public void FreeUnUsedStreamedTextures() { }
        public void LoadTexturesToGPUOnRoomEnd() { }
        public void ResetTextureRefCounts() { }
    }

    public class PreRenderTask
    {
        public PreRenderTask(Action task) { Task = task; }
        public readonly Action Task;
    }

    // ---- Shaders (nothing runs) ----
    public class Shader
    {
        public Shader(string name) { Name = name; }
        public readonly string Name;
    }

    public static class ShaderManager
    {
        public static readonly ShaderCore Core = new ShaderCore();
        public static Shader GetVertShader(string name) { return new Shader(name + ".vert"); }
        public static Shader GetFragShader(string name) { return new Shader(name + ".frag"); }

        public class ShaderCore
        {
            public ILinkedShader CreateLinkedShader(Shader vertex, Shader fragment) { return new LinkedShader(); }
        }

        class LinkedShader : ILinkedShader
        {
            public void StoreParameterHandle(int slot, string name) { }
            public void Enable() { }
            public void Disable() { }
            public void SetParameter(int slot, params float[] values) { }
            public void SetParameter(int slot, ITexture texture) { }
            public void Dispose() { }
        }
    }

    public interface ILinkedShader : IDisposable
    {
        void StoreParameterHandle(int slot, string name);
        void Enable();
        void Disable();
        void SetParameter(int slot, params float[] values);
        void SetParameter(int slot, ITexture texture);
    }

    public class BatchLinkedShader
    {
        readonly string key;
        float time;
        public BatchLinkedShader(string key) { this.key = key; }
        public void Update(float deltaTime) { time += deltaTime; }
        public override string ToString() { return key; }
    }

    public static class BatchLinkedShaderManager
    {
        static readonly Dictionary<string, BatchLinkedShader> shaders = new Dictionary<string, BatchLinkedShader>();
        public static BatchLinkedShader Get(string key)
        {
            BatchLinkedShader s;
            if (!shaders.TryGetValue(key, out s)) shaders[key] = s = new BatchLinkedShader(key);
            return s;
        }
    }

    public struct VertexPositionTexcoordNormalScale
    {
        public Vector3D Position, Texcoord, Normal;
        public VertexPositionTexcoordNormalScale(Vector3D position, Vector3D texcoord, Vector3D normal)
        {
            Position = position; Texcoord = texcoord; Normal = normal;
        }
    }

    public interface IModelRenderBatch
    {
        void Bind();
        void Bake(bool dynamic, VertexPositionTexcoordNormalScale[] vertices);
        void UpdateVertices(VertexPositionTexcoordNormalScale[] vertices, int count);
        void Draw(BeginModeEnum mode);
    }

    class ModelRenderBatch : IModelRenderBatch
    {
        int vertexCount;
        public void Bind() { }
        public void Bake(bool dynamic, VertexPositionTexcoordNormalScale[] vertices) { vertexCount = vertices.Length; }
        public void UpdateVertices(VertexPositionTexcoordNormalScale[] vertices, int count) { vertexCount = count; }
        public void Draw(BeginModeEnum mode) { }
    }

    public enum BeginModeEnum { Triangles }

    // Line geometry for the map: each segment becomes two triangles (six vertices) written into the array.
    public static class LineRenderHelper
    {
        public static int GenerateLineTriangleVertices(int count, IList<Vector2D> poly, VertexPositionTexcoordNormalScale[] vertices, float width, ColorF color, Vector2D displace)
        {
            if (poly == null) return count;
            for (int i = 0; i < poly.Count; i++)
            {
                Vector2D a = poly[i], b = poly[(i + 1) % poly.Count];
                count = GenerateLineTriangleVertices(count, vertices, a.X, a.Y, b.X, b.Y, width, color, displace);
            }
            return count;
        }

        public static int GenerateLineTriangleVertices(int count, VertexPositionTexcoordNormalScale[] vertices, float x1, float y1, float x2, float y2, float width, ColorF color, Vector2D displace)
        {
            Vector2D dir = new Vector2D(x2 - x1, y2 - y1);
            Vector2D n = dir.Magnitude > 0 ? new Vector2D(-dir.Y, dir.X) * (width * 0.5f / dir.Magnitude) : new Vector2D(0, 0);
            Vector2D a = new Vector2D(x1, y1), b = new Vector2D(x2, y2);
            Vector3D rgb = new Vector3D(color.R, color.G, color.B), extra = new Vector3D(color.A, displace.X, displace.Y);
            foreach (Vector2D p in new[] { a - n, a + n, b + n, a - n, b + n, b - n })
                vertices[count++] = new VertexPositionTexcoordNormalScale(p.ToVector3D(), rgb, extra);
            return count;
        }

        public static void DrawLineTriangleVertices(Vector2D a, Vector2D b, float thickness, ColorF color) { }
        public static void DrawLineQuadVertices(Vector2D a, Vector2D b, Vector2D c, Vector2D d, float thickness, ColorF color) { }
    }

    // ---- Text ----
    public interface ITextStyle
    {
        string AssetName { get; }
        float LineHeight { get; }
        void SetCorrection(bool enabled);
        float GetWidth(string text);
        float GetHeight(string text);
        // lastVisibleLetter: the index of the last letter drawn (the text types out up to it); -1 draws all.
        void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY,
            float angle = 0, TextAlignment alignment = TextAlignment.Left, BlendingMode blending = BlendingMode.Normal, int lastVisibleLetter = -1);
    }

    public static class TextManager
    {
        static readonly Dictionary<string, TextStyle> styles = new Dictionary<string, TextStyle>();
        public static ITextStyle GetTextStyle(string name)
        {
            if (name == null) return null;
            TextStyle s;
            if (!styles.TryGetValue(name, out s)) styles[name] = s = new TextStyle(name);
            return s;
        }

        // A blank font with fixed metrics; drawing records the text on the Screen.
        class TextStyle : ITextStyle
        {
            const float CharWidth = 24, Height = 48;
            public TextStyle(string name) { AssetName = name; }
            public string AssetName { get; private set; }
            bool correction;
            public float LineHeight { get { return Height; } }
            public void SetCorrection(bool enabled) { correction = enabled; }
            public float GetWidth(string text)
            {
                int longest = 0;
                foreach (var line in (text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * CharWidth;
            }
            public float GetHeight(string text) { return (text ?? "").Split('\n').Length * Height; }
            public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY,
                float angle = 0, TextAlignment alignment = TextAlignment.Left, BlendingMode blending = BlendingMode.Normal, int lastVisibleLetter = -1)
            {
                if (string.IsNullOrEmpty(text) || color.A <= 0) return;
                if (lastVisibleLetter >= 0 && lastVisibleLetter + 1 < text.Length) text = text.Substring(0, lastVisibleLetter + 1);
                if (text.Length > 0) Screen.DrawText(text, x, y);
            }
        }
    }

    public static class TextBgRenderHelper
    {
        // Only the background box behind a text; the text itself is drawn (and recorded) by the
        // DrawString call that every caller makes next.
        public static void RenderBgForText(ITextStyle font, string text, TextAlignment alignment, Vector3D position, Vector2D scale, float angle, float alpha) { }
    }

    // ---- Displays ----
    public class DisplayConfig
    {
        public int Width, Height;
        public float RefreshRate;
    }

    public static class DisplayHelper
    {
        static readonly int[,] modes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

        public static List<DisplayConfig> GetDisplayModes()
        {
            var list = new List<DisplayConfig>();
            for (int i = 0; i < modes.GetLength(0); i++)
                foreach (float hz in new[] { 60f, 120f })
                    list.Add(new DisplayConfig { Width = modes[i, 0], Height = modes[i, 1], RefreshRate = hz });
            return list;
        }

        public static List<DisplayConfig> GetDisplayModesAllWithSameRes(int width, int height)
        {
            return GetDisplayModes().FindAll(m => m.Width == width && m.Height == height);
        }

        public static Vector2i GetDesktopResolution(bool primaryOnly) { return new Vector2i(1920, 1080); }
    }

    public enum GfxSetting { Off, Medium, Best }

    // ---- Occlusion, culling, debug graphs ----
    public enum OcclusionQueryState { Pending, Finished }

    public class OcclusionQuery
    {
        public OcclusionQueryState State;
        public int VisiblePixelCount;
        public float PixelVisiblityRatio;
    }

    public enum Intersection { OUTSIDE, INTERSECT, COMPLETELY_IN }

    public class FrustumCullerRadar
    {
        float fov, ratio, near, far, angleZ;
        Vector3D camPos;

        public void SetCamInternals(float fovDegrees, float ratio, float nearPlane, float farPlane)
        {
            fov = fovDegrees; this.ratio = ratio; near = nearPlane; far = farPlane;
        }

        public void SetCamDef(Vector3D position, float angleZ) { camPos = position; this.angleZ = angleZ; }
    }

    public class GraphVisualizer
    {
        readonly Queue<float> data = new Queue<float>();
        readonly int dataSpan;
        readonly string name;
        public GraphVisualizer(float x, float y, int dataSpan, bool showAverage, int decimalsVisible, string name)
        {
            this.dataSpan = dataSpan; this.name = name;
        }
        public bool IsVisible, GraphVisible, IsDBMeter;
        public float DBMeterClip;
        public void UpdateData(float value)
        {
            data.Enqueue(value);
            while (data.Count > dataSpan) data.Dequeue();
        }
        public override string ToString() { return name; }
    }

    // ---- Render enums (synonyms share one value) ----
    public enum BlendingMode
    {
        None = 0,
        Normal = 1, Default = Normal, Alpha = Normal, AlphaBlending = Normal, Blend = Normal, NonPremultiplied = Normal, Combine = Normal,
        Additive = 2,
        Invert = 3,
        Multiply = 4,
    }

    public enum RenderMoment
    {
        BeforeAll = 0,
        Before3DWorld = 1, BACKGROUND_5_FAR = Before3DWorld,
        BeforeDrawingEntities = 2,
        World = 3, Unkown = World,
        AfterEverySceneKindOfEntities = 4,
        BeforeParticles = 5,
        AfterParticles = 6,
        AfterTranslucentWithWorldTextures = 7,
        Foreground = 8,
        AfterForeground = 9,
        HighlightingEffects = 10,
        BeforeShroudRendering = 11,
        BeforeFullScreenProcessingBegin = 12,
        PostFx = 13, AfterFullScreenProcessingBegin = PostFx,
        AfterFullScreenProcessingEnd = 14,
        BeforeFade = 15, BehindFadeOverlay = BeforeFade,
        FadeColored = 16,
        AfterFadeEffect = 17,
        PreHUD = 18,
        HUD = 19, Hud = HUD, Gui = HUD, GUILayers = HUD, MenusAndHUD = HUD,
        OverlayMenus = 20,
        AfterTheUi = 21,
        Custom4 = 22,
        Editor = 23,
        NotEditor = 24,
        PhysicsSubUpdate = 25,
        Last = 26, AfterEverything = Last, OnTop = Last,
    }

    // The game draws its depth-of-field mask in one pass that its menus name in many ways.
    public enum RenderMode
    {
        Normal = 0, World = Normal,
        NormalizedDepth = 1, Default = NormalizedDepth, GUI = NormalizedDepth, Ortho2D = NormalizedDepth, NormalScene = NormalizedDepth,
        ForFrameBufferObject = NormalizedDepth, RenderToTexture = NormalizedDepth, RenderingMap = NormalizedDepth, RenderToOriginalResolution = NormalizedDepth,
        Shadow = 2,
    }

    public enum ParticleRenderMoment { BeforeTextures }

    public enum ShapeDrawMode
    {
        Lines = 0,
        Quads = 1, Quad = Quads,
        QuadFan = 2,
        TriangleStrip = 3,
        TriangleFanList = 4,
        Polygon = 5,
        CircleSharp = 6,
    }

    public enum TextAlignment
    {
        Left = 0, TopLeft = 1,
        Center = 2, CENTER = Center, Centered = Center, Centering = Center, Middle = Center,
        CenterLeft = 3,
        Right = 4, TopRight = 5, RightBaseline = 6,
    }

    // ---- Lights: they keep their values; intensity follows the fade (waving and blinking are settings only) ----
    public class Light : Entity
    {
        protected float radius;
        protected float intensity;
        protected ISound[] blinkingSound;
        float fade = 1, fadeTarget = 1;

        public Light(Vector3D position, float radius, ColorF color, float intensity)
        {
            Position = position;
            Radius = radius;
            Color = color;
            this.intensity = intensity;
            FogIlluminationIntensity = 1;
            CastsShadows = IlluminatesFog = true;
        }

        [Editable("Color")]
        public ColorF Color { get; set; }
        [Editable("FogIlluminationIntensity")]
        public float FogIlluminationIntensity { get; set; }
        [Editable("WavingAmplitude")]
        public float WavingAmplitude { get; set; }
        [Editable("WavingSpeed")]
        public float WavingSpeed { get; set; }
        [Editable("IsBlinking")]
        public bool IsBlinking { get; set; }
        // Chance per second of a blink.
        [Editable("BlinkingPropability")]
        public float BlinkingPropability { get; set; }
        [Editable("CastsShadows")]
        public bool CastsShadows { get; set; }
        [Editable("IlluminatesFog")]
        public bool IlluminatesFog { get; set; }
        public bool HasSpecular = true, IlluminatesNormalMaps = true, isVisibleWithoutFog, softenSpotlightEdge;
        public float fadeSpeed = 1;
        // Turn of the light around X and Y in degrees (spot lights point with them).
        public float XAngle { get; set; }
        public float YAngle { get; set; }
        public bool affectsGetColorCalculations = true;
        public bool AffectsGetColorCalculations { get { return affectsGetColorCalculations; } set { affectsGetColorCalculations = value; } }

        [Editable("Radius")]
        public virtual float Radius { get { return radius; } set { radius = value; BoundsFromRadius(); } }

        // The bounding shape covers what the light reaches: a square of twice its radius around it.
        void BoundsFromRadius()
        {
            if (BoundingShape == null) return;
            BoundingShape.Width = BoundingShape.Height = 2 * radius;
            BoundingShape.CenterXOffset = BoundingShape.CenterYOffset = radius;
        }

        // Set: the light's own intensity. Get: what it shines with now (faded).
        [Editable("Intensity")]
        public float Intensity { get { return intensity * fade; } set { intensity = value; } }

        public void OnTriggerTrue() { fadeTarget = 1; }
        public void OnTriggerFalse() { fadeTarget = 0; }
        public void SetFadedOut() { fade = 0; fadeTarget = 0; }
        public void ResetWaveSineSeed() { }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            float step = fadeSpeed * deltaTime;
            fade = fade < fadeTarget ? Math.Min(fadeTarget, fade + step) : Math.Max(fadeTarget, fade - step);
            base.Update(deltaTime, realDeltaTime);
        }
    }

    public class LightPoint : Light
    {
        public LightPoint(Vector3D position, float radius, ColorF color, float intensity) : base(position, radius, color, intensity) { }
    }

    public class LightSpot : Light
    {
        float spotInner, spotOuter;
        protected float spotInnerAngleCos, spotOuterAngleCos;

        // angles: the light's X/Y/Z angles in degrees; inner/outer: cone angles in degrees.
        public LightSpot(Vector3D position, float radius, Vector3D angles, float innerAngle, float outerAngle, ColorF color, float intensity)
            : base(position, radius, color, intensity)
        {
            XAngle = angles.X;
            YAngle = angles.Y;
            ZAngle = angles.Z;
            SpotInnerAngle = innerAngle;
            SpotOuterAngle = outerAngle;
        }

        public float SpotInnerAngle
        {
            get { return spotInner; }
            set { spotInner = value; spotInnerAngleCos = (float)Math.Cos(value * Math.PI / 180); }
        }

        public float SpotOuterAngle
        {
            get { return spotOuter; }
            set { spotOuter = value; spotOuterAngleCos = (float)Math.Cos(value * Math.PI / 180); }
        }

        public void Init(GameControllerBase gameControllerThatInitializes) { }
    }

    // ---- Particles and effect entities ----
    public class LensFlareEntityOld : Entity
    {
        public bool UseOcclusionQueries;
        // No occlusion queries run, so a flare counts as fully visible.
        protected float queryVisiblity = 1;
        public float AlphaMultiplier = 1;
        public float LightRadius;
        protected float renderXScale = 1;
        protected ColorF renderColor = new ColorF(1, 1, 1, 1);
    }

    public class Distorter : Entity
    {
        public Distorter()
        {
            var d = TextureRenderData.Default();
            d.IsDistorter = true;
            TexturedDrawList.Add(d);
        }
    }

    public class FogParticle : Entity
    {
        public FogParticle(ITexture texture, float degreeAngle)
        {
            ZAngle = degreeAngle;
            var d = TextureRenderData.Create(texture);
            d.Angle = degreeAngle;
            d.IsTransparent = true;
            TexturedDrawList.Add(d);
        }
    }

    public interface ISelfIlluminatingParticle { }

    public class SelfIlluminatingParticle : Entity, ISelfIlluminatingParticle
    {
        public SelfIlluminatingParticle(ITexture texture, Vector3D position, Vector2D scale, float degreeAngle)
        {
            Position = position;
            Scale = scale;
            ZAngle = degreeAngle;
            var d = TextureRenderData.Create(texture);
            d.Position = position;
            d.Scale = scale;
            d.Angle = degreeAngle;
            d.BlendingMode = BlendingMode.Additive;
            TexturedDrawList.Add(d);
        }

        protected bool isTransparent
        {
            get { return TexturedDrawList.Items[0].IsTransparent; }
            set { TexturedDrawList.Items[0].IsTransparent = value; }
        }
    }

    public class ParticleEmitter : Entity
    {
        [Editable("EmissionInterval")]
        public float EmissionInterval { get; set; }
        [Editable("EmissionDirection")]
        public float EmissionDirection { get; set; }
        [Editable("EmissionDirectionVariation")]
        public float EmissionDirectionVariation { get; set; }

        public ParticleEmitter() { EmissionInterval = 0.1f; }
    }

    // A particle system made by the scene's ParticleSystemManager from the game's settings; nothing is drawn.
    public class ParticleSystem
    {
        public ParticleSystem(TheSwapper.ParticleSystemSettings settings) { Settings = settings; Active = true; }
        public TheSwapper.ParticleSystemSettings Settings;
        public bool Active;
        public void RespawnParticles() { }
    }

    // Type of Scene.ParticleSystemManager.
    public class ParticleSystemManager
    {
        readonly List<ParticleSystem> systems = new List<ParticleSystem>();
        public ParticleSystem CreateSystem(TheSwapper.ParticleSystemSettings settings)
        {
            var s = new ParticleSystem(settings);
            systems.Add(s);
            return s;
        }
        public void RemoveSystem(ParticleSystem system) { systems.Remove(system); }
    }
}

namespace TE.OpenGL
{
    public static class GL_StateMachine
    {
        public static bool ColorMaterial;
    }
}
