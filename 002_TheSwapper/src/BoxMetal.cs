/*
 * Defines a grabbable physics box with a metal texture, a 110 by 110 square collision polygon,
 * shadow casting, friction 2 and the metal audio material, listed in the editor's Physicalized
 * group.
 */
using System.Reflection;
using TE;
using AdvanceMath;
using TE.Graphics;


namespace TheSwapper
{
    [Editable("BoxMetal", EditorImageName = "box_metal", Group = "Physicalized")]
    [Obfuscation(Feature = "properties renaming")]
    public class BoxMetal : GrabbablePhysicalizedBox, IInitializable
    {
        private static readonly IShaderTexture texture = GraphicsManager.GetShaderTexture("box_metal");

        public BoxMetal() : base(texture, new Vector3D(), 110 , 110, 3, PhysicsCollisionGroup.PhysicsObjects, 38, 38)
        {
            PhysicsBody.Friction = 2;
            IsShadowCaster = true;
            // Corners at ±55 give a square that matches the 110 by 110 size passed to the base
            // constructor.
            ShapePolyOrig = new[]{            new Vector2D(-55, -55),
    new Vector2D(55, -55),
    new Vector2D(55, 55),
    new Vector2D(-55, 55)};

            SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);
        }

        /// <summary>
        /// This Init is declared with new, so it hides the base Init; because the class lists
        /// IInitializable again, calls through that interface reach this method.
        /// </summary>
        public new void Init(GameControllerBase gameControllerThatInitializes)
        {
            // A ZPosition of 0 counts as unset, so the box moves to -1.1 before the base Init
            // runs; any other level value is kept.
            if (ZPosition == 0)
            {
                float normalindirection = -1.1f;
                ZPosition = normalindirection;
            }
            base.Init(gameControllerThatInitializes);
        }
    }
}
