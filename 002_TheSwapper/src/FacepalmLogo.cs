/*
 * Editor-placeable cutscene entity that draws the facepalmlogo texture centered on the render
 * window's projection area after post-processing, scaled by the entity scale, and is updated and
 * rendered regardless of visibility.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("FacepalmLogo", EditorImageName="facepalmlogo", Group = "Cutscenes")]
    public class FacepalmLogo : Entity
    {
    	public FacepalmLogo()
    	{
    		this.RenderMoment = RenderMoment.PostFx;
    		this.BoundingShape = OBRect2D.FromTexture(texture, Vector3D.Zero, 0);
    		this.isRenderedAlways = true;
            this.isUpdatedAlways = true;
    	}

    	public override void Draw()
    	{
    		// The texture is skipped only when the blend alpha is zero; the readonly white color
    		// with alpha 1 draws it untinted.
    		if (colorBlend.A > 0)
                texture.Draw(Globals.RenderWindow.ProjectionSize.X * 0.5f, Globals.RenderWindow.ProjectionSize.Y * 0.5f, 0, 0, XScale, YScale, colorBlend, BlendingMode.Default);
    	}

        [Editable("VisibleDistance")]
        public float VisibleDistance { get; set; }

    	readonly ITexture texture = GraphicsManager.GetTexture("facepalmlogo");
        readonly ColorF colorBlend = new ColorF(1, 1, 1, 1);
    }    
}
