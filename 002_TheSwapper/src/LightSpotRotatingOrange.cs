/*
 * An editor-placeable rotating spot light that only supplies orange and 4 to the LightSpotRotating
 * constructor.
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
    [Editable("LightSpotRotatingOrange",
        EditorImageName="spotlightorange_editoricon", Group = "Lights:Rotating")]
    public class LightSpotRotatingOrange : LightSpotRotating
    {
        public LightSpotRotatingOrange()
            : base(Color.Orange, 4) { }
    }
}
