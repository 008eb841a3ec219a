/*
 * Static industrial prop drawn with the normal-mapped "pipe_end_metal" texture at double scale,
 * with the shader texture given the same scale.
 */
using TE;
using AdvanceMath;
using TE.Specialized;
using TE.Common;

namespace TheSwapper
{
    [Editable("PipeEndMetal", EditorImageName = "pipe_end_metal", Group = "Static:Industrial")]
    public class PipeEndMetal : CustomEntityNormalmapped
    {
        public PipeEndMetal()
            : base("pipe_end_metal")
        {
            this.Scale = new Vector2D(2, 2);

            ShaderTextureObj.Scale = Scale;
        }
    }
}
