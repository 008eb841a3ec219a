/*
 * An editor-placeable static metal box that only passes the "box_metal" name to the normal-mapped
 * custom entity base.
 */
using TE;
using TE.MathsHelpers;
using TE.Serialization;
using AdvanceMath;

using AdvanceMath.Geometry2D;
using TE.Physics;

namespace TheSwapper
{
    [Editable("BoxMetalNonPhysicalized", EditorImageName = "box_metal", Group = "Static:Industrial")]
    public class BoxMetalNonPhysicalized : CustomEntityNormalmapped
    {
        public BoxMetalNonPhysicalized()
            : base("box_metal")
        {
        }
    }
}
