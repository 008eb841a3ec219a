/*
 * Physics pickup that, when the living player touches its bounding shape, plays two sounds, sets
 * its collision group to 0, removes itself, and, if a text key is set, records it as story
 * progress and opens a text-log HUD. Remove also removes any attached light, which Update keeps on
 * the pickup. Init removes the entity as soon as a controller initializes it.
 */
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [TE.Editable("TextLogCollectible", Info = "When collided gives the player a textlog.", EditorImageName = "text_log_collectible", Group = "Dynamic:Collectables")]
    [TE.EditorIcon("map_viewer_collectible", Scale = 1)]
    public class TextLogCollectible : TE.PhysicalizedTextured, TE.IInitializable
    {
        /// <summary>
        /// The static texture goes to the base constructor, so it must be set before the first
        /// instance is built.
        /// </summary>
        public TextLogCollectible()
            : base(texture, Vector3D.Zero, 32, 64, 3, TE.PhysicsCollisionGroup.Collision, true)
        {
            this.PhysicsBody.Friction = 2;

            SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);

            if (TE.Globals.inEditor)
            {
                this.EditorCustomBehaviour = new TE.EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        /// <summary>
        /// Shared by every instance and tagged with FieldStaticInit and a resource name.
        /// </summary>
        [TE.FieldStaticInit("text_log_collectible")]
        static TE.IShaderTexture texture;

        [TE.Editable("TextKey")]
        public int TextKey 
        {
            get
            {
                return textKey;
            }
            set
            {
                textKey = value;
            }
        }

        [TE.FieldStaticInit("map_textlogicon")]
        static TE.ITexture mapSymbolTexture;

        [TE.FieldStaticInit("map_light_ring")]
        static TE.ITexture texLightRing;
        float lightRingScale;

        public override void Update(float deltaTime, float realDeltatime)
        {
            // Collection needs a controller and a living player; the base update and the light
            // follow-up run every frame regardless.
            if (gameController != null)
                if (gameController.playerCharacter != null)
                    if (gameController.playerCharacter.IsAlive)
                        if (gameController.playerCharacter.CollidesWith(BoundingShape))
                            OnCollect();

            base.Update(deltaTime, realDeltatime);

            if (light != null)
                light.Position = Position;
        }

        void OnCollect()
        {
            TE.ISound sound = TE.SoundManager.Get("item_acquired_teslasuit");
            TE.SoundManager.PlaySound(sound, Position, 0.04f, 0.04f);

            sound = TE.SoundManager.Get("devicenew-cannotshot-01");
            TE.SoundManager.PlaySound(sound, Position, 0.04f, 0.04f);

            this.PhysicsBody.CollisionGroup = 0;
            Remove();

            // TextKey defaults to -1, so a pickup with no key still plays its sounds and vanishes
            // but adds no progress and shows no HUD; keys of 0 and above are stored as a float
            // progress key.
            if (textKey > -1)
            {
                TE.ProfileManager.CurrentProfile.AddStoryProgressKey((float)textKey);
                new PressToShowTextlogHud(gameController, textKey);
            }
        }

        /// <summary>
        /// The light is removed first so it does not outlive the pickup.
        /// </summary>
        public override void Remove()
        {
            if (light != null)
                light.Remove();

            base.Remove();
        }

        #region IInitializable Members
        public void Init(TE.GameControllerBase gameControllerThatInitializes)
        {
            Remove();
        }
        #endregion

        GameControllerBaseImpl gameController = null;
        TE.LightPoint light;
        /// <summary>
        /// -1 means no text log is assigned.
        /// </summary>
        int textKey = -1;

        #region IMapRenderableSightObject Members

        public Vector2D RenderPosOnMap { get; set; }

        public void DrawOnMap(ref TE.MapRenderableObjectRenderData data)
        {
        }

        public string Description
        {
            get { return ""; }
        }

        public TE.MapRenderableObjectInfo Info
        {
            get;
            private set;
        }

        #endregion
    }
}
