/*
 * Draws one normal-mapped texture that keeps spinning at a set rate. Setting Texture builds the
 * render data, bounding shape and draw list from the named texture. Update then grows an angle
 * each frame and copies it, with position and scale, to the render data and the bounding shape.
 * Init puts that angle back to StartZangle when a game controller initializes the entity.
 */
using System;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.Graphics;
using TE.MathLib;
using System.ComponentModel;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("CustomEntityNormalmappedRotating", Info = "Used to import custom normalmaps to the game.", Group = "Custom Entity Bases")]

    public class CustomEntityNormalmappedRotating : TE.ProgressAnimatedEntity, IInitializable
    {
        public CustomEntityNormalmappedRotating()
        {
            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.NeedsSnappingToGrid = true;
            }
        }

        /// <summary>
        /// Hidden from the property grid; the entity asks for normal-mapped pre-batching in every
        /// case.
        /// </summary>
        [Browsable(false)]
        public override TE.EntityGeometryPreBatchingType GeometryPreBatchingType
        {
            get
            {
                return EntityGeometryPreBatchingType.Normalmapped;
            }
        }
        string textureName = "";
        IShaderTexture texture;
        [Editable("Texture")]
        public string Texture
        {
            get { return textureName; }
            // An unknown name keeps the earlier name and render data but turns grid snapping off.
            // A found texture rebuilds the bounding shape at the current Position and ZAngle and
            // leaves its single render item as the draw list's only content.
            set
            {
                texture = GraphicsManager.GetShaderTexture(value,true);
                if (texture != null)
                {
                    textureName = value;
                    this.ShaderTextureObj = new ShaderTextureRenderData(texture);
                    this.BoundingShape = OBRect2D.FromTexture(texture, this.Position, this.ZAngle); 
                    
                    this.NormalmappedDrawList.Clear();
                    this.NormalmappedDrawList.Add(this.ShaderTextureObj);
                    if (EditorCustomBehaviour != null)
                    {
                        // Snapping stays on only for the texture named spaceship_wall.
                        EditorCustomBehaviour.NeedsSnappingToGrid = string.Equals(this.textureName, "spaceship_wall");
                    }
                }
                else
                {
                    if (EditorCustomBehaviour != null)
                    {
                        EditorCustomBehaviour.NeedsSnappingToGrid = false;
                    }
                }
            }
        }

        [Editable("RotationSpeed")]
        public float RotationSpeed { get; set; }

        [Editable("StartZangle")]
        public float StartZangle { get; set; }

        /// <summary>
        /// Rotation set from StartZangle in Init and grown in each Update; with RotationSpeed 2 and
        /// deltaTime 0.5, each frame adds 1.
        /// </summary>
        float angle;
        public override void Update(float deltaTime, float realDeltaTime)
        {
            angle += RotationSpeed * deltaTime;

            if (this.ShaderTextureObj != null)
            {
                this.ShaderTextureObj.Position = Position;
                this.ShaderTextureObj.Scale = Scale;
                this.ShaderTextureObj.Angle = angle;    
            }
            BoundingShape.Angle = angle;
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            angle = StartZangle;
        }

        public override string ToString()
        {
            return this.Position.ToString() + "  " + this.textureName;
        }
    }
}
