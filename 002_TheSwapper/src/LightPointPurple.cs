/*
 * Editor-placeable point light at the origin with radius 1000, magenta color (1, 0, 1) and
 * intensity 2.
 */
namespace TheSwapper
{
    using AdvanceMath;

    using TE;

    [Editable("LightPointPurple", EditorImageName = "pointlightpurple_editoricon", Group = "Lights")]
    public class LightPointPurple : LightPointImpl
    {
        public LightPointPurple()
            : base(Vector3D.Zero, 1000, new ColorF(1, 0, 1, 1), 2)
        {
        }
    }
}
