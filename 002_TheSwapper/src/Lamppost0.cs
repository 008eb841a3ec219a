/*
 * Editor-placeable static prop that draws the lamppost0 texture at three times its size. The scale
 * is also copied onto its first textured draw item.
 */
using AdvanceMath;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;

namespace TheSwapper
{
	#region [ Lamppost0 ]

	[Editable("Lamppost0", EditorImageName="lamppost0", Group = "Static:Industrial")]
	public class Lamppost0 : Prop
	{
		public Lamppost0()
			: base(GraphicsManager.GetTexture("lamppost0"))
		{
			this.Scale = new Vector2D(3, 3);
			this.TexturedDrawList.Items[0].Scale = this.Scale;
		}
	}
	#endregion
}
