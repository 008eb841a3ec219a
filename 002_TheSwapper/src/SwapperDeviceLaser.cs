/*
 * A world-pass entity for the swapper device laser. It holds its game controller plus a start and
 * an end point and is flagged to update and render always, while its Update and Draw do no work.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
	public class SwapperDeviceLaser: Entity
	{
		private readonly ITexture texLaser = GraphicsManager.GetTexture("swapperdevice_laser");
		
		public Vector2D start;
		private Vector2D end;
		
		private readonly GameControllerBaseImpl gameController;

		public SwapperDeviceLaser(GameControllerBaseImpl gameController)
		{
			this.gameController = gameController;
			
			this.RenderMoment = RenderMoment.World;
			
			isRenderedAlways = true;
			isUpdatedAlways = true;
			isRenderedAlways = true;
		}
		
		public override void Update( float deltaTime, float realDeltaTime )
		{
		}
		
		public override void Draw()
		{
		}
	}
}
