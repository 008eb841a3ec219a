/*
 * Editor-placeable static prop that draws the wire_hanging1 texture at three times its size, and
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
	#region [ WireHanging1 ]

	[Editable("WireHanging1", EditorImageName="wire_hanging1", Group = "Static:Industrial")]
	public class WireHanging1 : Prop
	{
		public WireHanging1()
			: base(GraphicsManager.GetTexture("wire_hanging1"))
		{
			this.Scale = new Vector2D(3, 3);
			this.TexturedDrawList.Items[0].Scale = this.Scale;
		}
	}
	#endregion
}
