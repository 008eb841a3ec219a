/*
 * Editor-placeable metal backdrop built on the normal-mapped base, using the metal_panel texture
 * at double scale.
 */
using AdvanceMath;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;

namespace TheSwapper
{
	#region [ MetalPanel ]

	[Editable("MetalPanel", Info = "A shiny metallic-looking backdrop wall.", EditorImageName="metal_panel", Group = "Static:Industrial")]
	public class MetalPanel : CustomEntityNormalmapped
	{
		public MetalPanel()
			: base("metal_panel")
		{
			this.Scale = new Vector2D(2, 2);
			this.XScale = this.Scale.X;
			this.YScale = this.Scale.Y;
			// The base constructor already built the render data, so its scale is set here
			// directly as well.
			this.ShaderTextureObj.Scale = this.Scale;
		}
	}
	#endregion
}
