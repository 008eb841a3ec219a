/*
 * A blue point light preset that only forwards a default position, the values 1000 and 2, and
 * ColorF.Blue to LightPointImpl.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("LightPointBlue",
        EditorImageName = "pointlightblue_editoricon",
        Group = "Lights")]
    public class LightPointBlue : LightPointImpl
    {
        public LightPointBlue()
            : base(default(Vector3D), 1000, ColorF.Blue, 2)
        { }
    }
}
