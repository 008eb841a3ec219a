/*
 * Extends a custom normal-mapped entity with one extra textured draw entry, whose texture, depth
 * test, blending, transparency, render moment and colour are editable. Every child property reads
 * and writes TexturedDrawList.Items[0]. Update places that entry at the entity position plus an
 * editable offset and copies the entity's scale and angle before the base update runs.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.MathExtensions;

namespace TheSwapper
{
	[Editable( "CustomEntityNormalmappedWithChildTexture", Info = "Used to import custom normalmaps to the game.", Group = "Custom Entity Bases" )]
	[Obfuscation( Feature = "properties renaming" )]
	public class CustomEntityNormalmappedWithChildTexture : CustomEntityNormalmapped
	{
		public CustomEntityNormalmappedWithChildTexture()
			: base()
		{
			// Creates the entry that all the child properties below treat as Items[0].
			TexturedDrawList.Add( TextureRenderData.Default() );
		}

		protected ITexture textureChild;
		protected string textureNameChild = "";

		[Category( "ChildTexture" )]
		[Editable( "ChildTexture" )]
		public string TextureChild
		{
			get { return textureNameChild; }
			set
			{
				// The second argument is passed as true. The name and the draw entry change only
				// when a texture comes back, so an unknown name leaves the previous texture drawn.
				textureChild = GraphicsManager.GetTexture( value, true );
				if ( textureChild != null )
				{
					textureNameChild = value;
					TexturedDrawList.Items[0].Texture = textureChild;
				}
			}
		}

		[Editable( "UseDepthTesting", DefaultValue = true )]
		[Category( "ChildTexture" )]
		public bool UseDepthTestingChild
		{
			get { return TexturedDrawList.Items[0].UseDepthTesting; }
			set { TexturedDrawList.Items[0].UseDepthTesting = value; }
		}

		[Category( "ChildTexture" )]
		[Editable( "BlendingMode", DefaultValue = BlendingMode.Normal )]
		public BlendingMode BlendingChild
		{
			get { return TexturedDrawList.Items[0].BlendingMode; }
			set { TexturedDrawList.Items[0].BlendingMode = value; }
		}

		[Editable( "IsTransparent", DefaultValue = false )]
		[Category( "ChildTexture" )]
		public bool IsTransparentChild
		{
			get { return TexturedDrawList.Items[0].IsTransparent; }
			set { TexturedDrawList.Items[0].IsTransparent = value; }
		}

		[Category( "ChildTexture" )]
		[Editable( "RenderMoment", DefaultValue = RenderMoment.BeforeParticles )]
		public RenderMoment RenderMomentChild
		{
			get { return TexturedDrawList.Items[0].RenderMoment; }
			set { TexturedDrawList.Items[0].RenderMoment = value; }
		}

		[Editable( "Color" )]
		[Editor( typeof ( ColorFEditorController ), typeof ( UITypeEditor ) )]
		[Category( "ChildTexture" )]
		public ColorF ColorChild
		{
			get { return TexturedDrawList.Items[0].BlendColor; }
			set { TexturedDrawList.Items[0].BlendColor = value; }
		}

		/// <summary>
		/// The cx, cy and cz offsets are added to the entity position on every Update. They are not
		/// scaled or rotated with the entity.
		/// </summary>
		[Editable( "cx", DefaultValue = 0.0f )]
		[Category( "ChildTexture" )]
		[PropertyOrder( 0 )]
		public virtual float ChildOffsetX { set; get; }

		

		[Editable( "cy", DefaultValue = 0.0f )]
		[Category( "ChildTexture" )]
		[PropertyOrder( 1 )]
		public virtual float ChildOffsetY { set; get; }

		

		[Editable( "cz", DefaultValue = 0.0f )]
		[Category( "ChildTexture" )]
		[PropertyOrder( 2 )]
		public virtual float ChildOffsetZ { set; get; }

		

		public override void Update( float deltaTime, float realDeltaTime )
		{
			// e.g. entity at (5, 5, 0) with offset (0, 10, -1) draws the child at (5, 15, -1).
			TexturedDrawList.Items[0].Position = Position + new Vector3D( ChildOffsetX, ChildOffsetY, ChildOffsetZ );
			TexturedDrawList.Items[0].Scale = Scale;
			TexturedDrawList.Items[0].Angle = ZAngle;
			// The child is placed before the base update runs.
			base.Update( deltaTime, realDeltaTime );
		}
	}
}
