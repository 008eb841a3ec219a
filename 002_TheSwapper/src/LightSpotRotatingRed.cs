/*
 * Rotating spotlight preset in red with intensity 4, which can be placed in the editor.
 */
using TE;

namespace TheSwapper
{
	[Editable("LightSpotRotatingRed", EditorImageName = "spotlightred_editoricon", Group = "Lights:Rotating")]
	public class LightSpotRotatingRed : LightSpotRotating
	{
		public LightSpotRotatingRed () : base (ColorF.Red, 4)
		{
			
		}
	}
}
