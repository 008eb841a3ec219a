/*
 * An editor-placeable door that adds only two things to DoorImpl: a fixed 128 by 128 bounding
 * rectangle, and in the editor a behaviour that stops it being scaled, so that size stays fixed.
 */
using TE;
using TE.MathsHelpers;
using TE.Graphics;
using TE.SceneGraph;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    [EditorIcon("door_editoricon")]
    [Editable("DoorInvisible",
        Info = "A door that can't be seen",
        EditorImageName = "door_editoricon", Group = "Dynamic:Doors")]
    public class DoorInvisible : DoorImpl
    {
        public DoorInvisible()
            : base()
        {
            BoundingShape = new OBRect2D(0, 0, 128, 128, 64, 64, 0, 0);

            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;               
            }
        }
    }
}
