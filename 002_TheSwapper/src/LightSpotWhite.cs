/*
 * Editor-placeable white spotlight that only supplies fixed constructor arguments to
 * LightSpotImpl; all behaviour comes from the base class.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [Editable("LightSpotWhite", EditorImageName = "spotlight_editoricon", Group = "Lights")]
    public class LightSpotWhite : LightSpotImpl
    {
        public LightSpotWhite()
            : base(new Vector3D(), 1000, ColorF.White, 4)
        {
        }
    }
}
