/*
 * Spawns and maintains a sphere hologram particle system that follows the entity. The system is
 * built lazily on the first Update from ParticleCount and the settings data, and every Update
 * moves its origin to the entity's position. While editing in the editor, the debug cheat key
 * tears the system down and rebuilds it so edited values take effect. Setting ParticleSettings
 * pushes the new data into a live system, and Remove takes the system out of the scene's particle
 * manager.
 */
using System.ComponentModel;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Particle System that creates a hologram spawning with uv animation on
    /// a specified radius.
    /// </summary>
    [Obfuscation(Feature = "properties renaming")]
    [Editable("ParticleSystemSphereHologram", EditorImageName = "action_editoricon", Group = "Fx")]
    [EditorIcon("action_editoricon")]
    public class ParticleSystemSphereHologram : LogicEntity, ITransformationAttachable, IDontFlipXOnEditor
    {
        const int DEFAULT_PARTICLE_COUNT = 2048;

        ParticleSystemSettingsFactory.ParticleSystemSettings_SphereHologram.Data settingsData;
        ParticleSystem system;

        readonly KeyboardState keyboard;
        TransformationAttachmentHandler attachmentHandler;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ParticleSystemSphereHologram()
        {
            settingsData = new ParticleSystemSettingsFactory.ParticleSystemSettings_SphereHologram.Data();
            // This texture key is the default for new instances; the editor can replace the whole
            // data object through ParticleSettings.
            settingsData.CustomTextureKey = "particle_dodgerblueglow";

            keyboard = InputManager.GetInput(0).KeyboardState;

            ParticleCount = DEFAULT_PARTICLE_COUNT;
        }

        [Editable("ParticleSettings"), TypeConverter(typeof(ExpandableObjectConverter))]
        public ParticleSystemSettingsFactory.ParticleSystemSettings_SphereHologram.Data ParticleSettings
        {
            get
            {
                return settingsData;
            }
            set
            {
                settingsData = value;

                // Before the system exists the value is only stored; it is read when the system is
                // built.
                if (system != null)
                {
                    ((ParticleSystemSettingsFactory.ParticleSystemSettings_SphereHologram)system.Settings).Datas = value;
                }
            }
        }

        /// <summary>
        /// The count is read only when the system is built, so a changed count takes effect on the
        /// next rebuild.
        /// </summary>
        [Editable("ParticleCount", DefaultValue = DEFAULT_PARTICLE_COUNT)]
        public int ParticleCount { get; set; }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (system == null || (Globals.editingInEditor && keyboard.IsJustPressed(Program.Assets.KeyDebugCheat)))
            {
                // The old system is removed first, so the rebuilt system replaces it in the
                // manager rather than being added beside it.
                if (system != null)
                {
                    SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(system);
                }

                // The system is created at the origin; the assignment to originPosition below
                // moves it to the entity in the same Update.
                var setting = ParticleSystemSettingsFactory.SphereHologram(ParticleCount, default(Vector3D), settingsData);
                var texture = GraphicsManager.GetTexture("particle_tractorbeam");
                var textureBlurred = GraphicsManager.GetTexture("particle_tractorbeam_blurred");
                setting.texture = texture;
                setting.textureBlurred = textureBlurred;

                system = SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(setting);
            }

            system.Settings.originPosition = Position;

            base.Update(deltaTime, realDeltaTime);
        }

        #region Overrides of Entity
        public override void Remove()
        {
            if (system != null)
            {
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(system);
                // The field is cleared so that a later Update builds a new system instead of using
                // the removed one.
                system = null;
            }

            base.Remove();
        }
        #endregion

        public TransformationAttachmentHandler GetAttachmentHandler()
        {
            // The handler is created on the first request and reused after that.
            if (attachmentHandler == default(TransformationAttachmentHandler))
            {
                attachmentHandler = new TransformationAttachmentHandler(this);
            }

            return attachmentHandler;
        }

        public void OnFlipXScale()
        {
            // empty
        }

        public bool IsXPosFlipped
        {
            get
            { return true; }
        }
    }
}
