/*
 * Editor-placeable preset that builds a LightSpotRotating with dark blue and 4f.
 */
using TE;

namespace TheSwapper
{
	[Editable("LightSpotRotatingDarkBlue", EditorImageName = "spotlightblue_editoricon", Group = "Lights:Rotating")]
	public class LightSpotRotatingDarkBlue : LightSpotRotating
	{
        public LightSpotRotatingDarkBlue()
			: base(ColorF.DarkBlue, 4f)
		{}
	}
}
