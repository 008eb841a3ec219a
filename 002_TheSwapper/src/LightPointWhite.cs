using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("LightPointWhite",
        EditorImageName = "pointlight_editoricon",
        Group = "Lights")]
    public class LightPointWhite : LightPointImpl
    {
        /// <summary>
        /// White point light created at the default position and placed by the editor.
        /// </summary>
        public LightPointWhite()
            : base(default(Vector3D), 1000, ColorF.White, 2)
        { }
    }
}
