/*
 * A textured physics wheel for the cart that is scaled 2.5 times, given friction 4, placed at
 * ZPosition -11 and given its own audio material.
 */
using AdvanceMath;
using TE;

namespace TheSwapper {
	public class CartWheel : PhysicalizedTextured {

		public CartWheel(Vector3D position, float density) : base(GraphicsManager.GetShaderTexture("cart_wheel"), position, 70, density, PhysicsCollisionGroup.Default, true) {
			Scale = new Vector2D(2.5f, 2.5f);
			PhysicsBody.Friction = 4;
			ZPosition = -11;

			SetAudioMaterial(Program.Assets.physicsMaterialCartWheel);
		}
	}
}
