/*
 * Point lights that play the electric-light blink sound. Two editor-placeable presets are
 * provided: red and yellow, both starting at the origin with radius 1000 and intensity 2.
 */
using AdvanceMath;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;
using TE.Animations;

namespace TheSwapper
{
	public class LightPointImpl : LightPoint
	{
		public LightPointImpl(Vector3D position, float radius, ColorF color, float intensity)
			: base(position, radius, color, intensity)
		{
			this.blinkingSound = Program.Assets.sndElectricLightBlink;
		}
	}

	[Editable("LightPointRed", EditorImageName = "pointlightred_editoricon", Group = "Lights")]
	public class LightPointRed : LightPointImpl
	{
		public LightPointRed()
			: base(Vector3D.Zero, 1000, ColorF.Red, 2)
		{
		}
    }

	[Editable("LightPointYellow", EditorImageName = "pointlightyellow_editoricon", Group = "Lights")]
	public class LightPointYellow : LightPointImpl
	{
		public LightPointYellow()
			: base(Vector3D.Zero, 1000, ColorF.Yellow, 2)
		{
		}
	}
}
