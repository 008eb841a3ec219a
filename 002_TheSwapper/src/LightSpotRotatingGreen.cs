/*
 * A rotating spot light preset for the editor, fixed to green by passing ColorF.Green and 4 to
 * LightSpotRotating.
 */
using TE;

namespace TheSwapper
{
	[Editable("LightSpotRotatingGreen", Group = "Lights:Rotating", EditorImageName = "spotlightgreen_editoricon")]
	public class LightSpotRotatingGreen : LightSpotRotating
	{
		public LightSpotRotatingGreen()
			: base(ColorF.Green, 4)
		{
		}
	}
}
