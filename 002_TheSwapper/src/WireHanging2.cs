/*
 * Editor-placeable static prop that draws the wire_hanging2 texture at three times its size, and
 * copies that scale onto its first draw item.
 */
using AdvanceMath;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;

namespace TheSwapper
{
	#region [ WireHanging2 ]

	[Editable("WireHanging2", EditorImageName="wire_hanging2", Group = "Static:Industrial")]
	public class WireHanging2 : Prop
	{
		public WireHanging2()
			: base(GraphicsManager.GetTexture("wire_hanging2"))
		{
			this.Scale = new Vector2D(3, 3);
			this.TexturedDrawList.Items[0].Scale = this.Scale;
		}
	}
	#endregion
}
