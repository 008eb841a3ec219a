/*
 * Lets level designers place a polygon area that changes gravity for objects that touch it. Init
 * builds a static sensor body, a particle effect and a bounding box from poly, the vertex array
 * last produced by the PolygonShape setter or EditorUpdate. OnCollision then changes the other
 * body's ReverseGravity or flips a character to match MakeGravityInverted. Most of these effects
 * need the switch to be active. It is activated by a general progress key, either found at Init or
 * reported through OnProgressChanged. Update culls the particles and keeps a looping hum at the
 * point of the area nearest the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AdvanceMath;
using TE;
namespace TheSwapper
{
    /**
     * @brief An area which transfers physicalized objects colliding with it to a certain position.
     * 
     * @created 2013/03/04 (0.14 devcycle).
     * @lastmod 2015/07/15 (1.0 release).
     */
    [Editable("GravityFlipperAreaPolygon", Info="An area which transfers physicalized objects colliding with it to a certain position.",
        EditorImageName = "action_editoricon", Group = "Dynamic:Areas")]
    [EditorIcon("action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    public class GravityFlipperAreaPolygon : Entity, IPolygonEntity, IInitializable, IProgressChangeListener, IDontFlipXOnEditor
    {
        /// <summary>
        /// The key is checked at Init, and matched with the general-progress header prefix in
        /// OnProgressChanged.
        /// </summary>
        private const string STR_PROGRESS_KEY_ACTIVATED = "gravityswitchesactivated";

        private const float START_WIDTH = 128;
        private const float START_HEIGHT = 128;

        /// <summary>
        /// Marks the vertices as changed; EditorUpdate rebuilds poly and clears the flag. It starts
        /// true so the first EditorUpdate transforms the vertices.
        /// </summary>
        bool edited = true;
        readonly float friction = 3;

        Bounds bounds;
        IPhysicsBody body;

        readonly PhysicsMaterialType material;
        readonly float restitution;

        /// <summary>
        /// After EditorUpdate this holds the vertices rotated by −ZAngle and moved to Position. The
        /// PolygonShape setter alone stores untransformed vertices.
        /// </summary>
        Vector2D[] poly;
        TE.Polygon2D polygonShape;

        float prevAngle;
        readonly HashSet<Entity> collidingEntities = new HashSet<Entity>();

        GameControllerBaseImpl gameController;

        /// <summary>
        /// Activation only goes from false to true in this class; nothing here clears it.
        /// </summary>
        bool isSwitchActivated = false;
        ParticleSystem particles;
        ParticleSystemSettingsFactory.ParticleSystemSettings_GravityFlipper particleSettings;
        OBRect2D particleCullingRect;

        ISoundPlayer sndPlayer;

        #region Constructor.

        /// <summary>
        /// The constructor.
        /// </summary>
        public GravityFlipperAreaPolygon()
            : base()
        {
            this.DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(5, ShapeDrawMode.QuadFan);

            this.ForwardDrawBufferList.Add(this.DrawBuffer);

            this.BoundingShape = new OBRect2D(XPosition, YPosition, START_WIDTH, START_HEIGHT, START_WIDTH / 2, START_HEIGHT / 2, ZPosition, ZAngle);
            this.isUpdatedAlways = true;

            // The default shape is a 600×600 square centred on the entity. Assigning it through
            // the property also fills poly.
            this.PolygonShape = new Polygon2D();
            this.PolygonShape.AddVertice(new Vector2D(-300, -300));
            this.PolygonShape.AddVertice(new Vector2D(300, -300));
            this.PolygonShape.AddVertice(new Vector2D(300, 300));
            this.PolygonShape.AddVertice(new Vector2D(-300, 300));

            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                // In the editor the area is reshaped through its vertices, not by scaling.
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        #endregion

        #region Editable properties.

        /// <summary>
        /// A polygon's vertice poslist.
        /// </summary>
        [Editable("PolygonShape")]
        [System.ComponentModel.Browsable(false)]
        public TE.Polygon2D PolygonShape
        {
            get { return this.polygonShape; }
            set
            {
                this.polygonShape = value;
                // Stores untransformed vertices; EditorUpdate replaces them with the transformed
                // ones.
                this.poly = this.polygonShape.ToArray();
            }
        }

        [Editable("MakeGravityInverted")]
        public bool MakeGravityInverted { get; set; }

        [Editable("CustomHumSoundMaxRadius", DefaultValue=0f)]
        public float CustomHumSoundMaxRadius { get; set; }

        #endregion
        #region Update.

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Nothing here runs inside the editor; EditorUpdate handles editor work.
            if (Globals.inEditor)
                return;

            if (this.particles != null)
            {
                // The particles pause while their culling box is off screen and switch their
                // gravity effect to match activation.
                this.particles.Active = SceneManager.CurrentScene.IsBoundingShapeVisible(this.particleCullingRect);
                this.particleSettings.IsGravityEffectActivated = this.isSwitchActivated;
            }

            if (this.isSwitchActivated)
            {
                // The hum starts the first frame the switch is active, if the asset exists.
                // Because of the else-if, it is positioned only from the next frame on.
                if (this.sndPlayer == null && TheSwapper.Program.Assets.sndGravitySwitchHum != null)
                {
                    this.sndPlayer = SoundManager.PlaySound(TheSwapper.Program.Assets.sndGravitySwitchHum, this.position, 0, 0.1f, true);
                    if (this.CustomHumSoundMaxRadius > 0)
                    {
                        // The default of 0 leaves the sound player's own maximum distance in
                        // place.
                        this.sndPlayer.MaxDistance = this.CustomHumSoundMaxRadius;
                    }
                    this.sndPlayer.PlaybackSpeed = 1.0f;

                    this.sndPlayer.FadeIn(0.25f);
                }
                else if (this.gameController.playerCharacter != null)
                {
                    Vector2D closestPoly = this.gameController.playerCharacter.Position.ToVector2D();
                    // Clamping the player position into the bounds box gives the box point nearest
                    // the player, not the nearest polygon point.
                    this.bounds.ClampInside(ref closestPoly);

                    if (this.sndPlayer != null)
                        this.sndPlayer.Position = closestPoly.ToVector3D(-100);
                }
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            // Rebuilds poly when the vertices changed, the entity moved, or it rotated. prevAngle
            // is refreshed on every call.
            if (edited || this.Position != this.PrevPosition || this.ZAngle != prevAngle)
            {
                this.poly = this.PolygonShape.ToArray();
                // The vertices are rotated about the local origin before being moved, so the area
                // turns about the entity's position.
                PolygonMath.RotateVertices(ref this.poly, -ZAngle.ToRadians());
                PolygonMath.TranslateVertices(ref this.poly, Position.ToVector2D());

                edited = false;
            }

            prevAngle = ZAngle;
        }

        #endregion
        #region Remove.

        public override void Remove()
        {
            if (body != null)
            {
                // The collision handler is unhooked before the sensor body is removed.
                this.body.ClearOnCollisionEvent();
                this.body.Remove();
            }

            if (this.particles != null)
            {
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(this.particles);
                this.particles = null;
            }

            base.Remove();
        }

        #endregion

        #region Collisions.

        bool OnCollision(AdvanceMath.Vector2D pos, IPhysicsBody body1, IPhysicsBody body2)
        {
            // The engine does not fix which body is which, so body2 is made the other body, never
            // this area's sensor.
            if (ReferenceEquals(body2, this.body))
                body2 = body1;

            Physicalized phys = body2.ParentEntity as Physicalized;

            // Physicalized objects are handled only when their gravity differs from the area's,
            // and only while the switch is active. Ragdoll parts are set through the part, other
            // bodies directly. Everything else, including physicalized objects whose gravity
            // already matches, falls through to the character check.
            if (phys != null && phys.PhysicsBody.ReverseGravity != this.MakeGravityInverted)
            {
                if (this.isSwitchActivated)
                {
                    SkeletonRagdollPart ragdollPart = body2.ParentEntity as SkeletonRagdollPart;
                    if (ragdollPart == null)
                    {
                        phys.PhysicsBody.ReverseGravity = this.MakeGravityInverted;
                        phys.PhysicsBody.ApplyForce(new Vector2D(0, 0));
                    }
                    else
                    {
                        ragdollPart.ReverseGravity = this.MakeGravityInverted;
                    }

                    SoundManager.PlaySound(TheSwapper.Program.Assets.sndGravitySwitchCollide, phys.Position, 0.1f, 0.1f);
                }
            }
            else
            {
                CharacterControllableNew character = body2.ParentEntity as CharacterControllableNew;
                if (character != null)
                {
                    // Flipped characters are flipped back in a non-inverting area even if the
                    // switch is inactive. Unflipped characters are flipped only in an inverting,
                    // activated area. The rumble is only for the player character.
                    if (character.IsFlippedAroundXAxis)
                    {
                        if (!this.MakeGravityInverted)
                        {
                            if (character == this.gameController.playerCharacter)
                            {
                                new GamepadRumble(1.0f, 0.3f, true, false).Register();
                            }

                            character.FlipAroundXAxis();
                            SoundManager.PlaySound(TheSwapper.Program.Assets.sndGravitySwitchCollide, character.Position, 0.1f, 0.1f);
                        }
                    }
                    else
                    {
                        if (this.MakeGravityInverted && isSwitchActivated)
                        {
                            if (character == this.gameController.playerCharacter)
                            {
                                new GamepadRumble(1.0f, 0.3f, true, false).Register();
                            }

                            character.FlipAroundXAxis();
                            SoundManager.PlaySound(TheSwapper.Program.Assets.sndGravitySwitchCollide, character.Position, 0.1f, 0.1f);
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        #region Initialization.

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

            // The key may already exist from earlier progress, making the area active from the
            // start.
            if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(STR_PROGRESS_KEY_ACTIVATED))
            {
                this.isSwitchActivated = true;
            }

            // A static sensor in Group04 reports contacts to OnCollision; as a sensor it does not
            // push bodies.
            this.body = PhysicsManager.Core.CreateBody2DFromConcave(this.poly, 1, PhysicsCollisionGroup.Group04);
            this.body.IsStatic = true;
            this.body.BodyType = PhysicsBodyType.Static;
            this.body.IsSensor = true;
            this.body.AddOnCollisionEvent(OnCollision);

            CreateParticles();

            // The bounds start at their minimum values so that expanding them over poly yields
            // poly's box. The culling box is 1.1 times as wide and 2 times as tall.
            bounds = new Bounds();
            bounds.SetComponentsToMinimumValues();
            PolygonMath.ExpandBounds(bounds, poly);

            this.particleCullingRect = new OBRect2D(this.bounds);
            this.particleCullingRect.XScale = 1.1f;
            this.particleCullingRect.YScale = 2f;
        }

        private void CreateParticles()
        {
            ITexture particleTexDefault = GraphicsManager.GetTexture("particle_tractorbeam");
            ITexture particleTexSpecular = GraphicsManager.GetTexture("particle_tractorbeam_blurred");
            this.particleSettings =
                (ParticleSystemSettingsFactory.ParticleSystemSettings_GravityFlipper)ParticleSystemSettingsFactory.GravityFlipper(
                0.001f,
                poly, particleTexDefault, particleTexSpecular);

            this.particleSettings.IsGravityEffectActivated = this.isSwitchActivated;
            this.particleSettings.renderMoment = ParticleRenderMoment.BeforeTextures;

            this.particles = SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(particleSettings);
        }

        #endregion

        #region Vertices & Conversion.

        /// <summary>
        /// Adds a vertice to this polygon object.
        /// </summary>
        /// <param name="pos">The position of the vertice.</param>
        /// <param name="at">At which point in the PolygonShape the vertex should be added.</param>
        public void AddVertice(AdvanceMath.Vector2D pos, int at)
        {
            // Marking the shape as edited makes the next EditorUpdate rebuild poly.
            this.PolygonShape.AddVertice(pos, at);
            this.edited = true;
        }

        /// <summary>
        /// Removes a point from the polygon.
        /// </summary>
        /// <param name="at">From which point in the PolygonShape should the vertex be removed.</param>
        public void RemoveVertice(int at)
        {
            this.PolygonShape.RemoveVertice(at);
            this.edited = true;
        }

        [System.ComponentModel.Browsable(false)]
        public int VerticeCount
        {
            get { return this.PolygonShape.vertices.Count; }
        }


        [System.ComponentModel.Browsable(false)]
        public Polygon2D Polygon2D
        {
            get
            {
                return this.PolygonShape;
            }
        }


        [System.ComponentModel.Browsable(false)]
        public Vector2D[] TransformedVertices
        {
            get
            {
                // Holds transformed positions only after EditorUpdate has run; before that it
                // holds the setter's untransformed vertices.
                return this.poly;
            }
        }

        #endregion

        /// <summary>
        /// Only marks the shape dirty; the rebuild happens in the next EditorUpdate.
        /// </summary>
        public void UpdatePoly()
        {
            this.edited = true;
        }

          #region Map Poly.

          /// <summary>
          /// Each of these map flags is always false, so the area takes no part in the map polygon.
          /// </summary>
          [System.ComponentModel.Browsable(false)]
          public bool AffectsMapPoly
          {
              get { return false; }
          }

          [System.ComponentModel.Browsable(false)]
          public bool SubstractedFromMapPolygon
          {
              get { return false; }
          }

          [System.ComponentModel.Browsable(false)]
          public bool IsVisibleInMapIfPlayerNotInSameRoom
          {
              get { return false; }
          }

          #endregion

        public void DebugRender(ColorF color)
        {
            Polygon2D.DebugRender(poly, ZPosition, color, color);
        }

        [System.ComponentModel.Browsable(false)]
        public PolygonEntityData PolygonEntityExtraData
        {
            get
            {
                return null;
            }
        }

        public void OnFlipXScale()
        {
            this.PolygonShape.FlipAroundX();
        }

        /// <summary>
        /// Activation is one-way: a matching key that existed turns the switch on, and the area
        /// starts applying gravity on later contacts.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            if (changeEvent.Existed && String.Equals(changeEvent.Key, Profile.progressKeyHeaderGeneral + STR_PROGRESS_KEY_ACTIVATED))
            {
                this.isSwitchActivated = true;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsXPosFlipped
        {
            get
            {
                return true;
            }
        }
    }
}
