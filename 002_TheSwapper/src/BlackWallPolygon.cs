using AdvanceMath;
using System;
using System.Collections.Generic;
using System.Reflection;
using TE;
using System.ComponentModel;

namespace TheSwapper
{
    /// <summary>
    /// A basic wall piece. If it's Z is set to range [-25,25] it acts as a physics body and shadow caster.
    /// </summary>
    [Obfuscation(Feature = "properties renaming")]
    [Editable("BlackWallPolygon", Info = @"A basic wall piece. If it's Z is set to range [-25,25] it acts as a physics body and shadow caster.",
        EditorImageName = "furry",
        Group = "Dynamic:Collidables")]
    [EditorIcon("polygonwall_editoricon")]
    public class BlackWallPolygon : Entity, IInitializable, IPolygonEntity, ISwapperBulletCollidable, IDontFlipXOnEditor
    {
        /// <summary>
        /// Size of the initial bounding box only, not of the 600 by 600 default polygon.
        /// </summary>
        private const float START_WIDTH = 128;
        private const float START_HEIGHT = 128;

        protected IPhysicsBody body;

        private float friction = 3;
        private PhysicsMaterialType material;
        private float restitution;

        private Vector2D[] poly;
        private float prevAngle;
        private BatchLinkedShader shader;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public BlackWallPolygon()
        {
            // The placeholder buffer keeps ForwardDrawBufferList[0] in place for Init before
            // EditorUpdate rebuilds the list.
            DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(5, ShapeDrawMode.TriangleFanList);
            ForwardDrawBufferList.Add(DrawBuffer);
            BoundingShape = new OBRect2D(XPosition, YPosition, START_WIDTH, START_HEIGHT, START_WIDTH * 0.5f, START_HEIGHT * 0.5f, ZPosition, ZAngle);

            isRenderedAlways = true;

            // The base flag and the editable property hiding it are both set; EditorUpdate later
            // copies the property into the base flag.
            base.IsShadowCaster = true;
            IsShadowCaster = true;

            PolygonShape = new Polygon2D();
            PolygonShape.AddVertice(new Vector2D(-300, -300));
            PolygonShape.AddVertice(new Vector2D(300, -300));
            PolygonShape.AddVertice(new Vector2D(300, 300));
            PolygonShape.AddVertice(new Vector2D(-300, 300));

            // The default shape is a 600 by 600 square centred on the origin.
            ShapePolyOrig = PolygonShape.ToArray();
            Visible = true;
        }

        #region Props

