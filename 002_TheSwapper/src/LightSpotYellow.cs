/*
 * Editor-placeable preset that builds a LightSpotImpl at the origin with 1000f, yellow and 4f.
 */
using TE;

namespace TheSwapper
{
	[Editable("LightSpotYellow", EditorImageName = "spotlightyellow_editoricon", Group = "Lights")]
	public class LightSpotYellow : LightSpotImpl
	{
        public LightSpotYellow()
			: base(default(AdvanceMath.Vector3D), 1000f, ColorF.Yellow, 4f)
		{}
	}
}
