/*
 * Editor-placeable red spotlight that passes its colour, 1000 and 4.0 to the base light.
 */
using TE;
using TE.Content;
using AdvanceMath;

namespace TheSwapper
{
	[Editable("LightSpotRed", EditorImageName = "spotlightred_editoricon", Group = "Lights")]
	public class LightSpotRed : LightSpotImpl
	{
		public LightSpotRed()
			: base(new Vector3D(), 1000, ColorF.Red, 4.0f)
		{
		}
	}
}
