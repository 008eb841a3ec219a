/*
 * A yellow rotating spotlight for the editor's light group. It passes yellow and 4 to the base
 * rotating-spotlight constructor.
 */
using System.Xml.Serialization;
using System.Drawing.Design;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using TE;
using TE.Graphics;
using TE.Graphics.EffectAffectors;
using TE.Graphics.CustomDrawables;
using TE.Audio;


namespace TheSwapper
{
	[Editable( "LightSpotRotatingYellow", EditorImageName = "spotlightyellow_editoricon", Group = "Lights:Rotating" )]
	public class LightSpotRotatingYellow : LightSpotRotating
	{
		public LightSpotRotatingYellow()
            : base(ColorF.Yellow, 4)
		{
		}
	}
}
