/*
 * Editor-placeable static hanging lamp, normal-mapped and built from the "lamp_hanging" asset at
 * unit scale.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [Editable("LampHanging", EditorImageName = "lamp_hanging", Group = "Static:Industrial")]
    [Obfuscation(Feature = "properties renaming")]
    public class LampHanging : CustomEntityNormalmapped
    {
        public LampHanging()
            : base("lamp_hanging")
        {
            Scale = new Vector2D(1, 1);
            // The shader texture object gets the same scale, so its drawing matches the entity.
            ShaderTextureObj.Scale = Scale;
        }
    }
}
