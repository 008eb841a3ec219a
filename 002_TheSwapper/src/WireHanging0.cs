/*
 * Editor-placeable static prop that draws the wire_hanging0 texture at three times its size, and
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
	#region [ WireHanging0 ]

	[Editable("WireHanging0", EditorImageName="wire_hanging0", Group = "Static:Industrial")]
	public class WireHanging0 : Prop
	{
		public WireHanging0()
			: base(GraphicsManager.GetTexture("wire_hanging0"))
		{
			this.Scale = new Vector2D(3, 3);
			this.TexturedDrawList.Items[0].Scale = this.Scale;
		}
	}
	#endregion
}
