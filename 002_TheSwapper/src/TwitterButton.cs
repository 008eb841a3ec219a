/*
 * Provides a menu widget: a bird icon that slides out a panel of profile link buttons plus a
 * "created by" label. The constructor stacks the buttons downward from the icon, runs each once so
 * its bounds exist, and merges all corners into one padded rectangle. Each Update uses that
 * rectangle for hover once the panel has started to open, eases the panel and icon alpha toward
 * their targets, toggles the buttons, and plays a select sound on each hover change or click.
 * Clicking the bird or a button opens a page and minimises the window when fullscreen.
 */
using System.Collections.Generic;
using AdvanceMath;
using TE;
using TE.Graphics.RenderTargets;
using TE.MathExtensions;

namespace TheSwapper
{
	public class TwitterButton : AlwaysUpdatedRendered
	{
		private readonly ITexture texTweetBird = GraphicsManager.GetTexture( "tweetbird" );
		private readonly ITexture texDofMask = GraphicsManager.GetTexture( "menudofmask" );
		private readonly MouseState mouse;
		private readonly TranslatedString strIsCreatedBy = TranslationManager.GetWrapped( "iscreatedby" );
		private readonly OBRect2D boundingshapeFull;
		private bool isHovered;
		/// <summary>
		/// Previous-frame hover states. Comparing them with the current frame drives the enable
		/// toggles and sounds.
		/// </summary>
		private bool wasHovered;
		private bool wasHoveredBird;
		private float areaHoveredInterpolation;
		private float areaHoveredInterpolationBird;
		private readonly GuiButton isCreatedByText;
		private readonly List<GuiButton> buttons = new List<GuiButton>();

		private readonly string[] twitterHandles = new[] { "developer_one", "developer_two", "developer_three", "studio_account", "game_account" };

		public TwitterButton( Vector2D position )
		{
			RenderMoment = RenderMoment.AfterParticles;

			Position = position.ToVector3D();

			BoundingShape = OBRect2D.FromTexture( texTweetBird, Position, 0 );
			BoundingShape.XScale = 0.5f;
			BoundingShape.YScale = 0.5f;

			mouse = InputManager.GetMenuInput().MouseState;

			// Two corners per handle, two for the bird and two for the label. Five handles give
			// 14.
			Vector2D[] corners = new Vector2D[twitterHandles.Length * 2 + 2 + 2];

			corners[0] = BoundingShape.UpperLeftCorner;
			corners[1] = BoundingShape.LowerRightCorner;

			Bounds bounds = new Bounds();
			// Starts from minimum values so that ExpandBounds can grow the bounds from the first
			// corner.
			bounds.SetComponentsToMinimumValues();

			Vector3D buttonPos = Position;

			// The first row sits 45 units below the icon. Each row then steps down by 14 units, or
			// by 12 for the label.
			buttonPos.Y -= 90.0f / 2.0f;

			int j = 0;
			int cornerIndex = 2;
			foreach ( string twitterHandle in twitterHandles )
			{
				// The label is inserted just before the last handle's button.
				if ( j == twitterHandles.Length - 1 )
				{
					GuiButton isCreatedBy = new GuiButton( strIsCreatedBy, buttonPos, null, 1.0f, 0.3f );
					buttonPos.Y -= 12;

					// A zero-time update is run before the label's corners are read.
					isCreatedBy.Update( 0.0f, 0.0f );

					corners[cornerIndex++] = isCreatedBy.BoundingShape.UpperLeftCorner;
					corners[cornerIndex++] = isCreatedBy.BoundingShape.LowerRightCorner;
					isCreatedBy.IsWidgetEnabled = false;

					isCreatedByText = isCreatedBy;
					buttons.Add( isCreatedBy );
				}

				GuiButton button = new GuiButton( "\u000C@" + twitterHandle, buttonPos, null, 1.7f + j * 0.06f, 0.4f );
				// The click handler uses this index to look up the handle.
				button.CustomData = j;
				buttonPos.Y -= 14;
				button.IsWebLink = true;
				button.OnClicked += button_OnClicked;
				j++;

				button.Update( 0.0f, 0.0f );

				corners[cornerIndex++] = button.BoundingShape.UpperLeftCorner;
				corners[cornerIndex++] = button.BoundingShape.LowerRightCorner;

				buttons.Add( button );
			}

			PolygonMath.ExpandBounds( bounds, corners );
			// Pads the merged bounds by 20 on the top, left and bottom and by 10 on the right.
			bounds.Top -= 20;
			bounds.Right += 10;
			bounds.Left -= 20;
			bounds.Bottom += 20;

			boundingshapeFull = new OBRect2D( bounds );
		}

