using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("LightPointDodgerBlue",
        EditorImageName = "pointlightblue_editoricon",
        Group = "Lights")]
    public class LightPointDodgerBlue : LightPointImpl
    {
        /// <summary>
        /// Dodger blue point light created at the default position and placed by the editor.
        /// </summary>
        public LightPointDodgerBlue()
            : base(default(Vector3D), 1000, ColorF.DodgerBlue, 2)
        { }
    }
}
