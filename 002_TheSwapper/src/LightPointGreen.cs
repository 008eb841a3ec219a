/*
 * Editor-placeable green point light preset that hands a zero vector, 1000, ColorF.Green and 2 to
 * LightPointImpl.
 */
using TE.Graphics.Lighting;
using TE;
using AdvanceMath;
using TE.Graphics;

namespace TheSwapper
{
    [EditableAttribute("LightPointGreen", EditorImageName = "pointlightgreen_editoricon", Group = "Lights")]
    public class LightPointGreen : LightPointImpl
    {
        public LightPointGreen()
            : base(new Vector3D(), 1000, ColorF.Green, 2)
        {
        }
    }
}
