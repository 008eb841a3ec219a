/*
 * An editor-placeable big metal crate. It is a textured physics prop with a square collision
 * shape, high friction, shadow casting and a metal audio material. When initialised it is pushed
 * back in depth.
 */
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
	[Editable("BoxMetalBig", EditorImageName = "box_metal_big", Group = "Physicalized")]
    [Obfuscation(Feature = "properties renaming")]
    public class BoxMetalBig : PhysicalizedTextured, IInitializable
    {
		private static readonly IShaderTexture texture = GraphicsManager.GetShaderTexture("box_metal_big");
		
        public BoxMetalBig()
			: base(texture, new Vector3D(), 490, 490, 0.6f, PhysicsCollisionGroup.TheEverythingElse, true)
        {
            PhysicsBody.Friction = 2f;
            
            // Half-extent of the collision square. Corners at ±240 give a 480-unit box, slightly
            // inside the 490-unit size passed to the base.
            float off = 240;
            IsShadowCaster = true;

            ShapePolyOrig = new AdvanceMath.Vector2D[]
            {
                new Vector2D(-off, -off), new Vector2D(off, -off), new Vector2D(off, off), new Vector2D(-off, off)
            };

            SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);
        }

        /// <summary>
        /// Sets Z to -6 only while Z is still 0, so a depth that was already set is kept.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            if (ZPosition == 0)
                ZPosition = -6;
        }
    }
}
