/*
 * Provides an editor-placeable entity that shows one normal-mapped shader texture chosen by key.
 * Setting the Texture property looks up the texture. Only when the lookup succeeds does it rebuild
 * the render data, the bounding rectangle and the normal-mapped draw list together. Update then
 * copies position, scale and angle onto that render data every frame. In the editor, a
 * grid-snapping behaviour is created at construction, and the texture setter later switches
 * snapping on or off.
 */
using AdvanceMath;
using System;
using TheSwapper;
using System.Reflection;
using System.ComponentModel;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;
using TE.Animations;

namespace TheSwapper
{
	#region [ CustomEntityNormalmapped ]
	
	[Obfuscation(Feature = "properties renaming")]
	[Editable("CustomEntityNormalmapped", Info = "Used to import custom normalmaps to the game.", Group = "Custom Entity Bases")]
	public class CustomEntityNormalmapped : ProgressAnimatedEntity
	{
		private IShaderTexture texture = null;
		string textureName = "";

		public CustomEntityNormalmapped()
			: base()
		{
			// In the editor the entity snaps to the grid by default. The texture setter may change
			// this later.
			if (Globals.inEditor)
			{
				this.EditorCustomBehaviour = new EditorCustomBehaviour();
				this.EditorCustomBehaviour.NeedsSnappingToGrid = true;
			}
		}

		public CustomEntityNormalmapped(string textureKey)
			: base()
		{
			// The texture is assigned before this constructor creates the editor behaviour.
			// Snapping is then set to true afterwards, overriding whatever the setter chose for
			// this key.
			this.Texture = textureKey;

			if (Globals.inEditor)
			{
				this.EditorCustomBehaviour = new EditorCustomBehaviour();
				this.EditorCustomBehaviour.NeedsSnappingToGrid = true;
			}
		}

		[Browsable(false)]
		public override EntityGeometryPreBatchingType GeometryPreBatchingType { get { return this.IsAnimated || !string.IsNullOrEmpty(this.EntityGroup) ? EntityGeometryPreBatchingType.None : EntityGeometryPreBatchingType.Entity; } }

		[Editable("Texture")]
		public string Texture
		{
			get
			{
				return this.textureName;
			}
			set
			{
				// Assigning the same key again does nothing. An unknown key clears the texture
				// field and turns snapping off, but keeps the previous name and render data.
				if (!string.Equals(this.textureName, value))
				{
					this.texture = GraphicsManager.GetShaderTexture(value, true);
					if (this.texture != null)
					{
						this.textureName = value;
						this.ShaderTextureObj = new ShaderTextureRenderData(this.texture);
						// The rectangle is sized from the texture at the current position and
						// angle, then given the entity's current scale.
						this.BoundingShape = OBRect2D.FromTexture(this.texture, this.Position, this.ZAngle);

						this.BoundingShape.XScale = this.XScale;
						this.BoundingShape.YScale = this.YScale;

						// The list holds exactly one item, the new render data, so an earlier
						// texture stops being drawn.
						this.NormalmappedDrawList.Clear();
						this.NormalmappedDrawList.Add(this.ShaderTextureObj);

						if (this.EditorCustomBehaviour != null)
						{
							// Only the "spaceship_wall" texture keeps grid snapping on.
							this.EditorCustomBehaviour.NeedsSnappingToGrid = string.Equals(this.textureName, "spaceship_wall");
						}
					}
					else
					{
						if (this.EditorCustomBehaviour != null)
						{
							this.EditorCustomBehaviour.NeedsSnappingToGrid = false;
						}
					}
				}
			}
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// Nothing is updated until a texture has been set successfully.
			if (this.ShaderTextureObj != null)
			{
				// Set it up.
				this.ShaderTextureObj.Position = this.Position;
				this.ShaderTextureObj.Scale = this.Scale;
				this.ShaderTextureObj.Angle = this.ZAngle;
			}
		}

		public override string ToString()
		{
			return this.Position.ToString() + "  " + this.textureName;
		}
	}
	#endregion
}
