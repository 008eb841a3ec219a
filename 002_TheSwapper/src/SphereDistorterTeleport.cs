/*
 * A short-lived teleport distortion effect that stretches wider than tall each update while fading
 * from alpha 1, and removes itself once alpha drops below zero.
 */
using AdvanceMath;
using TE;

namespace TheSwapper {
	
	public class SphereDistorterTeleport : Distorter {

		//VARIABLES==========================
		float alpha;

		readonly ITexture texture = GraphicsManager.GetTexture("fx_distortion");
		//===================================


		public SphereDistorterTeleport(float xpos, float ypos, float zpos, float xScale, float yScale, float degreeAngle) {
			Position = new Vector3D(xpos, ypos, zpos);
			alpha = 1f;

			BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
			XScale = xScale;
			YScale = yScale;
			ZAngle = degreeAngle;

			isRenderedAlways = true;
		}


		public override void Update(float deltaTime, float realDeltatime) {
			// Scale grows with realDeltatime but alpha falls with deltaTime. At 0.15 per unit,
			// alpha reaches zero after about 6.7 units of deltaTime, so the effect lasts about
			// that long.
			XScale += 1.4f * realDeltatime;
			YScale += 0.5f * realDeltatime;
			alpha -= 0.15f * deltaTime;
			if (alpha < 0) Remove();
		}

		public override void Draw() {
			texture.Draw(XPosition, YPosition, ZPosition, ZAngle, XScale, YScale, 1f, 1f, 1f, alpha, BlendingMode.Normal);
		}

	}
}
