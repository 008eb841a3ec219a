/*
 * Debug entity that prints the shadow layer colour under its position, plus whether SwapperDevice
 * accepts that colour for clone spawning and for swapper bullets. The scene's notifier calls
 * GetColorUpdate to sample the colour, and Draw prints the last sample. The same delegate instance
 * is added in the constructor and removed in Remove.
 */
using System.Reflection;
using AdvanceMath;
using TE;
using System.Collections.Generic;

namespace TheSwapper
{
	[Editable( "ShadowLayerDebugger", EditorImageName = "action_editoricon", Group = "Debug" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class ShadowLayerDebugger : Entity
	{
		private readonly NowShadowLayerColorsCanBeAskedDelegate shadowLayerUpdateDelegate;

		ColorF color;

		public ShadowLayerDebugger() : base()
		{
			shadowLayerUpdateDelegate = GetColorUpdate;
			SceneManager.CurrentScene.ShadowLayerColorsCanBeAskedNotifier += shadowLayerUpdateDelegate;
			RenderMoment = RenderMoment.BeforeShroudRendering;
		}

		public override void Draw()
		{
			bool clonesOK = SwapperDevice.IsColorOKForCloneSpawning( color );
			bool swappingOK = SwapperDevice.IsColorOKForSwapperBullet( color );
			
			string text = color.R + ",    " + color.G + ",    " + color.B + "     Spawning: " + clonesOK + "   Swapping : " + swappingOK;
			
			// A black copy is drawn first and a white copy 3 units over it, so the black shows as
			// a shadow.
			Program.Assets.fontDefault.DrawString( text, XPosition, YPosition, ZPosition, ColorF.Black, 3, 3, 0, TextAlignment.Center );
			Program.Assets.fontDefault.DrawString( text, XPosition + 3, YPosition + 3, ZPosition, ColorF.White, 3, 3, 0, TextAlignment.Center );
			base.Draw();
		}

		public void GetColorUpdate( float deltaTime, float realDeltaTime )
		{

			Vector2D pos = Position.ToVector2D();
			color = GameStateController.GetShadowLayerColorAtPoint( pos );

		}

		public override void Remove()
		{
			SceneManager.CurrentScene.ShadowLayerColorsCanBeAskedNotifier -= shadowLayerUpdateDelegate;
			base.Remove();
		}
	}
}
