/*
 * Registers a circular side door with the level editor in the dynamic doors group; its behaviour
 * is DoorLogic's, as the constructor only defers to the base.
 */
using TE;
using System.Xml.Serialization;
using TE.Graphics;
using TE.Graphics.Materials;
using TE.ShaderObjects;
using TE.Interfaces;
using TE.TrueInputManager;
using TE.GameControllers;

using AdvanceMath;
using TE.MathStuff;
using TE.Collectibles;
using TE.Physics;
using TE.Resources;
using TE.SpecialCharacters;
using TE.GUI;
using TE.Sounds;

using Vector3 = AdvanceMath.Vector3D;

namespace TheSwapper
{
    [Editable("DoorCircularSide", EditorImageName = "door_circular_side_door", Group = "Dynamic:Doors")]
    public class DoorCircularSide : DoorLogic
    {
        public DoorCircularSide()
        : base()
        {
        }
    }
}
