/*
 * Defines an editor-placed marker that draws an icon and a pulsing blue ring on the map at
 * RenderPosOnMap. The texture name can be changed in the editor. Each DrawOnMap call advances the
 * ring's size, and the icon and ring opacity follow the alpha of the colour the map passes in. The
 * marker always reports itself as visible on the map.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Editable( "MapIcon", EditorImageName = "action_editoricon", Group = "Game" )]
	[EditorIcon( "action_editoricon" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class MapIcon : Entity, IMapRenderableObject
	{
		public MapIcon()
		{
			Description = "";

			if ( Globals.inEditor )
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		private ITexture texture = GraphicsManager.GetTexture( "map_attentionicon" );
		private string textureName = "map_attentionicon";
		/// <summary>
		/// Shared by all instances and loaded once for the type.
		/// </summary>
		private static readonly ITexture texLightRing = GraphicsManager.GetTexture( "map_light_ring" );

		[Editable( "Texture", DefaultValue = "map_attentionicon" )]
		public string Texture
		{
			get { return textureName; }
			set
			{
				// An unknown name keeps both the old name and the old texture, so the getter still
				// reports the name of what is drawn.
				ITexture found = GraphicsManager.GetTexture( value, true );
				if ( found != null )
				{
					texture = found;
					textureName = value;
				}
			}
		}

		public Vector2D RenderPosOnMap { get; set; }

		private float lightRingScale;

		public void DrawOnMap( ref MapRenderableObjectRenderData data )
		{
			// The map's alpha, tripled and capped at 1, e.g. 0.2 gives 0.6 and anything from 1/3
			// up gives full opacity.
			float master = data.color.A;

			const float SCALE = 0.6f;

			float maxLight = 1.5f;
			float speed = 0.01f;

			// Advances 0.02 per call and wraps after passing 1.5, so one pulse takes about 75 map
			// draws.
			lightRingScale += speed * 2;
			if ( lightRingScale > maxLight )
			{
				lightRingScale -= maxLight;
			}

			ColorF color = new ColorF( 1.0f, 1.0f, 1.0f, Math.Min( master * 3, 1 ) );

			texture.Draw( RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, SCALE, SCALE, color );

			color = ColorF.DodgerBlue;
			color.A = Math.Min( master * 3, 1 );
			ColorF colorLightRing = color;
			// The ring fades as it grows. At scale 0.75 it loses half of full opacity, and near
			// 1.5 it is almost invisible.
			colorLightRing.A -= lightRingScale / maxLight;

			// Drawn at 1.5 times the ring value, so its largest drawn scale is 2.25.
			texLightRing.Draw( RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, lightRingScale * 1.5f, lightRingScale * 1.5f,
			                   colorLightRing );
		}

		[Editable( "Description" )]
		public string Description { set; get; }

		[Browsable( false )]
		public MapRenderableObjectInfo Info { set; get; }

		public bool ShouldBeVisibleOnMap { get { return true; } }
	}
}
