/*
 * Builds a grabbable physics box for the cart. The base receives the shared cart texture, a 372 by
 * 56 size, the given density and the cart collision group. The constructor then sets the scale,
 * friction, depth, shadow casting and audio material, takes the collision polygon from the
 * texture's vertices, and rebuilds the grab rectangle.
 */
using TE;

namespace TheSwapper
{
    public class CartBody : GrabbablePhysicalizedBox
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="position">Entity's position in world space.</param>
        /// <param name="density">Density of the PhysicalEntity's body.</param>
        public CartBody(AdvanceMath.Vector3D position, float density)
            : base(texture,
                position,
                372,
                56,
                density,
                TE.PhysicsCollisionGroup.Cart,
                50, 0)
        {
            Scale = new AdvanceMath.Vector2D(2.0f, 1.4f);

            PhysicsBody.Friction = 0.3f;
            this.ZPosition = -8.0f;
            IsShadowCaster = true;

            ShapePolyOrig = texture.Texture.Vertices;

            this.SetAudioMaterial(Program.Assets.physicsMaterialCartBody);

            // Shrinks the grab rectangle by the border sizes from the base class. It is then
            // rebuilt with its origin at half its width and height, so it stays centred on the
            // body.
            grabCollisionRectW -= grabBoxBorderX;
            grabCollisionRectH -= grabBoxBorderY;

            grabCollisionRect = new TE.OBRect2D(0, 0, grabCollisionRectW, grabCollisionRectH, grabCollisionRectW * 0.5f, grabCollisionRectH * 0.5f, 0, 0);
        }

        /// <summary>
        /// The field is static, so it is set once, before any constructor runs. The base
        /// constructor call above depends on it already holding the texture.
        /// </summary>
        private static readonly TE.IShaderTexture texture = TE.GraphicsManager.GetShaderTexture("cart");
    }
}
