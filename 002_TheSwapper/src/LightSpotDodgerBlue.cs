/*
 * Editor-placeable spot light at the origin, built with ColorF.DodgerBlue and the base values 1000
 * and 4.
 */
namespace TheSwapper
{
    using AdvanceMath;

    using TE;

    [Editable("LightSpotDodgerBlue", EditorImageName = "spotlightblue_editoricon", Group = "Lights")]
    public class LightSpotDodgerBlue : LightSpotImpl
    {
        public LightSpotDodgerBlue()
            : base(Vector3D.Zero, 1000, ColorF.DodgerBlue, 4)
        {
        }
    }
}
