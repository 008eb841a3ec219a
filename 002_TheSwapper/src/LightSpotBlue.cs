/*
 * Editor-placeable spot light at the origin, built with ColorF.Blue and the base values 1000 and
 * 4.
 */
namespace TheSwapper
{
    using AdvanceMath;

    using TE;

    [Editable("LightSpotBlue", EditorImageName = "spotlightblue_editoricon", Group = "Lights")]
    public class LightSpotBlue : LightSpotImpl
    {
        public LightSpotBlue()
            : base(Vector3D.Zero, 1000, ColorF.Blue, 4)
        {
        }
    }
}
