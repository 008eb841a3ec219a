// Engine stand-in (not the real engine): Scene. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class Entity { }
    public class EditableAttribute : Attribute { }
    public class SceneManager { }
    public enum FadeState { }
    public class Scene { }
    public class EditorCustomBehaviour { }
    public class ScriptSourceCode { }
    public interface ITriggable { }
    public class EditorIconAttribute : Attribute { }
    public class ScriptInstance { }
    public enum InterpolatorScales { }
    public interface IInitializable { }
    public class Interpolator { }
    public class TriggerMessage { }
    public class PropertyOrderAttribute : Attribute { }
    public class ScriptFunctions { }
    public class DynamicValue { }
    public interface IDontFlipXOnEditor { }
    public class Timeline { }
    public class FieldStaticInitAttribute : Attribute { }
    public class TrueEngineSerializableAttribute : Attribute { }
    public enum EntityGeometryPreBatchingType { }
    public class TransformationAttachmentHandler { }
    public class PolygonEntityData { }
    public class TriggerHelper { }
    public class CustomEntityTextured : Entity { }
    public class LogicEntity : Entity { }
    public class CullingSystemBruteForce { }
    public class ProgressAnimatedEntity : Entity { }
    public class ValueSource { }
    public class Prop : Entity { }
    public interface ITrigger { }
    public class Delay { }
    public class ScaleModifiesRadiusInEditorEntity : Entity { }
    public class NormalMappedProp : Entity { }
    public class EditorManager { }
    public interface IPostInitializable { }
    public enum TriggerMessageType { }
    public class AlwaysUpdatedRendered : Entity { }
    public class LevelStaticMeshHandler { }
    public class ClassSerializer { }
    public class EscapedStringEditor { }
    public class TrueEngineSerializableEditableCollection { }
    public interface IFadeable { }
    public interface IPolygonEntity { }
    public interface ITransformationAttachable { }
    public class LevelFile { }
    public class TargetNode { }
    public class BoolWithDefaultState { }
    public interface IScriptableCharacter { }
    public class ColorFEditorController { }
    public class HudEntity : Entity { }
    public enum EditorLevelNoteStatus { }
    public delegate void NowShadowLayerColorsCanBeAskedDelegate(float deltaTime, float realDeltaTime);
    public interface ITrueEngineSerializableEditableCollectionItem { }
    public class SerializationManager { }
    public class UpdateManager { }
    public interface IGlobalInitializable { }
    public interface IMorphableCamera { }
    public interface IScriptItem { }
    public interface ITrueEngineSerializableDataType { }
    public class PropertySorter { }
    public class TrueEngineSerializableEditableCollectionEditor<T> { }
    public class EditorNoteData { }
}
