/*
 * An editor-placeable point light that differs from its base only by passing orange as its color.
 */
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.Databases;

namespace TheSwapper
{
    [Editable("LightPointOrange", EditorImageName = "pointlightorange_editoricon", Group = "Lights")]
    public class LightPointOrange : LightPointImpl
    {
        public LightPointOrange() : base(new Vector3D(), 1000, ColorF.Orange, 2)
        {

        }
    }
}
