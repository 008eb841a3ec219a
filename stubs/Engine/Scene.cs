// Engine stand-in (not the real engine): Scene. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    // ---- Attributes -------------------------------------------------------------------------------------------

    // On a class: the type name used in level files. On a property or field: its key in level files.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    public class EditableAttribute : Attribute
    {
        public EditableAttribute() { }
        public EditableAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public string Info { get; set; }
        public string Group { get; set; }
        public string EditorImageName { get; set; }
        public object DefaultValue { get; set; }
        public bool IsNotSerialized { get; set; }
        public bool UserAddable { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EditorIconAttribute : Attribute
    {
        public EditorIconAttribute(string textureName) { TextureName = textureName; }
        public string TextureName { get; private set; }
        public float Scale { get; set; } = 1f;
    }

    // On a static ISound / ITexture / IShaderTexture / TranslatedString field: filled by SerializationManager.InitEntities.
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldStaticInitAttribute : Attribute
    {
        public FieldStaticInitAttribute(string key) { Key = key; }
        public string Key { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(float order) { Order = order; }
        public float Order { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class TrueEngineSerializableAttribute : Attribute
    {
        public TrueEngineSerializableAttribute(string key) { Key = key; }
        public string Key { get; private set; }
        public object DefaultValue { get; set; }
    }

    // ---- Enums ------------------------------------------------------------------------------------------------

    public enum FadeState
    {
        None = 0, NotFading = None, NoFade = None, Fading = None, Off = None,
        FadingIn = 1, FadeIn = FadingIn, FadingToVisible = FadingIn, Start = FadingIn,
        FadingOut = 2, FadeOut = FadingOut, FadingToInvisible = FadingOut, End = FadingOut,
        FadedIn = 3, In = FadedIn, Visible = FadedIn, Open = FadedIn,
        FadedOut = 4, Out = FadedOut, Closed = FadedOut,
        FadingOutAndRemove = 5,
    }

    public enum InterpolatorScales { Linear, Cosine, DoubleCosine }

    public enum TriggerMessageType { NoMessageOnTrigger, JumpToPositionDown, JumpToPositionUp, Animation }

    public enum EntityGeometryPreBatchingType
    {
        None = 0, Disabled = None, Auto = 1, Entity = 2, Normalmapped = 3, Static = 4, BackgroundBatch1 = 5,
        Convex = 6, Dynamic = 7, Small = 8, Manual = 9,
    }

    public enum BoolWithDefaultState { Default, True, False }

    public static class BoolWithDefaultStateExtensions
    {
        public static bool IsDefault(this BoolWithDefaultState state) { return state == BoolWithDefaultState.Default; }
        public static bool AsBoolean(this BoolWithDefaultState state) { return state == BoolWithDefaultState.True; }
    }

    public enum EditorLevelNoteStatus { Open, Done }

    public delegate void NowShadowLayerColorsCanBeAskedDelegate(float deltaTime, float realDeltaTime);

    // ---- Interfaces -------------------------------------------------------------------------------------------

    public interface IInitializable { void Init(GameControllerBase gameControllerThatInitializes); }
    public interface IPostInitializable { void PostInit(GameControllerBase gameControllerThatInitializes); }
    public interface IGlobalInitializable { }

    public interface ITriggable
    {
        string TriggableGroupName { get; set; }
        bool IsRemoved { get; }
        void OnTriggerTrue();
        void OnTriggerFalse();
        void OnTriggerTrue(TriggerMessage msg);
        void OnTriggerFalse(TriggerMessage msg);
    }

    public interface ITrigger
    {
        string TriggerGroupName { get; set; }
        string InvertedTriggerGroupName { get; set; }
        void AddEntityToTrigger(ITriggable entity);
        void AddEntityToInvertedTrigger(ITriggable entity);
        void InitTrigger();
    }

    public interface IFadeable
    {
        void FadeOut(float speed);
        void FadeIn(float speed);
    }
    // A polygon entity; the world map reads the obstacle data and world-space outline of obstacle areas.
    public interface IPolygonEntity
    {
        PolygonEntityData PolygonEntityExtraData { get; }
        Vector2D[] TransformedVertices { get; }
    }
    public interface ITransformationAttachable { }
    public interface IDontFlipXOnEditor { }
    public interface IScriptableCharacter { }
    public interface IScriptItem { }
    public interface IMorphableCamera
    {
        Vector3D MorphTargetPosition { get; set; }
        float MorphTargetAngle { get; set; }
        float MorphTargetInterpolation { get; set; }
    }
    public interface ITrueEngineSerializableEditableCollectionItem { string GetDisplayText(); }
    // A property value that writes and reads itself as one string in level files.
    public interface ITrueEngineSerializableDataType
    {
        string Serialize();
        object DeSerialize(string s);
    }

    // ---- Entity and its plain bases ---------------------------------------------------------------------------

    public class Entity
    {
        static int nextUniqueId = 1;
        // Side of the default bounding box (scaled by Scale) an entity gets until it sets its own.
        internal const float DefaultBoundsSize = 100f;

        protected Vector3D position;
        float zAngle;
        Vector2D scale = new Vector2D(1, 1);
        bool enabled = true;

        public bool isUpdatedAlways;
        public bool isRenderedAlways;
        public bool requiresUniqueId;

        public Entity()
        {
            ForwardDrawBufferList = new List<DrawBuffer>();
            NormalmappedDrawList = new List<ShaderTextureRenderData>();
            TexturedDrawList = new TexturedDrawList();
            IsVisible = true;
            Alpha = 1f;
            UniqueID = nextUniqueId++;
            float h = DefaultBoundsSize / 2;
            BoundingShape = new OBRect2D(0, 0, DefaultBoundsSize, DefaultBoundsSize, h, h, 0, 0);
            if (SceneManager.CurrentScene != null) SceneManager.CurrentScene.AddEntity(this);
        }

        [Editable("Position")]
        public Vector3D Position
        {
            get { return position; }
            set { position = value; SyncPosition(); }
        }
        public float XPosition { get { return position.X; } set { position.X = value; SyncPosition(); } }
        public float YPosition { get { return position.Y; } set { position.Y = value; SyncPosition(); } }
        public float ZPosition { get { return position.Z; } set { position.Z = value; SyncPosition(); } }
        public Vector3D PrevPosition { get; set; }

        // Degrees.
        [Editable("ZAngle")]
        public float ZAngle { get { return zAngle; } set { zAngle = value; if (BoundingShape != null) BoundingShape.Angle = value; } }

        [Editable("Scale")]
        public Vector2D Scale { get { return scale; } set { scale = value; SyncScale(); } }
        public float XScale { get { return scale.X; } set { scale.X = value; SyncScale(); } }
        public float YScale { get { return scale.Y; } set { scale.Y = value; SyncScale(); } }

        // Follows Position, ZAngle and Scale each time one of them is set.
        public OBRect2D BoundingShape { get; set; }

        void SyncPosition()
        {
            if (BoundingShape == null) return;
            BoundingShape.XPos = position.X;
            BoundingShape.YPos = position.Y;
            BoundingShape.ZPos = position.Z;
        }

        void SyncScale()
        {
            if (BoundingShape == null) return;
            BoundingShape.XScale = scale.X;
            BoundingShape.YScale = scale.Y;
        }

        [Editable("Enabled")]
        public virtual bool Enabled { get { return enabled; } set { enabled = value; } }
        [Editable("EntityGroup")]
        public string EntityGroup { get; set; }
        [Editable("UniqueID")]
        public int UniqueID { get; set; }

        public float Alpha { get; set; }
        public bool IsVisible { get; set; }
        public bool IsShadowCaster { get; set; }
        public bool IsUpdatedAlways { get { return isUpdatedAlways; } set { isUpdatedAlways = value; } }
        public bool IsRemoved { get; private set; }
        // True while the entity is in a scene's list (AddEntity skips entities already added).
        public bool IsAdded { get; set; }
        // Set on entities created from a level file.
        public bool IsPartOfLevel { get; set; }
        public RenderMoment RenderMoment { get; set; }
        public EditorCustomBehaviour EditorCustomBehaviour { get; set; }
        public virtual EntityGeometryPreBatchingType GeometryPreBatchingType { get { return EntityGeometryPreBatchingType.None; } }

        public DrawBuffer DrawBuffer { get; set; }
        public List<DrawBuffer> ForwardDrawBufferList { get; private set; }
        public List<ShaderTextureRenderData> NormalmappedDrawList { get; private set; }
        public TexturedDrawList TexturedDrawList { get; private set; }
        public ShaderTextureRenderData ShaderTextureObj { get; set; }
        public Vector2D[] ShapePolyOrig { get; set; }

        public virtual void Update(float deltaTime, float realDeltaTime) { }
        public virtual void EditorUpdate(float deltaTime, float realDeltaTime) { }
        public virtual void Draw() { }

        // Marks the entity removed; its scene drops it from the list at the end of the frame.
        public virtual void Remove() { IsRemoved = true; }

        // A shallow copy of the entity, not added to any scene.
        public virtual Entity GetCopy()
        {
            var copy = (Entity)MemberwiseClone();
            copy.IsAdded = false;
            return copy;
        }
    }

    public static class EntityExtensions
    {
        public static void RemoveIfIsNotNull(this Entity entity) { if (entity != null) entity.Remove(); }
    }

    public class LogicEntity : Entity { }
    public class HudEntity : Entity { }

    public class AlwaysUpdatedRendered : Entity
    {
        public AlwaysUpdatedRendered() { isUpdatedAlways = true; isRenderedAlways = true; }
    }

    public class ScaleModifiesRadiusInEditorEntity : Entity
    {
        protected float radius;
        protected float innerRadius;
        [Editable("Radius")] public float Radius { get { return radius; } set { radius = value; } }
    }

    public class Prop : Entity
    {
        protected ITexture texture;
        public Prop(ITexture texture)
        {
            this.texture = texture;
            TexturedDrawList.Add(TextureRenderData.Create(texture));
            BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
        }
    }

    public class NormalMappedProp : Entity
    {
        protected IShaderTexture texture;
        readonly EntityGeometryPreBatchingType preBatching;
        public NormalMappedProp(IShaderTexture texture, EntityGeometryPreBatchingType preBatching = EntityGeometryPreBatchingType.Auto)
        {
            this.texture = texture;
            this.preBatching = preBatching;
            ShaderTextureObj = new ShaderTextureRenderData(texture);
            NormalmappedDrawList.Add(ShaderTextureObj);
            BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
        }
        public override EntityGeometryPreBatchingType GeometryPreBatchingType { get { return preBatching; } }
    }

    public class ProgressAnimatedEntity : Entity
    {
        public bool IsAnimated { get; set; }
    }

    public class CustomEntityTextured : Entity
    {
        protected ITexture texture;
        protected string textureName = "";
        protected bool isLightShaftSource;
        protected bool isTransparent;
    }

    // ---- Scene ------------------------------------------------------------------------------------------------

    public class CullingSystemBruteForce { }

    public class Scene
    {
        readonly List<Entity> entities = new List<Entity>();
        bool stopFrame;

        public Scene(CullingSystemBruteForce culling)
        {
            DelayManager = new DelayManager();
            InterpolatorManager = new InterpolatorManager();
            AudioEnabled = true;
        }

        public DelayManager DelayManager { get; private set; }
        public InterpolatorManager InterpolatorManager { get; private set; }
        public ParticleSystemManager ParticleSystemManager { get; } = new ParticleSystemManager();
        public bool AudioEnabled { get; set; }
        public string LevelName { get; set; }
        public NowShadowLayerColorsCanBeAskedDelegate ShadowLayerColorsCanBeAskedNotifier;

        public void AddEntity(Entity entity)
        {
            if (entity.IsAdded) return;
            entity.IsAdded = true;
            entities.Add(entity);
        }

        // The live list; removed entities stay in it (IsRemoved) until the end of the frame.
        public List<Entity> GetEntityList() { return entities; }

        public List<Light> GetLightList()
        {
            var lights = new List<Light>();
            foreach (var e in entities)
                if (!e.IsRemoved && e is Light) lights.Add((Light)e);
            return lights;
        }

        public bool IsBoundingShapeVisible(OBRect2D shape) { return true; }

        internal void StopCurrentFrame() { stopFrame = true; }

        // One frame: physics step, every enabled entity's Update, then timers and interpolators. Game time is the
        // real frame time times GameStateController.GameSpeed (slow motion).
        // Stops early when the scene stops being the current one (a menu or level change inside an update).
        internal void UpdateFrame(float realDeltaTime)
        {
            stopFrame = false;
            float deltaTime = realDeltaTime * GameStateController.GameSpeed;
            PhysicsManager.StepFrame(deltaTime);
            int count = entities.Count;
            for (int i = 0; i < count && i < entities.Count; i++)
            {
                Entity e = entities[i];
                if (!e.IsRemoved && e.Enabled) e.Update(deltaTime, realDeltaTime);
                if (Interrupted) return;
            }
            DelayManager.Update(deltaTime, realDeltaTime);
            if (Interrupted) return;
            InterpolatorManager.Update(deltaTime, realDeltaTime);
            if (Interrupted) return;
            if (ShadowLayerColorsCanBeAskedNotifier != null) ShadowLayerColorsCanBeAskedNotifier(deltaTime, realDeltaTime);
            Purge();
        }

        bool Interrupted
        {
            get
            {
                if (stopFrame || SceneManager.CurrentScene != this) { Purge(); return true; }
                return false;
            }
        }

        void Purge()
        {
            for (int i = entities.Count - 1; i >= 0; i--)
                if (entities[i].IsRemoved) { entities[i].IsAdded = false; entities.RemoveAt(i); }
        }

        internal void DrawFrame()
        {
            int count = entities.Count;
            for (int i = 0; i < count && i < entities.Count; i++)
            {
                Entity e = entities[i];
                // As the engine does for its render copy, GetCopy runs first (entities prepare their drawing data there).
                if (!e.IsRemoved && e.Enabled && e.IsVisible) { e.GetCopy(); e.Draw(); }
                if (SceneManager.CurrentScene != this) return;
            }
        }
    }

    public static class SceneManager
    {
        static readonly List<Scene> scenes = new List<Scene>();
        static Scene current;

        public static Scene CurrentScene
        {
            get { return current; }
            set { if (value != null && !scenes.Contains(value)) scenes.Add(value); current = value; }
        }

        // The first scene added becomes the current one when there is none.
        public static void AddScene(Scene scene)
        {
            if (!scenes.Contains(scene)) scenes.Add(scene);
            if (current == null) current = scene;
        }

        public static void RemoveScene(Scene scene)
        {
            scenes.Remove(scene);
            if (current == scene) current = null;
        }

        public static List<Entity> GetEntityList() { return current != null ? current.GetEntityList() : new List<Entity>(); }

        // Ends the current scene's update loop after the running entity (GameStateController.StopCurrentFrameUpdate).
        internal static void StopCurrentFrameUpdate() { if (current != null) current.StopCurrentFrame(); }
    }

    public static class UpdateManager
    {
        // The frame loop is Globals.RenderWindow.Run(); nothing to start here.
        public static void StartUpdateLoop() { }
    }

    // ---- Timers -----------------------------------------------------------------------------------------------

    public class Delay
    {
        internal float Remaining;
        internal float Time;
        internal bool Repeat, IsGameTime;
        internal Action<Delay> Action;
        internal bool Stopped;
        public void Stop() { Stopped = true; }
    }

    public class DelayManager
    {
        readonly List<Delay> delays = new List<Delay>();

        public Delay Create(float seconds, bool isGameTime, Action<Delay> action) { return Create(seconds, false, isGameTime, action); }

        // Calls action once after the given seconds (again every period when repeat is set) until stopped.
        public Delay Create(float seconds, bool repeat, bool isGameTime, Action<Delay> action)
        {
            var d = new Delay { Remaining = seconds, Time = seconds, Repeat = repeat, IsGameTime = isGameTime, Action = action };
            delays.Add(d);
            return d;
        }

        internal void Update(float deltaTime, float realDeltaTime)
        {
            var due = new List<Delay>();
            foreach (var d in delays)
            {
                if (d.Stopped) continue;
                d.Remaining -= d.IsGameTime ? deltaTime : realDeltaTime;
                if (d.Remaining <= 0) due.Add(d);
            }
            foreach (var d in due)
            {
                if (d.Stopped) continue;
                if (d.Repeat) d.Remaining = Math.Max(d.Remaining + d.Time, 0.0001f); else d.Stopped = true;
                if (d.Action != null) d.Action(d);
            }
            delays.RemoveAll(d => d.Stopped);
        }
    }

    public class Interpolator
    {
        internal float From, To, Duration, Elapsed;
        internal InterpolatorScales Scale;
        internal Action<Interpolator> OnUpdate, OnFinish;
        internal bool Stopped, IsGameTime;
        public float Value { get; internal set; }
        // Stops without calling the finish action.
        public void Stop() { Stopped = true; }

        internal void Advance(float deltaTime)
        {
            Elapsed += deltaTime;
            float t = Duration <= 0 ? 1f : Math.Min(1f, Elapsed / Duration);
            float s = t;
            if (Scale == InterpolatorScales.Cosine) s = Cos(t);
            else if (Scale == InterpolatorScales.DoubleCosine) s = Cos(Cos(t));
            Value = From + (To - From) * s;
            if (OnUpdate != null) OnUpdate(this);
            if (t >= 1f && !Stopped)
            {
                Stopped = true;
                if (OnFinish != null) OnFinish(this);
            }
        }

        static float Cos(float t) { return (1f - (float)Math.Cos(t * Math.PI)) / 2f; }
    }

    public class InterpolatorManager
    {
        readonly List<Interpolator> items = new List<Interpolator>();

        // Each frame Value moves from 'from' to 'to' over 'duration' seconds and onUpdate is called; at the end onFinish.
        public Interpolator Create(float from, float to, float duration, bool isGameTime, Action<Interpolator> onUpdate,
            Action<Interpolator> onFinish, InterpolatorScales scale = InterpolatorScales.Linear)
        {
            var i = new Interpolator { From = from, To = to, Duration = duration, Value = from, Scale = scale, IsGameTime = isGameTime, OnUpdate = onUpdate, OnFinish = onFinish };
            items.Add(i);
            return i;
        }

        internal void Update(float deltaTime, float realDeltaTime)
        {
            foreach (var i in items.ToArray())
                if (!i.Stopped) i.Advance(i.IsGameTime ? deltaTime : realDeltaTime);
            items.RemoveAll(i => i.Stopped);
        }
    }

    // Plays one animation track: CurrentFrame advances at AnimationManager.FramesPerSecond; CurrentValue is the
    // track's value there (times FadeWeight). The finished actions run once when the last key is passed.
    public class Timeline
    {
        AnimationTrack track;
        bool finished;
        readonly List<Action> finishedActions = new List<Action>();
        public float FadeWeight { get; set; }
        public float CurrentFrame { get; private set; }
        public float CurrentValue { get; private set; }

        public void SetAnimation(AnimationTrack animationTrack)
        {
            track = animationTrack;
            CurrentFrame = 0;
            finished = false;
            CurrentValue = track != null ? track.GetValue(0) * FadeWeight : 0f;
        }

        public void AddAnimationFinishedAction(Action action) { finishedActions.Add(action); }
        public void SlowDownOnEnd(float amount) { }

        public void AdvanceAnimation(float deltaTime)
        {
            if (track == null) return;
            float length = track.Length;
            CurrentFrame = Math.Min(CurrentFrame + deltaTime * AnimationManager.FramesPerSecond, length);
            CurrentValue = track.GetValue(CurrentFrame) * FadeWeight;
            if (!finished && CurrentFrame >= length)
            {
                finished = true;
                foreach (var a in finishedActions.ToArray()) a();
            }
        }
    }

    // ---- Triggers ---------------------------------------------------------------------------------------------

    public struct TriggerMessage
    {
        public static readonly TriggerMessage None = new TriggerMessage();
        public global::TE.TriggerMessageType messageType;

        // The spelling TriggerMessage.TriggerMessageType.None (Script.cs) names the no-message value.
        public static class TriggerMessageType
        {
            public const global::TE.TriggerMessageType None = global::TE.TriggerMessageType.NoMessageOnTrigger;
        }
    }

    public static class TriggerHelper
    {
        // OnTriggerTrue on every live ITriggable of the current scene whose TriggableGroupName is the group.
        public static void TriggerTrueOnTriggerGroup(string group)
        {
            if (string.IsNullOrEmpty(group) || SceneManager.CurrentScene == null) return;
            foreach (var e in SceneManager.CurrentScene.GetEntityList().ToArray())
            {
                var t = e as ITriggable;
                if (t != null && !e.IsRemoved && t.TriggableGroupName == group) t.OnTriggerTrue();
            }
        }
    }

    // ---- Misc engine helpers ----------------------------------------------------------------------------------

    public class EditorCustomBehaviour
    {
        public bool CantBeScaled { get; set; }
        public bool NeedsSnappingToGrid { get; set; }
        public bool MultiselectOnlyWhenCenterInRectangle { get; set; }
        public float ScalingToolScalingSpeedMultiplier { get; set; }
    }

    // A placed marker found by its id (TeleportMachine targets).
    [Editable("TargetNode", Group = "Logic")]
    public class TargetNode : Entity
    {
        [Editable("Id")]
        public int Id { get; set; }

        public static TargetNode GetTargetNodeFromCurrentSceneWithId(int id)
        {
            foreach (var e in SceneManager.GetEntityList())
            {
                var node = e as TargetNode;
                if (node != null && !node.IsRemoved && node.Id == id) return node;
            }
            return null;
        }
    }

    public class TransformationAttachmentHandler
    {
        public TransformationAttachmentHandler(Entity entity) { Entity = entity; }
        public Entity Entity { get; private set; }
    }

    // Extra data a polygon entity gives the map (obstacle areas).
    public class PolygonEntityData
    {
        public bool isObstacleArea;
        public ColorF obstacleAreaColor;
        public string description;
        public string obstacleAreaVisiblityProgressKey;
        public bool obstacleAreaInvertedProgressBehaviour;
    }

    public class ValueSource
    {
        public ValueSource() : this(1f) { }
        public ValueSource(float value) { Value = value; }
        public float Value { get; private set; }
        public void SetValue(float value) { Value = value; }
    }

    public class LevelStaticMeshHandler
    {
        public void GenerateMesh() { }
        public void DeleteMesh() { }
    }

    public class EditorNoteData
    {
        public string levelKey;
        public int uniqueId;
        public string text;
        public bool isTask;
        public string assignedTo;
        public EditorLevelNoteStatus status;
    }

    // The level editor does not exist in the stand-in: CurrentEditor is always null.
    public class EditorManager
    {
        public static EditorManager CurrentEditor { get { return null; } }
        public void AddOrEditNote(EditorNoteData data) { }
        public void RemoveNote(EditorNoteData data) { }
    }

    // Editor-only helpers named by the game's attributes.
    public class PropertySorter : System.ComponentModel.ExpandableObjectConverter { }
    public class ColorFEditorController : System.Drawing.Design.UITypeEditor { }
    public class EscapedStringEditor : System.Drawing.Design.UITypeEditor { }
    public class TrueEngineSerializableEditableCollectionEditor<T> : System.Drawing.Design.UITypeEditor { }

    public class TrueEngineSerializableEditableCollection : System.Collections.IEnumerable
    {
        readonly List<object> items = new List<object>();
        public int Count { get { return items.Count; } }
        public void Add(object item) { items.Add(item); }
        public System.Collections.IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public TrueEngineSerializableEditableCollection GetDeepCopy()
        {
            var copy = new TrueEngineSerializableEditableCollection();
            foreach (var item in items)
            {
                var clone = Activator.CreateInstance(item.GetType());
                ClassSerializer.DeserializeFromString(ClassSerializer.Serialize(item), clone);
                copy.Add(clone);
            }
            return copy;
        }
    }
}
