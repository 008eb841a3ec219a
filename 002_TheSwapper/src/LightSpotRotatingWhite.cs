/*
 * Rotating spotlight preset in white with intensity 4, which can be placed in the editor.
 */
using TE;

namespace TheSwapper
{
	[Editable("LightSpotRotatingWhite", EditorImageName = "spotlight_editoricon", Group = "Lights:Rotating")]
	public class LightSpotRotatingWhite : LightSpotRotating
	{
		public LightSpotRotatingWhite () : base (ColorF.White, 4)
		{

		}
	}
}
