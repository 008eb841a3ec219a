/*
 * A static editor prop that builds a normal-mapped entity from the pipe_middle_metal texture and
 * shows it at double scale.
 */
using AdvanceMath;
using TE;

namespace TheSwapper {
    [Editable(name: "PipeMiddleMetal", EditorImageName = "pipe_middle_metal", Group = "Static:Industrial")]
    public class PipeMiddleMetal : CustomEntityNormalmapped {
        public PipeMiddleMetal()
            : base("pipe_middle_metal") {

            Scale = new Vector2D(2f, 2f);
            // The scale is copied to the shader texture object as well, so the normal-mapped draw
            // uses the same size.
            ShaderTextureObj.Scale = Scale;
        }
    }
}
