/*
 * Editor-placeable static prop that draws the metal_structure0 texture at three times its size,
 * and copies that scale onto its first draw item.
 */
using AdvanceMath;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;

namespace TheSwapper
{
	#region [ MetalStructure0 ]

	[Editable("MetalStructure0", EditorImageName="metal_structure0", Group = "Static:Industrial")]
	public class MetalStructure0 : Prop
	{
		public MetalStructure0()
			: base(GraphicsManager.GetTexture("metal_structure0"))
		{
			this.Scale = new Vector2D(3, 3);
			this.TexturedDrawList.Items[0].Scale = this.Scale;
		}
	}
	#endregion
}
