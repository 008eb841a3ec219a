/*
 * Editor-placeable spotlight preset that calls LightSpotImpl with fixed arguments: a zero
 * position, dark blue and two constant numbers.
 */
#region Using Directives

using AdvanceMath;
using TE;

#endregion

namespace TheSwapper
{
	[Editable( "LightSpotDarkBlue", Group = "Lights", EditorImageName = "spotlightblue_editoricon" )]
	public class LightSpotDarkBlue : LightSpotImpl
    {
        public LightSpotDarkBlue() : base( Vector3D.Zero, 1000, ColorF.DarkBlue, 4f ) { }
    }
}