		public override void Update( float deltaTime, float realDeltaTime )
		{
			Vector3D realMousePos = GraphicsManager.Camera.MouseToWorldPoint( mouse.Position, ZPosition ).ToVector3D( ZPosition );

			bool hoveredBird = BoundingShape.CollidesWith( realMousePos );

			// While the panel is under 0.15 open, only the bird starts hover. After that, the
			// whole padded rectangle keeps it.
			if ( areaHoveredInterpolation < 0.15f )
			{
				isHovered = hoveredBird;
			}
			else
			{
				isHovered = boundingshapeFull.CollidesWith( realMousePos );
			}

			// Eases toward 1 at rate 10 when hovered and back toward 0 at rate 3.
			areaHoveredInterpolation = Matf.InterpolateTowardsValue( areaHoveredInterpolation, isHovered ? 1.0f : 0.0f,
			                                                         realDeltaTime, isHovered ? 10 : 3 );

			// The bird's target is 1 over the bird, 0.4 over the panel only, and 0 otherwise.
			areaHoveredInterpolationBird = Matf.InterpolateTowardsValue( areaHoveredInterpolationBird,
			                                                             hoveredBird ? 1.0f : isHovered ? 0.4f : 0.0f,
			                                                             realDeltaTime, isHovered || hoveredBird ? 12 : 6 );

			foreach ( GuiButton button in buttons )
			{
				Vector3D pos = button.RelativePosition;
				// Moves each button left by up to 250 units, depending on how far the panel is
				// open. Y is left as set at construction.
				pos.X = XPosition - texTweetBird.Size.X * 0.25f - 250 * Matf.CosineSmooth( 1.0f - areaHoveredInterpolation );
				button.RelativePosition = pos;
			}

			if ( isHovered != wasHovered )
			{
				foreach ( GuiButton button in buttons )
				{
					button.IsWidgetEnabled = isHovered;
				}
			}

			if ( isHovered )
			{
				if ( isHovered != wasHovered )
				{
					ISoundPlayer player;

					player = SoundManager.PlaySound( GuiManager.CurrentGuiStyle.sndSelect, new Vector3D() );
					player.PlaybackSpeed = 1.6f;
				}
			}

			if ( hoveredBird != wasHoveredBird )
			{
				GuiButton.IsWebLinkHovered = hoveredBird;

				// Plays only when the bird is entered while the panel was already hovered, so
				// opening from the bird plays just the 1.6 sound.
				if ( hoveredBird && wasHovered )
				{
					ISoundPlayer player;

					player = SoundManager.PlaySound( GuiManager.CurrentGuiStyle.sndSelect, new Vector3D() );
					player.PlaybackSpeed = 1.66f;
				}
			}

			if ( hoveredBird && mouse.IsJustPressed( MouseButton.Left ) )
			{
				ISoundPlayer player;

				player = SoundManager.PlaySound( GuiManager.CurrentGuiStyle.sndSelect, new Vector3D() );
				player.PlaybackSpeed = 1.72f;
				OpenLink( "https://twitter.com/game_account" );
			}

			// Stored last, so the comparisons above see the previous frame.
			wasHovered = isHovered;
			wasHoveredBird = hoveredBird;

			// The enable loop above also enables the label, so the label is switched back off on
			// every frame.
			isCreatedByText.IsWidgetEnabled = false;

			base.Update( deltaTime, realDeltaTime );
		}

		public override void Draw()
		{
			if ( GraphicsManager.RenderingMode == RenderMode.World )
			{
				const float SCALE = 0.4f;

				float darkAlpha = 0.2f * areaHoveredInterpolation;

				// Darkens the panel rectangle with up to 0.2 alpha as it opens.
				Vector2D[] corners = boundingshapeFull.GetCornerArray();

				GraphicsManager.Core.DrawQuad( corners[0], corners[1], corners[2], corners[3],
				                               new ColorF( 0, 0, 0, darkAlpha ) );

				// The bird's alpha runs from 0.3 to 0.8 with its hover interpolation.
				float normalAlpha = Matf.CosineInterpolate( 0.3f, 0.8f, areaHoveredInterpolationBird );
				texTweetBird.Draw( position.X, position.Y, position.Z, 0, SCALE, SCALE,
				                   new ColorF( 1, 1, 1, normalAlpha ) );
			}
			else
			{
				// Every rendering mode other than World draws only this mask texture, at scale 8.
				texDofMask.Draw( XPosition, YPosition, 0, 0, 8, 8, ColorF.White, BlendingMode.Normal );
			}
		}

		private void button_OnClicked( GuiButton button )
		{
			OpenLink( "https://twitter.com/" + twitterHandles[button.CustomData] );
		}

		private void OpenLink( string url )
		{
			WebBrowserOpener.Open( url );

			// In fullscreen the window is minimised so the opened page can be seen.
			if ( ProfileManager.CommonSettingsProfile.IsFullscreen )
			{
				Globals.RenderWindow.Minimize();
			}
		}
	}
}
