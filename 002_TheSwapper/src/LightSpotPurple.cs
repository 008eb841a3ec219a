/*
 * Editor-placeable purple spot light preset that hands a zero vector, 1000, color (1, 0, 1, 1) and
 * 4 to LightSpotImpl.
 */
using TE.Graphics.Lighting;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [EditableAttribute("LightSpotPurple", EditorImageName = "spotlightpurple_editoricon", Group = "Lights")]
    public class LightSpotPurple : LightSpotImpl
    {
        public LightSpotPurple()
            : base(new Vector3D(), 1000, new ColorF(1, 0, 1, 1), 4)
        {
        }
    }
}
