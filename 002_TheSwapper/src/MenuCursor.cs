/*
 * Draws a menu cursor texture at the mouse's world position, before the HUD, with a different
 * fourth draw argument while a web link button is hovered.
 */
using TE;

namespace TheSwapper {
	public class MenuCursor : AlwaysUpdatedRendered {
		private readonly ITexture tex;
		private readonly IInputStream input;
		private readonly MouseState mouse;

		public MenuCursor() {
			tex = GraphicsManager.GetTexture("pda_cursor");
			input = InputManager.GetInput(0);
			mouse = input.MouseState;
			RenderMoment = RenderMoment.PreHUD;
		}

		public override void Update(float deltaTime, float realDeltatime) {
			Position = mouse.WorldPosition.ToVector3D(this.ZPosition);
		}

		public override void Draw() {
			float scale = 0.5f;
			// When the input has mouse priority, the position is refreshed just before drawing, so
			// the cursor uses the newest mouse position rather than the one read in Update.
			if (input.MousePriority)
				input.UpdateMousePos();

			var pos = mouse.WorldPosition.ToVector3D(this.ZPosition);

			// The texture is offset by 3 units on both axes and drawn at half scale.
			tex.Draw(pos.X + 3, pos.Y + 3, 0f, (GuiButton.IsWebLinkHovered ? -15 : 0), scale, scale, ColorF.White, BlendingMode.Blend);
		}
	}
}