        /// <summary>
        /// Gets or sets the friction.
        /// </summary>
        [Editable("Friction", DefaultValue = 3)]
        public float Friction
        {
            get { return friction; }
            set
            {
                // Stored even without a body; a body built later does not receive this value in
                // the shown code.
                friction = value;
                if (body != null)
                {
                    body.Friction = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the restitution.
        /// </summary>
        [Editable("Restitution", DefaultValue = 0)]
        public float Restitution
        {
            get { return restitution; }
            set
            {
                restitution = value;
                if (body != null)
                {
                    body.Restitution = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the material used in this polygon.
        /// </summary>
        [Editable("PhysicsMaterial", DefaultValue = PhysicsMaterialType.Default)]
        public PhysicsMaterialType PhysicsMaterial
        {
            get { return material; }
            set { material = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if this polygon is visible in map.
        /// </summary>
        [Editable("Visible", DefaultValue = true)]
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if this polygon is a shadow caster.
        /// </summary>
        [Editable("IsShadowCaster", DefaultValue = true)]
        public bool IsShadowCaster { get; set; }

        /// <summary>
        /// Gets or sets the polygon shape of this polygon.
        /// </summary>
        [Editable("PolygonShape")]
        [Browsable(false)]
        public Polygon2D PolygonShape { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the player does not collide with this polygon.
        /// </summary>
        [Editable("DoesNotCollideWithPlayer", DefaultValue = false)]
        public bool DoesNotCollideWithPlayer { get; set; }

        /// <inheritdoc/>
        [Editable("Enabled", DefaultValue = true)]
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Keeps the physics body in step, so a disabled wall stops colliding.
                if (body != null)
                {
                    body.Enabled = value;
                }
                base.Enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom shader key this instance uses. If not specified the default shader will be used.
        /// </summary>
        [Editable("CustomShaderKey", DefaultValue = "")]
        public DynamicValue CustomShaderKey { get; set; }
        #endregion [Props]

        #region Logic
        /// <summary>
        /// Updates this instance.
        /// </summary>
        /// <param name="deltaTime">Time passed.</param>
        /// <param name="realDeltaTime">Real time passed.</param>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (shader != null)
            {
                shader.Update(deltaTime);
            }
        }

        /// <summary>
        /// Starts true so the first EditorUpdate builds the body and the draw buffers.
        /// </summary>
        public bool edited = true;
        /// <summary>
        /// Updates this instance in editor.
        /// </summary>
        /// <param name="deltaTime">Time passed.</param>
        /// <param name="realDeltaTime">Real time passed.</param>
        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            // Rebuilds only when the shape changed, the entity moved or it rotated.
            if (edited || this.Position != this.PrevPosition || this.ZAngle != prevAngle)
            {
                poly = PolygonShape.ToArray();
                // Vertices are turned by the negative angle, then split into convex pieces for
                // physics and drawing.
                PolygonMath.RotateVertices(ref poly, -Matf.ToRadians(ZAngle));
                var polys = PhysicsManager.Core.DecomposeConcave(poly);
                // Only walls with a Z strictly between -25 and 25 collide and cast shadows.
                if (Math.Abs(ZPosition) < 25f)
                {
                    ShapePolyOrig = PolygonShape.ToArray();
                    if (!IsRemoved)
                    {
                        // At least three vertices are needed to form a body.
                        if (poly.Length > 2)
                        {
                            if (body != null)
                            {
                                // The old body is removed before a new one is created, so no
                                // duplicate colliders are left behind.
                                body.Remove();
                            }
                            // Clamps scales to 0.01 or more to avoid degenerate geometry.
                            XScale = Math.Max(0.01f, XScale);
                            YScale = Math.Max(0.01f, YScale);
                            body = PhysicsManager.Core.CreateBody2D(polys, 1f, DoesNotCollideWithPlayer ? PhysicsCollisionGroup.SwapperDoesNotCollideWith : PhysicsCollisionGroup.Default);
                            body.BodyType = PhysicsBodyType.Static;
                            // The collision group is a fixed value used for every wall body.
                            body.CollidesWithGroup = (short)(-10);
                            body.Position = position.ToVector2D();
                            body.ParentEntity = this;
                            switch (material)
                            {
                                case PhysicsMaterialType.Concrete:
                                    body.PhysicsMaterial = Program.Assets.physicsMaterialConcreteGround;
                                    break;
                                case PhysicsMaterialType.SoftWet:
                                    body.PhysicsMaterial = Program.Assets.physicsMaterialSoftWetGround;
                                    break;
                                // Any material other than Concrete or SoftWet, including Default,
                                // uses the metal ground material.
                                default:
                                    body.PhysicsMaterial = Program.Assets.physicsMaterialMetalGround;
                                    break;
                            }
                        }
                    }
                    base.IsShadowCaster = IsShadowCaster;
                }
                else
                {
                    // A wall outside the Z range loses its shadow and its body but is still drawn
                    // below.
                    base.IsShadowCaster = false;
                    if (body != null)
                    {
                        body.Remove();
                        body = null;
                    }
                }
                // All draw buffers are rebuilt, one triangle fan for each convex piece.
                ForwardDrawBufferList.Clear();
                if (this.Visible)
                {
                    int count = polys.Count;
                    for (int polyIte = 0; polyIte < count; polyIte++)
                    {
                        var p1 = polys[polyIte];
                        DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(p1.Length, ShapeDrawMode.TriangleFanList);
                        DrawBuffer.Color = ColorF.Black;
                        ForwardDrawBufferList.Add(DrawBuffer);
                        var box = (OBRect2D)BoundingShape;
                        // Locked while filling, because the vertex list may be read elsewhere at
                        // the same time.
                        lock (DrawBuffer.Vertices)
                        {
                            int count2 = p1.Length;
                            for (int i = 0; i < count2; i++)
                            {
                                var coord = p1[i] + position;
                                DrawBuffer.AddVertice(coord, coord.ToVector2D(), ColorF.Black);
                            }
                        }
                    }
                }
                edited = false;
                // After this, poly holds world coordinates for TransformedVertices and
                // DebugRender.
                PolygonMath.TranslateVertices(ref poly, position.ToVector2D());
            }
            // Updated on every call, so a rotation triggers exactly one rebuild.
            prevAngle = ZAngle;
        }

        /// <summary>
        /// Removes this instance.
        /// </summary>
        public override void Remove()
        {
            if (body != null)
            {
                body.Remove();
                body = null;
            }
            base.Remove();
        }

        #region IInitializable
        /// <summary>
        /// Initializes this object.
        /// </summary>
        /// <param name="gameControllerThatInitializes">The instance of GameController that calls initialization.</param>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The shader is applied only to the first draw buffer; a later rebuild in EditorUpdate
            // creates new buffers.
            if (CustomShaderKey.HasContent && ForwardDrawBufferList[0] != null)
            {
                string key = CustomShaderKey.GetValue<string>();
                if (!string.IsNullOrEmpty(key))
                {
                    shader = BatchLinkedShaderManager.Get(key);
                    ForwardDrawBufferList[0].Shaders = shader;
                }
            }
        }
        #endregion
        #endregion [Logic]

        #region IPolygonEntity members
        /// <summary>
        /// Adds the given vertex into this polygon.
        /// </summary>
        /// <param name="pos">Position.</param>
        /// <param name="at">To what index the vertice will be added.</param>
        public void AddVertice(Vector2D pos, int at)
        {
            PolygonShape.AddVertice(pos, at);
            // Marks the shape dirty so the next EditorUpdate rebuilds it.
            edited = true;
        }

        /// <summary>
        /// Removes a vertex at the given index.
        /// </summary>
        /// <param name="at">Index.</param>
        public void RemoveVertice(int at)
        {
            PolygonShape.RemoveVertice(at);
            edited = true;
        }

        /// <summary>
        /// Gets the amount of vertices this instance contains of.
        /// </summary>
        [Browsable(false)]
        public int VerticeCount { get { return PolygonShape.vertices.Count; } }

        /// <summary>
        /// Gets the 2D polygon this instance uses.
        /// </summary>
        [Browsable(false)]
        public Polygon2D Polygon2D { get { return PolygonShape; } }

        /// <summary>
        /// Gets the transformed vertices this polygon has as world coordinates and q normal rotation.
        /// </summary>
        [Browsable(false)]
        public Vector2D[] TransformedVertices { get { return poly; } }

        /// <summary>
        /// Updates this polygon's transformed shape.
        /// </summary>
        public void UpdatePoly()
        {
            edited = true;
        }

        /// <summary>
        /// Gets whether this instance affects map's polygon.
        /// </summary>
        public bool AffectsMapPoly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether this instance is substracted from map's polygon.
        /// </summary>
        public bool SubstractedFromMapPolygon
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether this polygon is visible in the map if the player is not
        /// in the same room this polygon is in.
        /// </summary>
        public bool IsVisibleInMapIfPlayerNotInSameRoom
        {
            get { return false; }
        }
        #endregion [IPolygonEntity]

        [Browsable(false)]
        public PolygonEntityData PolygonEntityExtraData => null;

        /// <summary>
        /// Renders this instance's shape in debug mode.
        /// </summary>
        /// <param name="color">Debug render color.</param>
        public void DebugRender(ColorF color)
        {
            Polygon2D.DebugRender(poly, ZPosition, color, color);
        }

        /// <summary>
        /// Gets or sets the name of the trigger group that will be triggered when the polygon is touched by
        /// a projectile bullet shot from the swapper.
        /// </summary>
        [Editable("SwapperTriggerGroupName", DefaultValue = "")]
        public string TriggerGroupTriggeredOnSwapperCollision { get; set; }

        /// <summary>
        /// Gets or sets the name of the trigger group that will be triggered when a hitscan projectile is shot at this
        /// polygon.
        /// </summary>
        [Editable("SwapperHitscanTriggerGroupName", DefaultValue = "")]
        public string TriggerGroupTriggeredOnSwapperHitscanCollision { get; set; }

        /// <inheritdoc/>
        public void OnFlipXScale()
        {
            PolygonShape.FlipAroundX();
        }

        /// <inheritdoc/>
        public bool IsXPosFlipped => true;
    }
}
