/*
 * A normal-mapped industrial pipe built from pipe_long_metal and drawn at double size; copying the
 * scale to the shader object keeps the drawn texture matched to the entity.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("PipeLongMetal",
        EditorImageName = "pipe_long_metal",
        Group = "Static:Industrial")]
    public class PipeLongMetal : CustomEntityNormalmapped
    {
        public PipeLongMetal()
            : base("pipe_long_metal")
        {
            Scale = new Vector2D(2, 2);
            ShaderTextureObj.Scale = Scale;
        }
    }
}
