/*
 * A polygonal area that resets colliding physics objects to a target point and, during play, keeps
 * spawning vortex distortion particles inside itself. PolygonShape holds the local vertices, and
 * EditorUpdate rotates and translates a copy of them into the world-space poly array when the
 * shape, position or angle changes. Init builds bounds and a concave physics body from poly and
 * hooks OnCollision, which resets any resettable Physicalized entity to TargetPositionX and
 * TargetPositionY. Update spawns particles only outside the editor. Remove detaches the collision
 * handler and the body before the base removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using TE;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace TheSwapper
{
    [Editable("PhysicalizedRestorerAreaPolygon",
        Info = "An area which transfers physicalized objects colliding with it to a certain position.", EditorImageName = "action_editoricon",
        Group = "Dynamic:Areas")]
    [EditorIcon("action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    public class PhysicalizedRestorerAreaPolygon : Entity, IPolygonEntity, IInitializable, IDontFlipXOnEditor
    {
        //used for bounding box operations
        private const float START_WIDTH = 128;
        private const float START_HEIGHT = 128;

        /// <summary>
        /// An axis-aligned box around poly, built in Init and used as the sampling area for
        /// particle positions.
        /// </summary>
        private Bounds bounds;
        private IPhysicsBody body;
        private readonly PhysicsMaterialType material;
        private readonly float restitution;
        /// <summary>
        /// Holds world-space vertices once EditorUpdate has transformed them; Init, DebugRender and
        /// particle sampling all read it.
        /// </summary>
        private Vector2D[] poly;
        private Polygon2D polygonShape;

        private float prevAngle;
        private readonly float friction = 3;
        /// <summary>
        /// Starts true so the first EditorUpdate transforms the vertices even if nothing has moved;
        /// AddVertice, RemoveVertice and UpdatePoly set it again.
        /// </summary>
        private bool edited = true;

        private GameControllerBaseImpl gameController;

        public PhysicalizedRestorerAreaPolygon()
        {
            DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(5, ShapeDrawMode.CircleSharp);
            ForwardDrawBufferList.Add(DrawBuffer);

            // The editor box is a fixed 128 by 128 rectangle, whatever the extent of the polygon.
            BoundingShape = new OBRect2D(XPosition, YPosition, START_WIDTH, START_HEIGHT, START_WIDTH / 2, START_HEIGHT / 2, ZPosition, ZAngle);
            isUpdatedAlways = true;

            // The default shape is a 600 by 600 square centred on the entity, running from -300 to
            // 300 on both axes.
            PolygonShape = new Polygon2D();
            PolygonShape.AddVertice(new Vector2D(-300, -300));
            PolygonShape.AddVertice(new Vector2D(300, -300));
            PolygonShape.AddVertice(new Vector2D(300, 300));
            PolygonShape.AddVertice(new Vector2D(-300, 300));

            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        [Editable("PolygonShape")]
        [Browsable(false)] //hide auto-generated property window for custom editor
        public Polygon2D PolygonShape 
        {
            get
            {
                return polygonShape;
            }
            set
            {
                this.polygonShape = value;
                // This copies the untransformed vertices into poly without setting edited, so poly
                // holds local coordinates until EditorUpdate next transforms them.
                this.poly = polygonShape.ToArray();
            }
        }

        [Editable("TargetPositionX")]
        public float TargetPositionX
        {
            get;
            set;
        }

        [Editable("TargetPositionY")]
        public float TargetPositionY
        {
            get;
            set;
        }

        float timeSinceLastParticle;
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (Globals.inEditor)
                return;

            // Fixed-step emitter with one spawn attempt per 0.1 of game time; a 0.25 frame runs
            // two attempts and carries 0.05 over to the next frame.
            float time = 0.1f;
            timeSinceLastParticle += deltaTime;
            while (timeSinceLastParticle > time)
            {
                timeSinceLastParticle -= time;

                SpawnParticleInsidePoly();
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            // Rotating before translating turns the shape about the entity's origin; the reverse
            // order would swing it around the world origin.
            if (edited || this.Position != PrevPosition || this.ZAngle != prevAngle)
            {
                poly = PolygonShape.ToArray();
                PolygonMath.RotateVertices(ref poly, -Matf.ToRadians(ZAngle));
                PolygonMath.TranslateVertices(ref poly, Position.ToVector2D());
                edited = false;
            }
            prevAngle = ZAngle;
        }

        public override void Remove()
        {
            if (body != null)
            {
                body.ClearOnCollisionEvent();
                body.Remove();
            }

            base.Remove();
        }

        void SpawnParticleInsidePoly()
        {
            // Up to 10 random points in the bounds are tried, so a thin or concave polygon can
            // miss on every try and spawn nothing that tick.
            int tries = 10;
            for (int i = 0; i < tries; i++ )
            {
                Vector2D randomized = Matf.Random.PointInsideBounds(bounds);
                if (PolygonMath.ContainsInclusive(poly, ref randomized))
                {
                    new ParticleVortexDistortion(randomized.ToVector3D(0), randomized.ToVector3D(0) + Matf.Random.Vector2D(-10, 10));
                    return;
                }
            }
        }

        bool OnCollision(Vector2D pos, IPhysicsBody body1, IPhysicsBody body2)
        {
            // The area can arrive as either body, and the swap makes body2 the other object for
            // the checks that follow.
            if (ReferenceEquals(body2, body))
                body2 = body1;

            if (body2.ParentEntity is Physicalized)
            {
                Physicalized physicalBody = (Physicalized)((IPhysicsBody)body2).ParentEntity;
                // Entities whose PositionCanBeReseted is false pass through unchanged.
                if (physicalBody.PositionCanBeReseted)
                    physicalBody.ResetToPosition(new Vector2D(TargetPositionX, TargetPositionY));
            }

            return false;
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
            bounds = new Bounds();
            // The bounds are reset before ExpandBounds widens them over every poly vertex.
            bounds.SetComponentsToMinimumValues();
            PolygonMath.ExpandBounds(bounds, poly);
            // The body is built from poly as it stands at Init, so later edits or moves do not
            // reshape the collision area.
            body = PhysicsManager.Core.CreateBody2DFromConcave(poly, 1, PhysicsCollisionGroup.Tangible);

            body.IsStatic = true;
            body.BodyType = PhysicsBodyType.Dynamic;

            //hack: take body1 for body2 if this object is the sensor
            body.AddOnCollisionEvent(OnCollision);
        }

        /// <summary>
        /// Both vertex edits change the local shape and set edited, so the next EditorUpdate
        /// rebuilds poly.
        /// </summary>
        public void AddVertice(Vector2D pos, int at)
        {
            PolygonShape.AddVertice(pos, at);
            edited = true;
        }

        public void RemoveVertice(int at)
        {
            PolygonShape.RemoveVertice(at);
            edited = true;
        }

        [Browsable(false)]
        public int VerticeCount
        {
            get
            {
                // Counts the local vertices of PolygonShape, not the entries of poly.
                return PolygonShape.vertices.Count;
            }
        }

        [Browsable(false)]
        public Polygon2D Polygon2D
        {
            get
            {
                return PolygonShape;
            }
        }

        [Browsable(false)]
        public Vector2D[] TransformedVertices
        {
            get
            {
                return poly;
            }
        }

        public void UpdatePoly()
        {
            edited = true;
        }

        /// <summary>
        /// These three flags keep the area out of the map polygon and out of the map display.
        /// </summary>
        public bool AffectsMapPoly
        {
            get { return false; }
        }

        public bool SubstractedFromMapPolygon
        {
            get { return false; }
        }

        public bool IsVisibleInMapIfPlayerNotInSameRoom
        {
            get { return false; }
        }

        public void DebugRender(ColorF color)
        {
            Polygon2D.DebugRender(poly, ZPosition, color, color);
        }

        [Browsable(false)]
        public PolygonEntityData PolygonEntityExtraData
        {
            get { return null; }
        }

        public void OnFlipXScale()
        {
            // Only the local vertices are mirrored, through FlipAroundX.
            this.PolygonShape.FlipAroundX();
        }

        public bool IsXPosFlipped
        {
            get { return true; }
        }
    }
}
