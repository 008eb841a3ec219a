/*
 * Game spotlight that passes the given color and intensity to LightSpot together with fixed base
 * arguments, and assigns the electric-light blink sound. LightSpotOrange is an orange preset with
 * intensity 4 that can be placed in the editor.
 */
using AdvanceMath;
using TE;
using TE.Editor;
using TE.Graphics;
using TE.Physics;

namespace TheSwapper
{
	public class LightSpotImpl : LightSpot
	{
		public LightSpotImpl(Vector3D position, float radius, ColorF color, float intensity)
			: base(Vector3D.Zero, 1000, new Vector3D(90, 0, 0), 35, 45, color, intensity)
		{
			blinkingSound = Program.Assets.sndElectricLightBlink;
		}
	}
	
	[Editable("LightSpotOrange", EditorImageName = "spotlightorange_editoricon", Group = "Lights")]
	public class LightSpotOrange : LightSpotImpl
	{
		public LightSpotOrange () : base (Vector3D.Zero, 1000, ColorF.Orange, 4)
		{

		}
	}
}
