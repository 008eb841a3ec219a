// Engine stand-in (not the real engine): Graphics. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class GraphicsManager { }
    public class Light : Entity { }
    public interface ITexture { }
    public interface ITextStyle { }
    public enum BlendingMode { }
    public class ShaderTextureRenderData { }
    public enum TextAlignment { }
    public class LightPoint : Light { }
    public enum RenderMoment { }
    public interface IShaderTexture { }
    public class LineRenderHelper { }
    public class Distorter : Entity { }
    public class LightSpot : Light { }
    public class GraphVisualizer { }
    public interface ILinkedShader { }
    public enum RenderMode { }
    public class ParticleSystem { }
    public enum ShapeDrawMode { }
    public class TextBgRenderHelper { }
    public interface IModelRenderBatch { }
    public class ShaderManager { }
    public class TextManager { }
    public class TextureRenderData { }
    public class DisplayConfig { }
    public class SelfIlluminatingParticle : Entity { }
    public struct VertexPositionTexcoordNormalScale { }
    public enum GfxSetting { }
    public class FogParticle : Entity { }
    public class LensFlareEntityOld : Entity { }
    public class DisplayHelper { }
    public class TextureStreamManager { }
    public class RendererLoadbarState { }
    public class OcclusionQuery { }
    public class ParticleEmitter : Entity { }
    public enum BeginModeEnum { }
    public class TextureSettings { }
    public class FrustumCullerRadar { }
    public class PreRenderTask { }
    public class BatchLinkedShader { }
    public class BatchLinkedShaderManager { }
    public enum Intersection { }
    public enum OcclusionQueryState { }
    public enum ParticleRenderMoment { }
    public enum TextureWrappingMode { }
    public interface ISelfIlluminatingParticle { }
}

namespace TE.OpenGL
{
    public static class GL_StateMachine { }
}
