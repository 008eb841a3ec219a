/*
 * Editor-only polygon that adds wall outlines to the game map. Outside the editor it removes
 * itself as soon as it is constructed. In the editor, EditorUpdate turns the local PolygonShape
 * into world-space vertices in poly whenever the shape is marked edited or the position or angle
 * has changed. AddVertice, RemoveVertice and UpdatePoly only set that flag, so the new vertices
 * appear after the next EditorUpdate. The same poly array is handed out as TransformedVertices and
 * used by Draw and DebugRender.
 */
namespace TheSwapper
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Reflection;

    using AdvanceMath;

    using TE;

    /// <summary>
    /// A polygon that is not rendered, physicalized, but added to map polygon.
    /// </summary>
    [Editable("MapWallPolygon", Info = "Can be used to add walls to the map.", EditorImageName = "action_editoricon", Group = "Game"), Obfuscation(Feature = "properties renaming"), EditorIcon("polygonwall_editoricon")]
    public class MapWallPolygon : Entity, IPolygonEntity, IMapEdgePoly, IDontFlipXOnEditor
    {
        #region Fields

        private readonly float restitution;

        private readonly float friction = 3f;

        private static readonly float startWidth = 128f;

        private static readonly float startHeight = 128f;

        private Vector2D[] poly;

        private float prevAngle;

        public bool edited = true;

        private Polygon2D polygonShape;

        #endregion

        #region Constructor

        public MapWallPolygon()
        {
            // A line-mode draw buffer, registered in the forward draw list.
            this.DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(5, ShapeDrawMode.Lines);
            ForwardDrawBufferList.Add(this.DrawBuffer);

            this.BoundingShape = new OBRect2D(this.XPosition, this.YPosition, startWidth, startHeight, startWidth * 0.5f,
                startHeight * 0.5f, this.ZPosition, this.ZAngle);
            this.isRenderedAlways = true;

            this.RenderMoment = RenderMoment.AfterForeground;
            // The default shape is a 600 by 600 square centred on the entity's origin.
            this.PolygonShape = new Polygon2D();
            this.PolygonShape.AddVertice(new Vector2D(-300, -300));
            this.PolygonShape.AddVertice(new Vector2D(300, -300));
            this.PolygonShape.AddVertice(new Vector2D(300, 300));
            this.PolygonShape.AddVertice(new Vector2D(-300, 300));
            this.Visible = true;
            this.IsVisibleInMapIfPlayerNotInSameRoom = true;

            if (!Globals.inEditor)
            {
                this.Remove();
            }

            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        #endregion

        #region EntityBase

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            // PrevPosition comes from the base entity, while prevAngle is stored after every call
            // so the next call can compare against it.
            if (this.edited || this.Position != this.PrevPosition || this.ZAngle != this.prevAngle)
            {
                // The local vertices are rotated by the negative angle in radians and then moved
                // by the position. Example: local (300, 0) at angle 0 and position (100, 50)
                // becomes (400, 50).
                this.poly = this.PolygonShape.ToArray();
                PolygonMath.RotateVertices(ref this.poly, -Matf.ToRadians(this.ZAngle));
                PolygonMath.TranslateVertices(ref this.poly, this.Position.ToVector2D());
                this.edited = false;
            }

            this.prevAngle = this.ZAngle;
        }

        public override void Draw()
        {
            // Any exception thrown while drawing is caught and discarded. Nothing is drawn in the
            // editor, or when debug rendering is off.
            try
            {
                if (Globals.inEditor || !PrivateConfig.DebugRenderEnabled)
                {
                    return;
                }

                if (this.poly != null)
                {
                    int size = this.poly.Length;
                    for (int i = 0; i < size; i++)
                    {
                        // The last vertex wraps back to the first to close the outline; with 4
                        // vertices the edges are 0-1, 1-2, 2-3 and 3-0.
                        int b = i + 1;
                        if (b > size - 1)
                        {
                            b = 0;
                        }

                        // Outline lines are drawn at a fixed Z of -10, whatever the entity's
                        // ZPosition is.
                        const float ZPos = -10f;
                        Vector3D p1 = this.poly[i].ToVector3D(ZPos);
                        Vector3D p2 = this.poly[b].ToVector3D(ZPos);
                        GraphicsManager.Core.DrawLine3D(p1, p2, 1, ColorF.Orange);
                    }
                }

                base.Draw();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Implementation of IEntityWithPolygonShape

        [Editable("PolygonShape"), Browsable(false)]
        public Polygon2D PolygonShape
        {
            get
            {
                return this.polygonShape;
            }

            set
            {
                // Replacing the shape sets poly to the untransformed local vertices until the next
                // EditorUpdate transforms them.
                this.polygonShape = value;
                this.poly = this.polygonShape.ToArray();
            }
        }

        [Editable("Visible", DefaultValue = true)]
        public bool Visible { get; set; }

        public void AddVertice(Vector2D pos, int at)
        {
            this.PolygonShape.AddVertice(pos, at);
            this.edited = true;
        }

        public void RemoveVertice(int at)
        {
            this.PolygonShape.RemoveVertice(at);
            this.edited = true;
        }

        [Browsable(false)]
        public int VerticeCount
        {
            get
            {
                return this.PolygonShape.vertices.Count;
            }
        }
        #endregion

        #region Implementation of IPolygonEntity

        [Browsable(false)]
        public Polygon2D Polygon2D
        {
            get
            {
                return this.PolygonShape;
            }
        }

        /// <summary>
        /// Gets transformed vertices.
        /// Always same array, don't alter it.
        /// </summary>
        [Browsable(false)]
        public Vector2D[] TransformedVertices
        {
            get
            {
                // The array can still hold local, untransformed vertices after PolygonShape is set
                // and before EditorUpdate runs.
                return this.poly;
            }
        }

        public void UpdatePoly()
        {
            this.edited = true;
        }

        #endregion

        #region Implementation of IMapEdgePoly

        /// <summary>
        /// Gets or sets a value indicating whether visible on map if the player is not in same room.
        /// </summary>
        [Editable("IsVisibleIfPlayerNotInSameRoom", DefaultValue = true)]
        public bool IsVisibleInMapIfPlayerNotInSameRoom { get; set; }

        [Editable("SubFromMap")]
        public bool SubstractedFromMapPolygon { get; set; }

        [Browsable(false)]
        public bool AffectsMapPoly { get { return true; } }

        [Browsable(false)]
        public PolygonEntityData PolygonEntityExtraData { get { return null; } }

        public void DebugRender(ColorF color)
        {
            // The outline is drawn at the entity's Z with red plus the given color.
            Polygon2D.DebugRender(this.poly, this.ZPosition, ColorF.Red, color);
        }

        /// <summary>
        /// Gets or sets a script that determins whether the poly should be rendered.
        /// Leave emtpy for default behaviour (render always).
        /// Use ? in fron of the script or it doesn't work.
        /// </summary>
        [Editable("CustomMapVisibilityScript", DefaultValue = ""), Category("Door"), Editor(typeof(EscapedStringEditor), typeof(UITypeEditor)), Description("A script to determine whether the poly should be rendered. Leave emtpy for default behaviour (render always). Use ? in fron of the script or it doesn't work.")]
        public DynamicValue CustomMapVisibilityScript { get; set; }

        #endregion

        #region Misc

        public void OnFlipXScale()
        {
            // The local vertices are mirrored through Polygon2D.FlipAroundX.
            this.PolygonShape.FlipAroundX();
        }

        [Browsable(false)]
        public bool IsXPosFlipped
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
