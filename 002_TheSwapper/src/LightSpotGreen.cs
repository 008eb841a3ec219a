/*
 * An editor-placeable spot light that only passes a default position, 1000, green and 4 to the
 * LightSpotImpl constructor.
 */
using TE;
using TE.MathsHelpers;
using AdvanceMath;
using TE.Graphics;
using TE.SceneGraph;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    [Editable("LightSpotGreen",
        EditorImageName = "spotlightgreen_editoricon", Group = "Lights")]
    public class LightSpotGreen : LightSpotImpl
    {
        public LightSpotGreen()
            : base(default(Vector3D), 1000, Color.Green, 4)
        { }
    }
}
