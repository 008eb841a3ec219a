/*
 * A static metal pipe corner built as a normal-mapped entity from the pipe_corner_metal asset. It
 * starts at unit scale and copies that scale to the shader texture object.
 */
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.Graphics.EffectAffectors;
using TE.Graphics.CustomDrawables;
using TE.Audio;
using AdvanceMath.Geometry2D;


namespace TheSwapper
{
	[Editable( "PipeCornerMetal", EditorImageName = "pipe_corner_metal", Group = "Static:Industrial" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class PipeCornerMetal : CustomEntityNormalmapped
	{
		public PipeCornerMetal()
			: base( "pipe_corner_metal" )
		{
			Scale = new Vector2D( 1, 1 );
			ShaderTextureObj.Scale = Scale;
		}
	}
}
