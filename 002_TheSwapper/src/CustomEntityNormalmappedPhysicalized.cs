/*
 * Editor-placed normal-mapped entity whose Texture supplies its rendering and whose ShapeType
 * selects the physics body that Init builds: a rectangle, a sphere, or a polygon taken from the
 * texture's vertices. The Texture setter loads the shader texture and rebuilds the draw item and
 * bounding rectangle. Update keeps that draw item and the grab rectangle following the body's
 * position, angle and scale. Init removes the entity when the chosen shape can't be built.
 * Grabbable rectangles get a grab rectangle, inherited from the grabbable wrapper, whose corners
 * become the grab positions.
 */
namespace TheSwapper
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using AdvanceMath;

    using TE;

    [Obfuscation(Feature = "properties renaming"), Editable("CustomEntityNormalmappedPhysicalized", Info = "Used to import custom normalmaps to the game.", Group = "Custom Entity Bases")]
    public class CustomEntityNormalmappedPhysicalized : CustomEntityPhysicalizedGrabbableWrapper, IInitializable, IDontFlipXOnEditor
    {
        public static readonly float startWidth = 128f;

        public static readonly float startHeight = 128f;

        private readonly PhysicsMaterialType material;

        private readonly float restitution;

        private readonly float friction = 3f;

        private IShaderTexture texture;

        private string textureName = "";

        private PhysicalizedNormalMappedShapeType shapeType;

        public bool edited = true;

        public CustomEntityNormalmappedPhysicalized()
        {
            // Placeholder 128 by 128 bounding rectangle, used until a texture is set and the
            // Texture setter replaces it with the texture's own size.
            this.BoundingShape = new OBRect2D(this.XPosition, this.YPosition, startWidth, startHeight, startWidth * 0.5f, startHeight * 0.5f, this.ZPosition, this.ZAngle);
            this.Density = 1f;
            this.Friction = 1f;
            this.PhysicsSizeMultipliedWithScale = true;
            this.IsGrabbableIfIsRectangle = true;
            this.PositionCanBeReseted = true;
            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.NeedsSnappingToGrid = true;
            }
        }

        [Editable("ShapeType"), Category("Physics")]
        public PhysicalizedNormalMappedShapeType ShapeType
        {
            get
            {
                return this.shapeType;
            }

            set
            {
                // In the editor, PolyFromTexture is refused unless the current texture has polygon
                // vertices; outside the editor every value is accepted. The Texture setter makes
                // the matching check from the other side, so in the editor the order in which
                // these two properties are set decides which value is kept.
                if (!Globals.inEditor || value != PhysicalizedNormalMappedShapeType.PolyFromTexture || (this.texture != null && this.texture.Texture.Vertices != null))
                {
                    this.shapeType = value;
                }
            }
        }

        [Editable("RectW", DefaultValue = 0), Category("Physics")]
        public float RectangleWidth { get; set; }

        [Editable("RectH", DefaultValue = 0), Category("Physics")]
        public float RectangleHeight { get; set; }

        [Editable("SphereRad", DefaultValue = 0), Category("Physics")]
        public float SphereRadius { get; set; }

        [Editable("PhysicsSizeMult", DefaultValue = true), Category("Physics")]
        public bool PhysicsSizeMultipliedWithScale { get; set; }

        /// <summary>
        /// Init subtracts this value from both the width and the height of the grab rectangle, e.g.
        /// a 128 by 128 body with a border of 8 gives a 120 by 120 grab rectangle.
        /// </summary>
        [Editable("GrabbableSizeOffset", DefaultValue = 0), Description("The amount of measurement unit the size of the entity's grabbing poly differs from the physics poly."), Category("Physics")]
        public float GrabbableSizeBorder { get; set; }

        [Editable("IsGrabbable", DefaultValue = true), Category("Physics")]
        public bool IsGrabbableIfIsRectangle { get; set; }

        [Editable("Texture"), Category("Physics")]
        public string Texture
        {
            get
            {
                return this.textureName;
            }

            set
            {
                // Assigning the name already in use does nothing, so there is no reload and no
                // rebuild of the draw list.
                if (!string.Equals(this.textureName, value))
                {
                    IShaderTexture loaded = GraphicsManager.GetShaderTexture(value, true);

                    if (loaded != null)
                    {
                        // A texture without vertices is rejected while the shape is
                        // PolyFromTexture. In that case, or when loading fails, the old texture
                        // and name are kept and only grid snapping is switched off.
                        if (this.shapeType != PhysicalizedNormalMappedShapeType.PolyFromTexture || loaded.Texture.Vertices != null)
                        {
                            this.texture = loaded;
                            this.textureName = value;
                            this.ShaderTextureObj = new ShaderTextureRenderData(this.texture);
                            this.BoundingShape = OBRect2D.FromTexture(this.texture, this.Position, this.ZAngle);
                            // The draw list is emptied first so that it holds only the current
                            // texture's render data.
                            this.NormalmappedDrawList.Clear();
                            this.NormalmappedDrawList.Add(this.ShaderTextureObj);
                            if (this.EditorCustomBehaviour != null)
                            {
                                // In the editor, grid snapping stays on only for the
                                // "spaceship_wall" texture.
                                this.EditorCustomBehaviour.NeedsSnappingToGrid = string.Equals(this.textureName, "spaceship_wall");
                            }

                            return;
                        }
                    }

                    if (this.EditorCustomBehaviour != null)
                    {
                        this.EditorCustomBehaviour.NeedsSnappingToGrid = false;
                    }
                }
            }
        }

        #region EntityBase

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);

            // ShaderTextureObj stays null until a texture has loaded successfully.
            if (this.ShaderTextureObj != null)
            {
                this.ShaderTextureObj.Position = this.Position;
                this.ShaderTextureObj.Angle = this.ZAngle;
                this.ShaderTextureObj.Scale = this.Scale;
            }

            // grabCollisionRect exists only after Init has built a grabbable rectangle. It is
            // created at the origin with no angle, and this is where it gets its position.
            if (this.grabCollisionRect != null)
            {
                this.grabCollisionRect.XPos = this.XPosition;
                this.grabCollisionRect.YPos = this.YPosition;
                this.grabCollisionRect.Angle = this.ZAngle;
            }
        }

        public override string ToString()
        {
            return this.Position.ToString() + "  " + this.textureName;
        }

        #endregion

        #region Implementation of IInitializable

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            switch (this.shapeType)
            {
                case PhysicalizedNormalMappedShapeType.Rectangle:
                    // Example: RectangleWidth 64 with XScale 2 and scaling on gives a width of
                    // 128. If either side ends up under 1 unit, the entity is removed and no body
                    // is created.
                    float width = this.RectangleWidth;
                    float height = this.RectangleHeight;
                    if (this.PhysicsSizeMultipliedWithScale)
                    {
                        width *= this.XScale;
                        height *= this.YScale;
                    }

                    if (width < 1 || height < 1)
                    {
                        this.Remove();
                    }
                    else
                    {
                        this.CreateRectangle(this.Position, width, height, this.Density, PhysicsCollisionGroup.Character, true);
                        this.IsShadowCaster = true;
                        // ShapePolyOrig uses the unscaled RectangleWidth and RectangleHeight, even
                        // when the physics body was built with the scaled size.
                        this.ShapePolyOrig = new[] { new Vector2D(-this.RectangleWidth / 2f, -this.RectangleHeight / 2f), new Vector2D(this.RectangleWidth / 2f, -this.RectangleHeight / 2f), new Vector2D(this.RectangleWidth / 2f, this.RectangleHeight / 2f), new Vector2D(-this.RectangleWidth / 2f, this.RectangleHeight / 2f) };
                        if (this.IsGrabbableIfIsRectangle)
                        {
                            // The grab rectangle starts from the possibly scaled physics size, not
                            // from the raw editor values.
                            width -= this.GrabbableSizeBorder;
                            height -= this.GrabbableSizeBorder;
                            this.grabCollisionRect = new OBRect2D(0, 0, width, height, width * 0.5f, height * 0.5f, 0, 0);
                        }
                    }

                    break;
                case PhysicalizedNormalMappedShapeType.Sphere:
                    float radius = this.SphereRadius;
                    if (this.PhysicsSizeMultipliedWithScale)
                    {
                        // The larger scale axis is used, e.g. a radius of 10 with scale (1, 3)
                        // becomes 30.
                        radius *= (float)Math.Max(this.XScale, this.YScale);
                    }

                    if (radius < 1)
                    {
                        this.Remove();
                    }
                    else
                    {
                        this.CreateSphere(this.Position, radius, this.Density, PhysicsCollisionGroup.Character, true);
                    }

                    break;
                case PhysicalizedNormalMappedShapeType.PolyFromTexture:
                    // Without loaded texture vertices no polygon body can be built, so the entity
                    // is removed.
                    if (this.texture == null || this.texture.Texture == null || this.texture.Texture.Vertices == null)
                    {
                        this.Remove();
                        break;
                    }

                    var vertices = this.texture.Texture.Vertices;
                    int count = vertices.Length;
                    var scale = this.Scale;
                    if (this.PhysicsSizeMultipliedWithScale)
                    {
                        // The vertices are copied before scaling so that the texture's own vertex
                        // array is left unscaled. At scale (1, 1) the texture's array is passed as
                        // it is.
                        if (scale.X != 1 || scale.Y != 1)
                        {
                            var vertices2 = new Vector2D[count];
                            Array.Copy(vertices, vertices2, vertices.Length);
                            PolygonMath.ScaleVertices(ref vertices2, ref scale);
                            vertices = vertices2;
                        }
                    }

                    this.CreateBodyFromPoly(this.Position, vertices, this.Density, PhysicsCollisionGroup.Character, true);
                    this.IsShadowCaster = true;
                    // ShapePolyOrig keeps the texture's unscaled vertices, not the scaled copy
                    // used for the body.
                    this.ShapePolyOrig = this.texture.Texture.Vertices;
                    break;
                // Any other shape value builds no body and leaves the entity in place.
                default:
                    return;
            }
        }

        #region Misc

        public void OnFlipXScale()
        {
        }

        public bool IsXPosFlipped
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Collision shape.
        /// </summary>
        public enum PhysicalizedNormalMappedShapeType
        {
            Rectangle,
            Sphere,
            PolyFromTexture
        }

        #endregion

        #endregion
    }
}
